/*
 * Keeps a bounded, ordered list of TypeMed64Data blocks and lays them end to end for plotting,
 * averaging and concatenation. Each block's DataMatrix has one row per sample point and one column
 * per channel. New blocks go in at the tail through InsertAtEnd, which evicts from the head, or at
 * the head through InsertAtFront, which evicts from the tail, once the count reaches the limit.
 * The first block put into an empty list fixes nChans, and later blocks must match it. The
 * flattening readers size their output with NumTotalBufferPoints and place each block at the
 * offset from IndexToBlockStart; MaxYValue_uV and ConcatenateBlocks build on those readers, and a
 * nested NUnit fixture runs these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// List order is plotting order: every flattening method walks the list from index 0 upward, so
    /// for InsertAtEnd callers index 0 holds the oldest block still kept.
    /// </summary>
    public class DataBlockFifo
    {
        /// <summary>
        /// The tests use matrices of 2 or 3 rows whose column count is the channel count, so nChans
        /// is 2 here. A limit of 3 lets a fourth insert show eviction.
        /// </summary>
        [TestFixture]
        public class DataBlockFifoTests
        {
            [Test] public void MaxYValueTest()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                double[,] dataMatrix = new double[3, 2];
                dataMatrix[0, 0] = 1.0;
                dataMatrix[0, 1] = 2.0;
                dataMatrix[1, 0] = 3.0;
                dataMatrix[1, 1] = 4.0;
                dataMatrix[2, 0] = 5.0;
                dataMatrix[2, 1] = 6.0;

                TypeMed64Data data1 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());

                dataMatrix[0, 0] = 7.0;
                dataMatrix[0, 1] = 8.0;
                dataMatrix[1, 0] = 9.0;
                dataMatrix[1, 1] = 10.0;
                dataMatrix[2, 0] = 11.0;
                dataMatrix[2, 1] = 12.0;

                TypeMed64Data data2 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());

                // InsertAtFront puts data1 ahead of data2, giving 3 + 3 = 6 rows over 2 columns.
                // The largest magnitude stored is 12, which MaxYValue_uV scales by 1000 to 12000.
                buffer.InsertAtFront(data2);
                buffer.InsertAtFront(data1);

                double maxval = buffer.MaxYValue_uV;

                Assert.AreEqual(2, buffer.NumChannels);
                Assert.AreEqual(6, buffer.NumTotalBufferPoints);
                Assert.AreEqual(12000, maxval);
            }

            [Test]
            public void AverageCheckReturnVal3Blocks()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                double[,] dataMatrix = new double[2, 2];
                dataMatrix[0, 0] = 1.0;
                dataMatrix[0, 1] = 2.0;
                dataMatrix[1, 0] = 3.0;
                dataMatrix[1, 1] = 4.0;

                TypeMed64Data data1 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());

                dataMatrix[0, 0] = 5.0;
                dataMatrix[0, 1] = 6.0;
                dataMatrix[1, 0] = 7.0;
                dataMatrix[1, 1] = 8.0;

                TypeMed64Data data2 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());

                dataMatrix[0, 0] = 9.0;
                dataMatrix[0, 1] = 10.0;
                dataMatrix[1, 0] = 11.0;
                dataMatrix[1, 1] = 12.0;

                TypeMed64Data data3 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());

                // Three blocks of equal shape fill the limit exactly, so nothing is evicted and
                // Average divides each summed element by 3.
                buffer.InsertAtEnd(data1);
                buffer.InsertAtEnd(data2);
                buffer.InsertAtEnd(data3);

                TypeMed64Data aveData = buffer.Average();

                Assert.AreEqual(5, aveData.DataMatrix[0, 0]);
                Assert.AreEqual(6, aveData.DataMatrix[0, 1]);
                Assert.AreEqual(7, aveData.DataMatrix[1, 0]);
                Assert.AreEqual(8, aveData.DataMatrix[1, 1]);
            }

            [Test]
            public void AverageCheckReturnVal1Block()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                double[,] dataMatrix = new double[2, 2];
                dataMatrix[0, 0] = 1.0;
                dataMatrix[0, 1] = 2.0;
                dataMatrix[1, 0] = 3.0;
                dataMatrix[1, 1] = 4.0;

                TypeMed64Data data1 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());

                buffer.InsertAtEnd(data1);

                // With one block the summing loop in Average does not run, and dividing by a count
                // of 1 leaves the values as they are.
                TypeMed64Data aveData = buffer.Average();

                Assert.AreEqual(1, aveData.DataMatrix[0, 0]);
                Assert.AreEqual(2, aveData.DataMatrix[0, 1]);
                Assert.AreEqual(3, aveData.DataMatrix[1, 0]);
                Assert.AreEqual(4, aveData.DataMatrix[1, 1]);
            }

            [Test]
            public void AverageCheckReturnValNoBlocks()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                // An empty list makes GetLastBlock return null, and Average hands that null
                // straight back.
                TypeMed64Data aveData = buffer.Average();

                Assert.AreEqual(null, aveData);
            }

            [Test]
            public void AverageCheckReturnValValid()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                double[,] dataMatrix = new double[2, 2];
                dataMatrix[0, 0] = 1.0;
                dataMatrix[0, 1] = 2.0;
                dataMatrix[1, 0] = 3.0;
                dataMatrix[1, 1] = 4.0;

                TypeMed64Data data1 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());

                buffer.InsertAtEnd(data1);
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo()));

                TypeMed64Data aveData = buffer.Average();

                Assert.AreNotEqual(null, aveData);
                Assert.AreNotSame(data1, aveData);
            }

            [Test]
            public void Construct()
            {
                // This constructor leaves the limit at 0, which makes both insert methods drop
                // every block they are given.
                DataBlockFifo buffer = new DataBlockFifo();

                Assert.AreNotEqual(buffer, null);
            }

            [Test]
            public void ConstructWithQueue()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                Assert.AreNotEqual(buffer, null);
            }

            [Test]
            public void SetQueueLimit()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                Assert.AreEqual(buffer.BufferLimit, 3);
            }

            [Test]
            public void GetQueueLength()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                Assert.AreEqual(0, buffer.BufferLength);
            }

            [Test]
            public void AddOneToQueue()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));

                Assert.AreEqual(1, buffer.BufferLength);
            }

            [Test]
            public void FillQueue()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));

                Assert.AreEqual(3, buffer.BufferLength);
            }

            [Test]
            public void ClearQueue()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));

                Assert.AreEqual(3, buffer.BufferLength);
                buffer.Clear();
                Assert.AreEqual(0, buffer.BufferLength);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void DetectMatrixSizeVariation()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                // The first block fixed nChans at 2. This one has 3 columns, so the size check in
                // InsertAtEnd throws and the catch rethrows it as a plain Exception.
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 3], 0.0, new DataBlockInfo()));
            }

            [Test]
            public void ExceedQueueLength()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                // The fourth insert finds Count equal to the limit and removes index 0 before
                // adding, so the length stays at 3.
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));

                Assert.AreEqual(3, buffer.BufferLength);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void GetFifoColumnOutOfBounds()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));

                // Channel 2 is not below an nChans of 2, so GetFifoYVals throws before it builds
                // any vector.
                buffer.GetFifoYVals(2);
            }

            [Test]
            public void GetFifoColumnFullQueue()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                double[,] dataMatrix = new double[2, 2];
                dataMatrix[0, 0] = 1;
                dataMatrix[0, 1] = 2;
                dataMatrix[1, 0] = 3;
                dataMatrix[1, 1] = 4;

                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo()));

                // Each block gives column 0 the values 1 and 3, so three blocks sum to 3 × 4 = 12.
                // Column 1 holds 2 and 4 per block, giving 3 × 6 = 18 below.
                double[] percolumn = buffer.GetFifoYVals(0);
                double sum = 0;
                for (int i = 0; i < percolumn.Length; i++)
                {
                    sum += percolumn[i];
                    Console.WriteLine(percolumn[i]);
                }

                Assert.AreEqual(12.0, sum);

                percolumn = buffer.GetFifoYVals(1);
                sum = 0;
                for (int i = 0; i < percolumn.Length; i++)
                {
                    sum += percolumn[i];
                    Console.WriteLine(percolumn[i]);
                }

                Assert.AreEqual(18.0, sum);
            }

            [Test]
            public void GetFifoColumnPartiallyFilledQueue()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                double[,] dataMatrix = new double[2, 2];
                dataMatrix[0, 0] = 1;
                dataMatrix[0, 1] = 2;
                dataMatrix[1, 0] = 3;
                dataMatrix[1, 1] = 4;

                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo()));

                // Two blocks give 2 × (1 + 3) = 8 for column 0 and 2 × (2 + 4) = 12 for column 1.
                double[] percolumn = buffer.GetFifoYVals(0);
                double sum = 0;
                for (int i = 0; i < percolumn.Length; i++)
                {
                    sum += percolumn[i];
                    Console.WriteLine(percolumn[i]);
                }

                Assert.AreEqual(8.0, sum);

                percolumn = buffer.GetFifoYVals(1);
                sum = 0;
                for (int i = 0; i < percolumn.Length; i++)
                {
                    sum += percolumn[i];
                    Console.WriteLine(percolumn[i]);
                }

                Assert.AreEqual(12.0, sum);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void DetectXArraySizeVariation()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                // The second block differs in matrix column count, not in x-array length. The
                // throw on this insert ends the test, so the lines after it do not run.
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 3], 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], new double[2, 2], 0.0, new DataBlockInfo()));
                Assert.AreEqual(3, buffer.BufferLength);
                buffer.Clear();
                Assert.AreEqual(0, buffer.BufferLength);
            }

            [Test]
            public void GetFifoXVals()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);
                double[,] dataMatrix = new double[2, 2];
                dataMatrix[0, 0] = 1;
                dataMatrix[0, 1] = 2;
                dataMatrix[1, 0] = 3;
                dataMatrix[1, 1] = 4;

                double[] xvals = new double[2];
                xvals[0] = 5;
                xvals[1] = 6;

                buffer.InsertAtEnd(new TypeMed64Data(xvals, dataMatrix, 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(xvals, dataMatrix, 0.0, new DataBlockInfo()));
                buffer.InsertAtEnd(new TypeMed64Data(xvals, dataMatrix, 0.0, new DataBlockInfo()));

                // Each block's XValues 5 and 6 fill consecutive slots, so three blocks sum to 3 ×
                // 11 = 33.
                double[] xvects = buffer.GetFifoXVals();

                double sum = 0;
                for (int i = 0; i < xvects.Length; i++)
                {
                    sum += xvects[i];
                    Console.WriteLine(xvects[i]);
                }

                Assert.AreEqual(33.0, sum);
            }

            [Test]
            public void GetFullQueueChannelVector()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                double[,] dataMatrix = new double[2, 2];
                dataMatrix[0, 0] = -1;
                dataMatrix[0, 1] = -1;
                dataMatrix[1, 0] = -1;
                dataMatrix[1, 1] = -1;
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo()));
                double[,] dataMatrix2 = new double[2, 2];
                dataMatrix2[0, 0] = 0;
                dataMatrix2[0, 1] = 6;
                dataMatrix2[1, 0] = 1;
                dataMatrix2[1, 1] = 7;
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix2, 0.0, new DataBlockInfo()));
                double[,] dataMatrix3 = new double[2, 2];
                dataMatrix3[0, 0] = 2;
                dataMatrix3[0, 1] = 8;
                dataMatrix3[1, 0] = 3;
                dataMatrix3[1, 1] = 9;
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix3, 0.0, new DataBlockInfo()));
                double[,] dataMatrix4 = new double[2, 2];
                dataMatrix4[0, 0] = 4;
                dataMatrix4[0, 1] = 10;
                dataMatrix4[1, 0] = 5;
                dataMatrix4[1, 1] = 11;
                // This fourth insert evicts the block of -1 values. The three remaining blocks,
                // laid end to end, put 0 to 5 in column 0 and 6 to 11 in column 1, so each value
                // equals n or n + 6.
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix4, 0.0, new DataBlockInfo()));

                double[] col0 = buffer.GetFifoYVals(0);
                for (int n = 0; n < col0.Length; n++)
                {
                    Console.WriteLine(col0[n]);
                    Assert.AreEqual(n, col0[n]);
                }
                double[] col1 = buffer.GetFifoYVals(1);
                for (int n = 0; n < col1.Length; n++)
                {
                    Console.WriteLine(col1[n]);
                    Assert.AreEqual(n + 6, col1[n]);
                }
            }

            [Test]
            public void GetPartiallyFullQueueChannelVector()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                double[,] dataMatrix = new double[2, 2];
                dataMatrix[0, 0] = 0;
                dataMatrix[0, 1] = 6;
                dataMatrix[1, 0] = 1;
                dataMatrix[1, 1] = 7;
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo()));
                double[,] dataMatrix2 = new double[2, 2];
                dataMatrix2[0, 0] = 2;
                dataMatrix2[0, 1] = 8;
                dataMatrix2[1, 0] = 3;
                dataMatrix2[1, 1] = 9;
                buffer.InsertAtEnd(new TypeMed64Data(new double[2], dataMatrix2, 0.0, new DataBlockInfo()));

                // Two blocks laid end to end give column 0 as 0, 1, 2, 3 and column 1 as 6, 7, 8,
                // 9.
                double[] col0 = buffer.GetFifoYVals(0);
                for (int n = 0; n < col0.Length; n++)
                {
                    Console.WriteLine(col0[n]);
                    Assert.AreEqual(n, col0[n]);
                }
                double[] col1 = buffer.GetFifoYVals(1);
                for (int n = 0; n < col1.Length; n++)
                {
                    Console.WriteLine(col1[n]);
                    Assert.AreEqual(n + 6, col1[n]);
                }
            }

            [Test]
            public void InsertAtEndOfBuffer()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                double[,] dataMatrix = new double[2, 2];

                TypeMed64Data data1 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());
                TypeMed64Data data2 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());
                TypeMed64Data data3 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());
                TypeMed64Data data4 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());

                buffer.InsertAtEnd(data1);
                buffer.InsertAtEnd(data2);
                buffer.InsertAtEnd(data3);
                buffer.InsertAtEnd(data4);

                // InsertAtEnd evicts from the head, so data1 is gone and data2 is first.
                Assert.AreEqual(data2, buffer.GetFirstBlock());
            }

            [Test]
            public void InsertAtStartOfBuffer()
            {
                DataBlockFifo buffer = new DataBlockFifo(3);

                double[,] dataMatrix = new double[2, 2];

                TypeMed64Data data1 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());
                TypeMed64Data data2 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());
                TypeMed64Data data3 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());
                TypeMed64Data data4 = new TypeMed64Data(new double[2], dataMatrix, 0.0, new DataBlockInfo());

                buffer.InsertAtFront(data1);
                buffer.InsertAtFront(data2);
                buffer.InsertAtFront(data3);
                buffer.InsertAtFront(data4);

                // After three front inserts the order is data3, data2, data1. The fourth call
                // removes data1 from the tail and puts data4 first.
                Assert.AreEqual(data4, buffer.GetFirstBlock());
            }
        }

        #region "Fields"
        /// <summary>
        /// Index 0 is the head: InsertAtEnd evicts from it and InsertAtFront inserts at it.
        /// </summary>
        List<TypeMed64Data> buffer;
        /// <summary>
        /// Maximum block count, enforced only while inserting. A value of 0 means no block is
        /// stored.
        /// </summary>
        uint bufferLimit;
        int nPts;
        /// <summary>
        /// Column count taken from the first block put into an empty list; inserts compare new
        /// blocks against it. Clear leaves it as it is until the next insert into an empty list
        /// overwrites it.
        /// </summary>
        int nChans;
        #endregion

        #region "Constructors"
        /// <summary>
        /// bufferLimit keeps its default of 0, so BufferLimit must be set before any insert will
        /// keep a block.
        /// </summary>
        public DataBlockFifo()
        {
            buffer = new List<TypeMed64Data>();
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bufferLimit">Maximum number of blocks allowed in buffer</param>
        public DataBlockFifo(uint bufferLimit)
        {
            this.bufferLimit = bufferLimit;

            // Any exception from creating the list is written to the console and rethrown as a
            // plain Exception with a prefixed message.
            try
            {
                buffer = new List<TypeMed64Data>();
            }
            catch (Exception ex)
            {
                string report = "DataBlockFifo constructor: " + ex.Message;
                Console.WriteLine(report);
                throw new Exception(report);
            }
        }
        #endregion

        #region "Properties"
        public uint BufferLimit
        {
            get { return bufferLimit; }
            // Setting a smaller limit does not trim the list; the next insert removes blocks until
            // the count is below the new limit. For example, with 3 blocks and a new limit of 1,
            // InsertAtEnd removes all three and then adds the new block as the only one.
            set { bufferLimit = value; }
        }
        public int BufferLength
        {
            get { return buffer.Count; }
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Clears buffer
        /// </summary>
        public void Clear()
        {
            // Only the list is emptied. nChans keeps its value, so GetFifoYVals still accepts the
            // old channel indexes and returns empty vectors.
            buffer.Clear();
        }
        /// <summary>
        /// Adds DataBlockType to end of queue
        /// </summary>
        /// <param name="block">data block</param>
        public void InsertAtEnd(TypeMed64Data block)
        {
            try
            {
                // When the list is full and the limit exceeds 1, a block of the wrong width is
                // rejected here, before the eviction below can discard a stored block. With a
                // limit of 1 this check is skipped, the eviction empties the list, and the new
                // block's width becomes nChans.
                if (buffer.Count >= bufferLimit && bufferLimit > 1 && block.DataMatrix.GetLength(1) != nChans)
                    throw new Exception("New block data is wrong size!");

                // Removes from the head until there is room for one more block; with a limit of 3
                // and 3 blocks, one removal leaves 2.
                while (buffer.Count >= bufferLimit)
                {
                    // With a limit of 0 the loop keeps removing until the list is empty, then
                    // returns without adding the block.
                    if (buffer.Count == bufferLimit && bufferLimit == 0)
                        return;

                    buffer.RemoveAt(0);
                }

                // A non-empty list means nChans is set, so the block must match it. An empty list,
                // whether new, cleared or just emptied by eviction, takes this block's column
                // count.
                if (buffer.Count > 0)
                {
                    if (block.DataMatrix.GetLength(1) != nChans)
                        throw new Exception("New block data is wrong size!");
                }
                else
                {
                    nChans = block.DataMatrix.GetLength(1);
                }

                buffer.Add(block);
            }
            catch (Exception ex)
            {
                // Any failure, including the size checks and a null block whose DataMatrix is
                // read, is logged and rethrown as a plain Exception with this prefix. The original
                // exception type is not kept.
                string report = "DataBlockFifo.Add: " + ex.Message;
                Console.WriteLine(report);
                throw new Exception(report);
            }
        }

        /// <summary>
        /// Matches on BlockInfo.BlockNumber rather than on the object reference, so a different
        /// object with the same block number counts as present. The loop checks every block even
        /// after a match.
        /// </summary>
        public bool BufferContainsBlock(TypeMed64Data block)
        {
            bool containsIt = false;
            foreach (TypeMed64Data item in buffer)
            {
                if (item.BlockInfo.BlockNumber == block.BlockInfo.BlockNumber)
                {
                    containsIt = true;
                }
            }
            return containsIt;
        }

        /// <summary>
        /// Adds DataBlockType to front of queue
        /// </summary>
        /// <param name="block">data block</param>
        public void InsertAtFront(TypeMed64Data block)
        {
            try
            {
                // Same pre-eviction width check as in InsertAtEnd. With a limit of 1, removing the
                // tail empties the list and the new width is adopted.
                if (buffer.Count >= bufferLimit && bufferLimit > 1 && block.DataMatrix.GetLength(1) != nChans)
                    throw new Exception("New block data is wrong size!");

                while (buffer.Count >= bufferLimit)
                {
                    // A limit of 0 returns on the first pass, leaving the existing blocks in place
                    // and not adding this one.
                    if (bufferLimit == 0)
                        return;

                    // Evicts from the tail, the opposite end from InsertAtEnd, so a block placed
                    // in front pushes the last block out.
                    buffer.RemoveAt(buffer.Count - 1);
                }

                if (buffer.Count > 0)
                {
                    if (block.DataMatrix.GetLength(1) != nChans)
                        throw new Exception("New block data is wrong size!");
                }
                else
                {
                    nChans = block.DataMatrix.GetLength(1);
                }

                buffer.Insert(0, block);
            }
            catch (Exception ex)
            {
                string report = "DataBlockFifo.Add: " + ex.Message;
                Console.WriteLine(report);
                throw new Exception(report);
            }
        }
        /// <summary>
        /// Get ALL buffer data in vector format for plotting
        /// </summary>
        /// <returns></returns>
        public double[,] GetFifoYValsMatrix()
        {
            // Rows of all blocks are stacked into one matrix of NumTotalBufferPoints rows by
            // nChans columns. An empty list gives 0 rows.
            int vectorLength = NumTotalBufferPoints;
            double[,] yVals = new double[vectorLength, nChans];

            int i = 0;

            foreach (TypeMed64Data block in buffer)
            {
                // IndexToBlockStart sums the rows of earlier blocks, so blocks of 3 and 2 rows
                // start at rows 0 and 3. It rescans the list on each call, so this loop's cost
                // grows with the square of the block count.
                int blockStartPointIndex = IndexToBlockStart(i);

                int numBlockPoints = NumBlockPoints(i);
                for (int j = 0; j < numBlockPoints; j++)
                {
                    // Reads nChans columns from each block, which depends on the inserts having
                    // kept every block at that width.
                    for (int k = 0; k < nChans; k++)
                    {
                        yVals[blockStartPointIndex + j, k] = block.DataMatrix[j, k];
                    }
                }
                i++;
            }

            return yVals;
        }
        /// <summary>
        /// Get one column out of the buffer for plotting.  The column is the individual electrode response over time.
        /// </summary>
        /// <param name="channel">Which column to retrieve</param>
        /// <returns></returns>
        public double[] GetFifoYVals(uint channel)
        {
            try
            {
                // channel is uint and nChans is int, so both are compared as long. A new fifo has
                // nChans 0 and rejects every channel.
                if (channel >= nChans)
                    throw new Exception("Column index out of bounds!");
            }
            catch (Exception ex)
            {
                // The throw above is caught here only to add the method prefix and log it before
                // rethrowing as a plain Exception.
                string report = "DataBlockFifo.GetFifoCol: " + ex.Message;
                Console.WriteLine(report);
                throw new Exception(report);
            }

            int vectorLength = NumTotalBufferPoints;
            double[] vector = new double[vectorLength];

            int i = 0;

            foreach (TypeMed64Data block in buffer)
            {
                int blockStartPointIndex = IndexToBlockStart(i);

                int numBlockPoints = NumBlockPoints(i);
                for (int j = 0; j < numBlockPoints; j++)
                {
                    // Takes one column from each block's rows and writes it at that block's
                    // offset, so the vector holds the channel's samples across all blocks in list
                    // order.
                    vector[blockStartPointIndex + j] = block.DataMatrix[j, channel];
                }
                i++;
            }

            return vector;
        }
        /// <summary>
        /// Get the full X value vector covering the total recording time.
        /// </summary>
        /// <returns></returns>
        public double[] GetFifoXVals()
        {
            int vectorLength = NumTotalBufferPoints;
            double[] vector = new double[vectorLength];

            int i = 0;

            foreach (TypeMed64Data block in buffer)
            {
                int blockStartPointIndex = IndexToBlockStart(i);

                int numBlockPoints = NumBlockPoints(i);
                for (int j = 0; j < numBlockPoints; j++)
                {
                    // Each block's XValues needs at least as many entries as its matrix has rows,
                    // because j runs over the matrix rows.
                    vector[blockStartPointIndex + j] = block.XValues[j];
                }
                i++;
            }

            return vector;
        }
        /// <summary>
        /// gets the first buffer block without removing it from the list.
        /// </summary>
        /// <returns></returns>
        public TypeMed64Data GetFirstBlock()
        {
            TypeMed64Data currentBlock = null;

            // An empty list gives null instead of an exception. ToArray copies the whole list
            // before index 0 is read.
            if (buffer.Count == 0)
                currentBlock = null;
            else
            {
                currentBlock = buffer.ToArray()[0];
            }

            return currentBlock;
        }
        /// <summary>
        /// gets the buffer block at the index indicated without removing it from the list.
        /// </summary>
        /// <returns></returns>
        public TypeMed64Data GetBlock(int index)
        {
            TypeMed64Data currentBlock = null;

            // Out-of-range indexes, negative ones included, give null instead of an exception.
            if (buffer.Count == 0 || (index < 0) || (index >= buffer.Count))
                currentBlock = null;
            else
            {
                currentBlock = buffer.ToArray()[index];
            }

            return currentBlock;
        }
        /// <summary>
        /// returns the first buffer block and removes it from the buffer
        /// </summary>
        /// <returns></returns>
        public TypeMed64Data PopFirstBlock()
        {
            // An empty list makes index 0 throw IndexOutOfRangeException, which is not wrapped, so
            // callers need BufferLength above 0.
            TypeMed64Data currentBlock = buffer.ToArray()[0];
            buffer.RemoveAt(0);
            return currentBlock;
        }
        /// <summary>
        /// Returns the last buffer block
        /// </summary>
        /// <returns></returns>
        TypeMed64Data GetLastBlock()
        {
            // Private helper for Average; returns null for an empty list.
            if (buffer.Count == 0)
                return null;

            return buffer.ToArray()[buffer.Count - 1];
        }
        /// <summary>
        /// Sums all blocks and divides by number of blocks
        /// </summary>
        /// <returns></returns>
        public TypeMed64Data Average()
        {
            // Starts from a Clone of the last block, whose matrix holds the running sum. The loop
            // below therefore stops before index Count - 1, since that block's values are already
            // counted.
            TypeMed64Data avgBlock = GetLastBlock();

            avgBlock = avgBlock == null ? null : (TypeMed64Data)avgBlock.Clone();

            if (avgBlock == null)
                return avgBlock;

            // Adds blocks 0 through Count - 2. With [0,0] values of 1, 5 and 9, the clone starts
            // at 9 and reaches 15, and the division below gives 5.
            for (int i = 0; i < buffer.Count - 1; i++)
            {
                TypeMed64Data block = buffer.ToArray()[i];
                // Sizes come from the last block, so each earlier block needs at least that many
                // rows. Column counts already match because of the insert checks.
                for (int j = 0; j < avgBlock.DataMatrix.GetLength(0); j++)
                {
                    for (int k = 0; k < avgBlock.DataMatrix.GetLength(1); k++)
                    {
                        avgBlock.DataMatrix[j, k] += block.DataMatrix[j, k];
                    }
                }
            }

            for (int j = 0; j < avgBlock.DataMatrix.GetLength(0); j++)
            {
                for (int k = 0; k < avgBlock.DataMatrix.GetLength(1); k++)
                {
                    // Divides by the full block count, the last block included. Count is an int,
                    // but the division is done in double.
                    avgBlock.DataMatrix[j, k] /= buffer.Count;
                }
            }

            return avgBlock;
        }
        /// <summary>
        /// Concatenates all blocks
        /// </summary>
        /// <returns></returns>
        public TypeMed64Data ConcatenateBlocks()
        {
            // An empty list gives null. Otherwise the concatenated x vector and y matrix are
            // wrapped in one new block.
            if (buffer.Count == 0)
                return null;

            double[] xdata = GetFifoXVals();
            double[,] ydata = GetFifoYValsMatrix();

            // The voltage range and BlockInfo come from the first block only, so the result
            // carries the head block's info.
            double voltageRange = GetFirstBlock().DaqVoltageRange_V;
            DataBlockInfo bi = GetFirstBlock().BlockInfo;

            return new TypeMed64Data(xdata, ydata, voltageRange, bi);
        }
        #endregion

        #region "Helpers"
        /// <summary>
        /// Calculates the total number of sample points in the queue
        /// </summary>
        public int NumTotalBufferPoints
        {
            get
            {
                int npts = 0;
                foreach (TypeMed64Data block in buffer)
                {
                    // Sums the matrix rows of every block. Each flattening reader uses this total
                    // to size its output.
                    npts += block.DataMatrix.GetLength(0);
                }
                return npts;
            }
        }
        /// <summary>
        /// Calculates the number of sample points in the given block
        /// </summary>
        /// <param name="bufferIndex">0 = first block, 1 = second block, etc.</param>
        /// <returns>Number of samples in the single block.</returns>
        public int NumBlockPoints(int bufferIndex)
        {
            // Returns -1 instead of throwing for a bad index or a missing matrix.
            if (bufferIndex < 0 || bufferIndex >= buffer.Count)
                return -1;

            if (buffer[bufferIndex].DataMatrix == null)
                return -1;

            return buffer[bufferIndex].DataMatrix.GetLength(0);
        }
        /// <summary>
        /// Computes the index of a channel vector, given a block number.  (This is needed because each the vectors are stacked end to end for plotting.)
        /// </summary>
        /// <param name="blockNum">block number to convert</param>
        /// <returns>index of vector</returns>
        public int IndexToBlockStart(int blockNum)
        {
            // Returns -1 for an invalid block number or a missing matrix, as NumBlockPoints does.
            if (blockNum < 0 || blockNum >= buffer.Count)
                return -1;

            if (buffer[blockNum].DataMatrix == null)
                return -1;

            int blockStartPoint = 0;

            int blockIndex = 0;
            // Adds the row counts of the blocks before blockNum. Blocks of 3, 2 and 4 rows give 5
            // for blockNum 2.
            foreach (TypeMed64Data block in buffer)
            {
                if (blockIndex == blockNum)
                    break;
                blockStartPoint += block.DataMatrix.GetLength(0);
                blockIndex++;
            }
            return blockStartPoint;
        }
        /// <summary>
        /// Returns the number of channels
        /// </summary>
        public int NumChannels
        {
            get
            {
                // 0 until the first insert into an empty list, and kept after Clear.
                return nChans;
            }
        }
        /// <summary>
        /// Returns the maximum value of all channels over the entire block buffer.  Useful for scaling the axis when plotting.
        /// </summary>
        public double MaxYValue_uV
        {
            get
            {
                // Starts at 0, so an empty buffer or all-zero data yields 0. Magnitudes are used,
                // so a sample of -7 counts as 7000.
                double maxval = 0.0;

                for (uint c = 0; c < nChans; c++)
                {
                    // Builds a full channel vector for each channel, and each build rescans the
                    // list through IndexToBlockStart.
                    double[] data = GetFifoYVals(c);
                    foreach (double dataVal in data)
                    {
                        // Scales each magnitude by 1000, so a stored 12 becomes 12000.
                        double maxvalForThisPoint = Math.Abs(dataVal * 1000.0);
                        if (maxvalForThisPoint > maxval)
                            maxval = maxvalForThisPoint;
                    }
                }
                return maxval;
            }
        }
        #endregion
    }
}
