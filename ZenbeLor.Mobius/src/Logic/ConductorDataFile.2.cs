using System;

namespace ZenbeLor.Mobius.Logic
{
    public class ConductorDataFile
    {
        private ConductorParameterFile baseDsp;
        private System.IO.FileStream fs;
        private System.IO.BinaryReader br;
        private int numChannels;
        private double samplingFreq_Hz;
        private bool dataOk;

        //***************************************************
        //* Takes filename and baseDsp as parameters
        //************************************************

        public ConductorDataFile(string medDataFilename, ConductorParameterFile dsp)
        {
            baseDsp = dsp;
            numChannels = dsp.NumChannels;
            samplingFreq_Hz = dsp.SamplingFreq_Hz;
            string message = OpenDataForRead(medDataFilename);
            //failed to open file
            if (ErrorExists(message))
            {
                Console.WriteLine("MedDataSource:MedDataSource:{0}", message);
                return;
            }
            //success
            dataOk = true;
        }

        public void Dispose()
        {
            if (br != null)
            {
                br.Close();
            }
            if (fs != null)
            {
                fs.Dispose();
            }
        }

        public void Reset()
        {
            if (fs != null)
            {
                fs.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }

        //****************
        //* open stream *
        //****************

        private string OpenDataForRead(string medDataFilename)
        {
            string err = null;
            try
            {
                fs = new System.IO.FileStream(medDataFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                br = new System.IO.BinaryReader(fs);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                Console.WriteLine("The file {0} was not found", medDataFilename);
                err = ex.Message;
            }
            catch (ArgumentNullException ex)
            {
                Console.WriteLine("The filestream was null");
                err = ex.Message;
            }
            catch (FormatException ex)
            {
                Console.WriteLine("A FormatException was thrown");
                err = ex.Message;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception {0}: {1}", ex.GetType().ToString(), ex.Message);
                err = ex.Message;
            }
            return err;
        }

        //***** GetTrace method ******

        public void GetTrace(int traceNum,
                            double startTime_ms,
                            double endTime_ms,
                            out double[,] data)
        {
            data = null;
            if (!dataOk) return; //read of file failed

            //insure we don't go outside voltage data bounds.
            if (startTime_ms < 0 || endTime_ms < 0
                 || endTime_ms < startTime_ms || IsNonValue(startTime_ms)
                 || IsNonValue(endTime_ms))
            {
                return;
            }
             //insure we have sane dsp
            ConductorParameterFile dsp = baseDsp; 
            if (dsp == null) return;

            bool isNalFile = dsp.IsMedExportFile;
            long oneShotSize = dsp.FragmentSize;

            if (!(TimeToIndex(endTime_ms, dsp.SamplingFreq_Hz) < oneShotSize))
            {
                return; //we will not get any data from this file
            }
            //REMEMBER! -- The DSP only works with an OFFSET and duration!
            {
                long startIndex = TimeToIndex(endTime_ms, dsp.SamplingFreq_Hz) - TimeToIndex(startTime_ms, dsp.SamplingFreq_Hz) + 1;

                data = new double[startIndex, (dsp.NumChannels + 1)];

                //fill in the time stamp column
                FillTimeStampColumn(data, startIndex, startTime_ms, dsp.SamplingFreq_Hz);

                //now the meat we need to extract from the stream
                if (isNalFile)
                {
                    FillChannelColumns2(dsp, traceNum, startTime_ms, startIndex, data);
                }
                else
                {
                    FillChannelColumns(dsp, traceNum, startTime_ms, startIndex, data);
                }
            }
        }

        //***************************
        //* Fills the "Time" column *
        //***************************
        private void FillTimeStampColumn(double[,] data, long numPointsPerExtent, double startTime_ms, double samplingFreq_Hz)
        {
            double timeMarkDelta_ms = (1000 / samplingFreq_Hz);
            for (int point = 0; point < numPointsPerExtent; point++)
            {
                data[point, 0] = (point * timeMarkDelta_ms) + startTime_ms;
            }
        }

        //***************************************
        //* Fills in the voltage for each point
        //**************************************
        private void FillChannelColumns2(ConductorParameterFile dsp,
                                        int traceNum,
                                        double offsetInToTrace_ms,
                                        long numPointsPerExtent,
                                        double[,] data)
        {
            double maxVoltage_mV = (dsp.Amplitude * MaxV(dsp.Gain)) / 2048;
            int numAllChannels = dsp.NumChannels;
            int numActiveChannels = dsp.NumActiveChannels;
            int oneRecordSize = dsp.OneRecordSize * numActiveChannels;
            long fileOffset = (long)traceNum * oneRecordSize;
        
            //we can't guarantee that the offsets start at the 1st data point (but they usually do)
            long indexIntoTrace = TimeToIndex(offsetInToTrace_ms, dsp.SamplingFreq_Hz) * numActiveChannels;
            long offsetIntoExtent = (fileOffset + indexIntoTrace);
            long seekOffset = offsetIntoExtent * 2; //short (2 bytes) for each data point

            if (seekOffset != br.BaseStream.Position)
            {
                br.BaseStream.Seek(seekOffset, System.IO.SeekOrigin.Begin);
            }
            for (long pointInMed = 0; pointInMed < numPointsPerExtent; pointInMed++)
            {
                for (long channel = 0; channel < numAllChannels; channel++)
                {
                    if (dsp.ActiveChannels_ref[channel])
                    {
                        byte[] sByteAry = br.ReadBytes(2);
                        //If array is empty there is an symbol to look for at the end of the reads
                        short s = (sByteAry.Length < 2) ? (short)0 : BitConverter.ToInt16(sByteAry, 0);
                        data[pointInMed, channel + 1] = maxVoltage_mV * s;
                    }
                    else
                    {
                        //don't read it... 
                    }
                }//loop next channel
            }//loop next point
        }

        private void FillChannelColumns(ConductorParameterFile dsp,
                                        int traceNum,
                                        double startTime_ms,
                                        long numPointsPerExtent,
                                        double[,] data)
        {
            //loop through each board (we will usually only have 1 board when we read)
            double maxVoltage_mV = (dsp.Amplitude * MaxV(dsp.Gain)) / 2048;
            int offsetIntoColumns = 0;
            int numChannelsPerBoard = dsp.NumChannelsPerBoard;
            for (int board = 0; board < dsp.NumDaqBoards; board++)
            {
                //copy these points to the array
                long indexIntoTrace = TimeToIndex(startTime_ms, dsp.SamplingFreq_Hz);
                for (long queryPoint = 0; queryPoint < numPointsPerExtent; queryPoint++)
                {
                    long seekOffset = OffsetIntoTrace(dsp, traceNum, board, indexIntoTrace);
                    if (seekOffset != br.BaseStream.Position)
                    {
                        br.BaseStream.Seek(seekOffset, System.IO.SeekOrigin.Begin);
                    }

                    //references to bytes:
                    byte[] sByteAry = br.ReadBytes(2 * numChannelsPerBoard);
                    for (int boardChannel = 0; boardChannel < numChannelsPerBoard; boardChannel++)
                    {
                        int channel = offsetIntoColumns + boardChannel;

                        //If array is empty there is an symbol to look for at the end of the reads
                        short s = (sByteAry.Length < 2 * boardChannel + 2) ? (short)0 : BitConverter.ToInt16(sByteAry, 2 * boardChannel);
                        data[queryPoint, channel + 1] = maxVoltage_mV * s;
                    }//loop next channel
                    indexIntoTrace++;
                }//loop next query point
                offsetIntoColumns += numChannelsPerBoard;
            } //loop next board
        }

        ///<summary>
        /// Calculates file offset (in bytes) to index of specified trace.
        /// 
        /// We base this calculation on interleaved MED64 format in which "one-shots" of data
        /// are written to the data file for each DAQ board. 
        /// 
        /// For example, let's say our oneShotSize is 0.016 seconds. Based on our sampling rate 
        /// of 25 KHz, we know that our oneShot consists of 400 data points for each active
        /// channel on the DAQ board, assuming that the DAQ board consists of 64 channels.
        ///      25 KHz = 25,000 samples per second = 25 samples per ms
        ///      25 samples/ms * 16 (oneShotSize) = 400 samples for 16 ms or 0.016 seconds
        /// Therefore, each one-shot consists for 400 x 64 or 25,600 samples.
        ///      64 channels * 400 samples = 25,600 samples.
        ///  These samples are written to the file in channel order.  
        ///  
        /// We've observed that samples in the file are arranged in fragments. Each fragment
        /// consists of 300 one-shots. In the case of the DSP using 400 channels, we
        /// end up with following set of constants and computations for the file.
        ///     
        ///     numChannels on board = 64
        ///     numSamplesPerActiveChannelOneShot = 25 samples/ms * 16 msOneShotSize = 400
        ///     numOneShotPerFragment = 300
        ///     sizeOfOneOneShot = 64 channels * 0.016ms_per_shot * 25,000 samples per second = 25,600
        ///     sizeOfFragment = 300 * 25,600 = 7,680,000 or 7.7 M
        ///     
        /// We verified these computations using a FileView hex dump of the file.
        /// 
        /// Each sample is a short (2 bytes).
        /// </summary>
        ///<param name="dsp">
        ///    DSP
        /// </param>
        ///<param name="traceNum">
        ///    For the 1st trace in a file, this will be 0. For the 2nd trace, 1, and so on.
        /// </param>
        ///<param name="daqBoard">
        ///    Of the file has data for multiple boards, this indicates which board's fragment to access
        ///    Normally just 1 board, so use 0.
        /// </param>
        ///<param name="indexIntoTrace">
        ///    Number of samples from start of trace where we want to start reading.
        /// </param>
        private long OffsetIntoTrace(ConductorParameterFile dsp,
                                        int traceNum,
                                        int daqBoard,
                                        long indexIntoTrace)
        {
            long numChannels = dsp.NumChannels; 
            long numChannelsPerBoard = dsp.NumChannelsPerBoard;

            long offset;
            long fragmentSizeInSamples = dsp.FragmentSize * numChannels; //all per board per factory spec
            long oneShotFromStart = indexIntoTrace / dsp.OneShotSize;
            long indexIntoOneShot = indexIntoTrace % dsp.OneShotSize;
            long oneShotSizeInSamples = dsp.OneShotSize * numChannels;
            long boardSizeInSamples = dsp.OneShotSize * numChannelsPerBoard;

            long traceOffset = fragmentSizeInSamples * traceNum;
            long oneShotOffset = oneShotFromStart * oneShotSizeInSamples;
            long boardOffset = daqBoard * boardSizeInSamples;
            long fileOffset = indexIntoOneShot * numChannelsPerBoard;

            offset = (traceOffset + oneShotOffset + boardOffset + fileOffset) * 2;

            return offset;
        }

        //*********************************************
        //* Used to determine max voltage per channel
        //   Max Voltage is 5 volts for range. Gain is used to fix mV/uA conversion factor
        //********************************************
        private double MaxV(double gain)
        {
            return 5.0F / (gain);
        }

        //************************
        //* Converts time to index
        //************************
        private long TimeToIndex(double time_ms, double samplingFreq_Hz)
        {
            long retVal = -1;
            if (time_ms < 0 || Double.IsNaN(time_ms) || Double.IsInfinity(time_ms) ||
                samplingFreq_Hz < 0 || Double.IsNaN(samplingFreq_Hz) || Double.IsInfinity(samplingFreq_Hz))
            {
                return retVal;
            }
            retVal = Convert.ToInt64(time_ms * ((samplingFreq_Hz / 1000)));
            return retVal;
        }
        //************************
        //* Converts index to time
        //************************
        private double IndexToTime_Ms(long index, double samplingFreq_Hz)
        {
            double retVal = Double.NaN;
            if (index < 0 || 
                samplingFreq_Hz < 0 || Double.IsNaN(samplingFreq_Hz) || Double.IsInfinity(samplingFreq_Hz))
            {
                return retVal;
            }
            retVal = (double)(1000 * (double)index / samplingFreq_Hz);
            return retVal;
        }


       private bool IsNonValue(double x)
        {
            return Double.IsNaN(x) || Double.IsInfinity(x);
        }

        private bool ErrorExists(string errorMessage)
        {
            return errorMessage != null;
        }
    }

} //end namespace
