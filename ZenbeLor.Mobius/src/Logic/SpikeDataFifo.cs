using System.Collections;

namespace ZenbeLor.Mobius.Logic
{   
    /// <summary>
    /// SpikeWidget needs this to manage a FIFO of SpikeData blocks
    /// </summary>
    public class SpikeDataFifo
    {
        private const int minSize = 1;
        private const int maxSize = 20;

        private ArrayList queue;
        private int size = minSize; // current max size of queue by number of elements
 
        /// <summary>
        /// Constructor.
        /// </summary>
        public SpikeDataFifo()
        {
            queue = new ArrayList();
        }

        /// <summary>
        /// Get a TypeSpikeData object from a particular index position in the queue.
        /// </summary>
        /// <param name="index">Position in the queue that the object is at.</param>
        /// <returns></returns>
        public TypeSpikeData GetElementAt(int index)
        {
            if (index >= 0 && index < Length)
            {
                return (TypeSpikeData)queue[index];
            }
            return null;
        }
      
        /// <summary>
        /// Get the number of TypeSpikeData objects in the queue.
        /// </summary>
        public int Length
        {
            get { return queue.Count; }
        }

        /// <summary>
        /// Get or set the maximum size of the FIFO queue.
        /// </summary>
        public int Size
        {
            get { return size; }

            set
            {
                if (value < minSize || value > maxSize)
                     return;

                size = value;
                
                while (queue.Count > size)
                {
                    queue.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Add's a new TypeSpikeData object to the end of the FIFO queue.
        /// </summary>
        /// <param name="spikeData">TypeSpikeData object to add to the queue.</param>
        public void AddToEnd(TypeSpikeData spikeData)
        {
            if (spikeData.BlockInfo.IsFirstBlockOfTrace)
            {
                Clear();
            }
            else
            {
                while (queue.Count >= size)
                {
                    // need to remove this one.  
                    queue.RemoveAt(0);
                }
            }
            queue.Add(spikeData);
        }

        /// <summary>
        /// Add's a new TypeSpikeData object to the start of the FIFO queue.
        /// </summary>
        /// <param name="spikeData">TypeSpikeData object to add to the queue.</param>
        public void AddToStart(TypeSpikeData spikeData)
        {
            if (spikeData.BlockInfo.IsLastBlockOfTrace)
            {
                Clear();
                AddToEnd(spikeData);
                return;

            }
            while (queue.Count >= size)
            {
                // need to remove this one.  
                queue.RemoveAt(queue.Count - 1);
            }

            queue.Insert(0, spikeData);
        }

        /// <summary>
        /// The queue is cleared.
        /// </summary>
        public void Clear()
        {
            queue.Clear();
        }

        /// <summary>
        /// Determines if a particular block number is stored in the FIFO queue.
        /// </summary>
        /// <param name="spikeData"></param>
        /// <returns></returns>        
        public bool BlockIsInFifo(TypeSpikeData spikeData)
        {
            int c;
            for (c = 0; c < queue.Count; c++)
            {
                if (((TypeSpikeData)queue[c]).BlockInfo.BlockNumber == spikeData.BlockInfo.BlockNumber)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
