/*
 * Applies one configurable filter to each incoming TypeMed64Data packet and passes the result on
 * through FirePacketReady. The filter is DC removal, Bessel low-pass or high-pass with 2 or 9
 * poles, moving-average smoothing, or down-sampling with or without an anti-alias low-pass.
 * ReceiveDataPacket snapshots the settings under ssLock, filters a Clone of the packet, and fires
 * a new packet built from it. Each filter walks up to 64 channel columns of DataMatrix ([sample,
 * channel]) and skips inactive channels. It copies one column out, filters it and writes it back
 * in place. The two down-sampling paths instead build a new TypeMed64Data with fewer rows and a
 * new sampling rate, which is why the filters take the data by ref. Settings are loaded and saved
 * from XML under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenbeLor.Tools.Math;
using ZenbeLor.Tools.Diagnostics;
using System.Xml;
using System.IO;
using NationalInstruments.Analysis.Dsp.Filters;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Implementation for the raw data filter functionality
    /// </summary>
    public class FilterRawDataNode : BaseConsumerNode
    {
        /// <summary>
        /// Guards settings. The XML reader and writer take it, and ReceiveDataPacket holds it only
        /// long enough to clone the settings.
        /// </summary>
        public object ssLock = new object();
        public FilterRawDataSettings settings = new FilterRawDataSettings();
        /// <summary>
        /// Every channel loop runs over this fixed count, so ActiveChannels_ref must have at least
        /// 64 entries and DataMatrix at least 64 columns for any active channel index.
        /// </summary>
        private const int nChannels = 64;

        #region Constructor / Destructor

        public FilterRawDataNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Processing of rawdata packets
        /// </summary>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // A null event argument is ignored without firing anything downstream.
            if (dpea == null)
                return;
            try
            {
                #region Check Data Type
                // Any other payload type is rejected before filtering starts. The catch below
                // reports it and then rethrows.
                if (!(dpea.Data is TypeMed64Data))
                    throw PDebug.Ex(this, "Data type mismatch");
                #endregion

                FilterRawDataSettings settingsSnapshot;
                lock (ssLock)
                {
                    // Filtering one block uses a private copy of the settings. A settings reload
                    // during the block therefore cannot switch the filter type or parameter
                    // halfway through.
                    settingsSnapshot = (FilterRawDataSettings)settings.Clone();
                }

                TypeMed64Data sourceData = (TypeMed64Data)dpea.Data;
                
                #region Execute Filtering of Raw Data
                // The filters write into filteredData's DataMatrix, or replace filteredData
                // altogether in the down-sampling cases, rather than touching sourceData directly.
                TypeMed64Data filteredData = (TypeMed64Data)sourceData.Clone();
                // FilterParam means something different for each type: window length in ms for
                // DC_Remove and Smoothing, cutoff in Hz for the Bessel filters, and target
                // sampling rate in Hz for down-sampling. None fires the clone unchanged, and any
                // other value throws.
                if (settingsSnapshot.FilterType == FilterRawDataSettings.FilterTypeEnum.DC_Remove)
                    FilterDataMean(ref filteredData, settingsSnapshot);
                else if (settingsSnapshot.FilterType == FilterRawDataSettings.FilterTypeEnum.BesselLowPass2)
                    FilterDataBesselLowPass(ref filteredData, settingsSnapshot, 2);
                else if (settingsSnapshot.FilterType == FilterRawDataSettings.FilterTypeEnum.BesselLowPass9)
                    FilterDataBesselLowPass(ref filteredData, settingsSnapshot, 9);
                else if (settingsSnapshot.FilterType == FilterRawDataSettings.FilterTypeEnum.BesselHighPass2)
                    FilterDataBesselHighPass(ref filteredData, settingsSnapshot, 2);
                else if (settingsSnapshot.FilterType == FilterRawDataSettings.FilterTypeEnum.BesselHighPass9)
                    FilterDataBesselHighPass(ref filteredData, settingsSnapshot, 9);
                else if (settingsSnapshot.FilterType == FilterRawDataSettings.FilterTypeEnum.Smoothing)
                    FilterDataSmoothing(ref filteredData, settingsSnapshot);
                else if (settingsSnapshot.FilterType == FilterRawDataSettings.FilterTypeEnum.DownSampling)
                    FilterDataDownSampling(ref filteredData, settingsSnapshot);
                else if(settingsSnapshot.FilterType == FilterRawDataSettings.FilterTypeEnum.DownSamplingNoLowPass)
                    FilterDataDownSamplingNoLowPass(ref filteredData, settingsSnapshot);
                else if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.None)
                    throw PDebug.Ex(this, "Invalid filter type: " + settingsSnapshot.FilterType);
                #endregion

                #region Create the Data Packet
                DataPacketEventArgs filteredDpea = new DataPacketEventArgs(filteredData);
                #endregion

                FirePacketReady(filteredDpea); // fire the event

            }

            catch (Exception ex)
            {
                // Errors are shown through iNodeUi as a warning with the stack trace and then
                // rethrown to the sender.
                iNodeUi.WarningMessageBox(ex.Message + ":\n" + ex.StackTrace);
                throw ex;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Removes slow drift from each active channel by subtracting a centred moving average
        /// whose width, in ms, comes from FilterParam.
        /// </summary>
        private void FilterDataMean(ref TypeMed64Data rawData, FilterRawDataSettings settingsSnapshot)
        {
            if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.DC_Remove)
                throw PDebug.Ex(this, "Wrong filter type");

            if (rawData == null) return;
            double[,] yValuesMatrix = rawData.DataMatrix;
            int nPointsPerChannel = yValuesMatrix.GetLength(0);
            double[] oneYVector = new double[nPointsPerChannel];
            double[] oneYVectorFiltered = new double[nPointsPerChannel];
            bool[] activeChannels = rawData.BlockInfo.ActiveChannels_ref;

            #region Highpass Filter
            // Each active column is copied into a reusable vector, filtered, and written back in
            // place. Inactive columns are left as they are.
            for (int iChannel = 0; iChannel < nChannels; iChannel++)
            {
                if (!activeChannels[iChannel])
                    continue;
                else
                {
                    for (uint j = 0; j < nPointsPerChannel; j++)
                        oneYVector[j] = yValuesMatrix[j, iChannel];
                    FilterOneChannelMean(oneYVector, ref oneYVectorFiltered, rawData.BlockInfo.SamplingFreq_Hz, settingsSnapshot);
                    for (uint j = 0; j < nPointsPerChannel; j++)
                        yValuesMatrix[j, iChannel] = oneYVectorFiltered[j];
                }
            }
            #endregion
        }

        /// <summary>
        /// Computes x minus its running mean over an odd window of windowPoints samples centred on
        /// each point. It keeps one running sum and updates it by one add and one subtract per
        /// step, rather than re-adding the whole window.
        /// </summary>
        private void FilterOneChannelMean(double[] x, ref double[] xFiltered, 
            double samplingFreq_Hz, FilterRawDataSettings settingsSnapshot)
        {
            double windowMs = settingsSnapshot.FilterParam;
            double nPointsPerMs = samplingFreq_Hz / 1000.0;
            // For example, FilterParam 2.0 ms at 10000 Hz gives 20 points, which rounds down to
            // even and then adds one to give 21 (half is 10). 2.5 ms gives 25, which also becomes
            // 25. A window of 0 ms gives 1, and each output is then x[i] - x[i] = 0.
            int windowPoints = (int)(windowMs * nPointsPerMs) / 2 * 2 + 1; // odd: the running sum below spans i - half .. i + half
            int halfWindowPoints = windowPoints / 2;
            int nPoints = x.Length;

            // When the block is shorter than one window, the samples are copied through unchanged
            // and no mean is subtracted.
            if (nPoints < windowPoints)
            {
                x.CopyTo(xFiltered, 0);
                return;
            }

            double sumVal = 0.0;
            int i;
            // The first sum covers x[0] to x[2*half], which is the window centred on index half.
            for (i = 0; i < windowPoints; i++)
                sumVal += x[i];
            double oldVal = sumVal / windowPoints;
            
            // The head samples 0 to half have no full window centred on them, so they all use that
            // first window's mean.
            for (i = 0; i <= halfWindowPoints && i < nPoints; i++)
                xFiltered[i] = x[i] - oldVal;

            // Before index i is written, the sum drops x[i-half-1] and adds x[i+half], so it
            // always covers x[i-half] to x[i+half]. With half = 10, step i = 11 removes x[0] and
            // adds x[21].
            for (i = halfWindowPoints + 1; i < nPoints - halfWindowPoints; i++)
            {
                sumVal = sumVal - x[i - halfWindowPoints - 1];
                sumVal = sumVal + x[i + halfWindowPoints];
                xFiltered[i] = x[i] - (sumVal / windowPoints);
            }

            // The tail samples from nPoints - half onward use the mean of the last full window,
            // which is centred on nPoints - half - 1.
            oldVal = sumVal / windowPoints;
            for (i = nPoints - halfWindowPoints; i < nPoints; i++)
                xFiltered[i] = x[i] - oldVal;
        }

        /// <summary>
        /// High Pass filter the TypeMed64Data object at the desired cutoff frequency
        /// </summary>
        private void FilterDataBesselHighPass(ref TypeMed64Data rawData, FilterRawDataSettings settingsSnapshot, int poles)
        {
            try
            {
                // The filter type is checked again here, so the method refuses to run with
                // settings meant for another filter.
                if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.BesselHighPass2
                    && settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.BesselHighPass9)
                       throw PDebug.Ex(this,"Wrong filter type");

                if (rawData == null) return;
                if ( poles<= 0)
                    throw PDebug.Ex(this,"Low pass filter: Illegal number of poles.");

                //...cutoff frequency is stored in the FilterParam field
                double cutoffFreq_Hz = settingsSnapshot.FilterParam;

                #region (1) Extract the data from 'rawData', and transform it into a form ready for filtering.
                double[,] yValuesMatrix = rawData.DataMatrix;
                int nPointsPerChannel = yValuesMatrix.GetLength(0);
                double[] oneYVector = new double[nPointsPerChannel];
                double[] oneYVectorFiltered = new double[nPointsPerChannel];
                bool[] activeChannels = rawData.BlockInfo.ActiveChannels_ref;
                #endregion (1)

                #region (2) Make sure that the chosen cutoff_freq is acceptable for a filter cascade).
                // The cutoff must stay below half the sampling rate. At 10000 Hz, any cutoff of
                // 5000 Hz or more becomes 4999 Hz.
                if (cutoffFreq_Hz >= 0.5 * rawData.BlockInfo.SamplingFreq_Hz)
                    cutoffFreq_Hz = 0.5 * rawData.BlockInfo.SamplingFreq_Hz - 1;
                #endregion (2)

                #region (3) Create a new Bessel filter object with the required properties:
                BesselHighpassFilter highPassFilterBessel
                    = new BesselHighpassFilter(poles, rawData.BlockInfo.SamplingFreq_Hz, cutoffFreq_Hz);
                #endregion (3)

                #region (4) Apply the Bessel filter to each data channel that had some data in it.
                for (int iChannel = 0; iChannel < nChannels; iChannel++)
                {
                    // Reset runs before every channel, so state left by the previous channel's
                    // samples does not carry into the next one.
                    highPassFilterBessel.Reset(); // need to flush out the history
                    if (!activeChannels[iChannel])
                        continue;
                    else
                    {
                        for (uint timeIndex = 0; timeIndex < nPointsPerChannel; timeIndex++)
                            oneYVector[timeIndex] = yValuesMatrix[timeIndex, iChannel];
                        // FilterData returns a new array, which replaces the reusable buffer for
                        // this channel before it is copied back into the matrix.
                        oneYVectorFiltered = highPassFilterBessel.FilterData(oneYVector);
                        for (uint timeIndex = 0; timeIndex < nPointsPerChannel; timeIndex++)
                            yValuesMatrix[timeIndex, iChannel]
                                = oneYVectorFiltered[timeIndex];
                    }
                }
                #endregion (4) 
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Lowpass filter the TypeMed64Data object with the given cutoff frequency
        /// </summary>
        private void FilterDataBesselLowPass(ref TypeMed64Data rawData, FilterRawDataSettings settingsSnapshot, int poles)
        {
            if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.BesselLowPass2
                && settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.BesselLowPass9)
                throw PDebug.Ex(this, "Wrong filter type");

            if (rawData == null) return;
            if (poles <= 0)
                throw PDebug.Ex(this, "Low pass filter: Illegal number of poles.");
            // FilterParam is the cutoff in Hz. The actual filtering is shared with the
            // down-sampling path through BesselLowPass.
            double cutoffFreq_Hz = settingsSnapshot.FilterParam;
            // Call the BesselLowPass function to do the actual filtering.
            BesselLowPass(rawData, cutoffFreq_Hz, poles);
        }

        /// <summary>
        /// Low-pass filters every active channel of rawData in place. The cutoff is clamped below
        /// half the block's sampling rate, and the filter is reset before each channel, as in the
        /// high-pass path.
        /// </summary>
        private void BesselLowPass(TypeMed64Data rawData, double cutoffFreq_Hz, int poles)
        {
            try
            {
                #region (1) Extract the data from 'rawData', and transform it into a form ready for filtering.
                double[,] yValuesMatrix = rawData.DataMatrix;
                int nPointsPerChannel = yValuesMatrix.GetLength(0);
                double[] oneYVector = new double[nPointsPerChannel];
                double[] oneYVectorFiltered = new double[nPointsPerChannel];
                bool[] activeChannels =  rawData.BlockInfo.ActiveChannels_ref;
                #endregion (1)

                #region (2) Make sure that the chosen cutoff_freq is acceptable for a filter cascade).
                // At 20000 Hz, a requested 10000 Hz becomes 9999 Hz. Down-sampling at subFreq
                // equal to the original rate reaches this clamp.
                if (cutoffFreq_Hz >= 0.5 * rawData.BlockInfo.SamplingFreq_Hz)
                    cutoffFreq_Hz = 0.5 * rawData.BlockInfo.SamplingFreq_Hz - 1;
                #endregion (2)

                #region (3) Create a new Bessel filter object with the required properties:
                BesselLowpassFilter lowPassFilterBessel
                    = new BesselLowpassFilter(poles, rawData.BlockInfo.SamplingFreq_Hz, cutoffFreq_Hz);
                #endregion (3)

                #region (4) Apply the Bessel filter to each data channel that had some data in it.
                for (int iChannel = 0; iChannel < nChannels; iChannel++)
                {
                    lowPassFilterBessel.Reset(); // initialize the filter module for each channel
                    if (!activeChannels[iChannel])
                        continue;
                    else
                    {
                        for (uint timeIndex = 0; timeIndex < nPointsPerChannel; timeIndex++)
                            oneYVector[timeIndex] = yValuesMatrix[timeIndex, iChannel];
                        oneYVectorFiltered = lowPassFilterBessel.FilterData(oneYVector);
                        for (uint timeIndex = 0; timeIndex < nPointsPerChannel; timeIndex++)
                            yValuesMatrix[timeIndex, iChannel]
                                = oneYVectorFiltered[timeIndex];
                    }
                }
                #endregion (4)
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Replaces each active channel with its centred moving average over FilterParam ms, using
        /// the same window arithmetic as the DC removal.
        /// </summary>
        private void FilterDataSmoothing(ref TypeMed64Data rawData, FilterRawDataSettings settingsSnapshot)
        {
            if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.Smoothing)
                throw PDebug.Ex(this, "Wrong filter type");

            if (rawData == null) return;
            double[,] yValuesMatrix = rawData.DataMatrix;
            int nPointsPerChannel = yValuesMatrix.GetLength(0);
            double[] oneYVector = new double[nPointsPerChannel];
            double[] oneYVectorFiltered = new double[nPointsPerChannel];
            bool[] activeChannels = rawData.BlockInfo.ActiveChannels_ref;

            for (int iChannel = 0; iChannel < nChannels; iChannel++)
            {
                if (!activeChannels[iChannel])
                    continue;
                else
                {
                    for (uint j = 0; j < nPointsPerChannel; j++)
                        oneYVector[j] = yValuesMatrix[j, iChannel];
                    FilterOneChannelSmoothing(oneYVector, ref oneYVectorFiltered, rawData.BlockInfo.SamplingFreq_Hz, settingsSnapshot);
                    for (uint j = 0; j < nPointsPerChannel; j++)
                        yValuesMatrix[j, iChannel] = oneYVectorFiltered[j];
                }

            }
        }

        /// <summary>
        /// First low-pass filters the block in place at half the target rate with 20 poles as an
        /// anti-alias step. It then keeps every index_stepsize-th sample and returns a new
        /// TypeMed64Data whose block info carries the target rate.
        /// </summary>
        private void FilterDataDownSampling(ref TypeMed64Data rawData, FilterRawDataSettings settingsSnapshot)
        {
            if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.DownSampling)
                throw PDebug.Ex(this, "Wrong filter type");

            if (rawData == null) return;

            // 'oriFreq_Hz' is the sampling frequency of the given original data in 'rawData', and 'subFreq_Hz' will be 
            // the sampling frequency of the subsampled data that we will obtain after the subsampling filter is applied.
            double oriFreq_Hz = rawData.BlockInfo.SamplingFreq_Hz;
            double subFreq_Hz = settingsSnapshot.FilterParam;
            if (subFreq_Hz > oriFreq_Hz)
                throw PDebug.Ex(this, "subsampling freq > original freq");

            // Both rates are used as divisors or ratios below, so a zero in either is rejected
            // before any filtering runs.
            if (subFreq_Hz == 0 || oriFreq_Hz == 0)
                throw PDebug.Ex(this, "Neither the original nor the subsampling freqs can be zero.");

            #region (1) Set up the subsampling by low-pass filtering the more finely sampled data, ...
            // ... thereby acting as an antialiasing filter
            // Set the LP cutoff of our filtered showing up in rawData.DataMatrix. subFreq_Hz will be our
            // sampling frequency of the data that we return from this module.
            BesselLowPass(rawData, 0.5 * subFreq_Hz, 20);
            #endregion (1)

            #region (2) Make sure we get a non_zero 'rawData.DataMatrix' with non_zero dimension
            // YValues contains Ypoints organized by time sample point and channel number.  The actual data in this array will,
            // of course, have been subsampled and LP aliasing filtered satisfying the requests above.
            // Get the number of points that our 'YValues' array can maximally hold:
            double[,] yValuesMatrix = rawData.DataMatrix;
            // At this point DataMatrix already holds the low-pass filtered samples at the original
            // rate and length.
            if(yValuesMatrix == null) return;
            int nOriPointsPerChannel = yValuesMatrix.GetLength(0);
            if (nOriPointsPerChannel == 0)
                throw PDebug.Ex(this, "No data in data block.");
            #endregion (2)

            #region (3) Calculate the total number of sampling points in our subsampled data.

            // Here we calculate the ratio of the original and subsampling frequencies:  Frequency_oriFreq_Hz/Frequency_subFreq_Hz.  
            // Then we multiply this ratio by the total points of the original data array to get the number of 
            // subsampled data points that we'll create with the filter.
            int nSubPointsPerChannel = (int)System.Math.Floor(subFreq_Hz / oriFreq_Hz * nOriPointsPerChannel);
            // For example, 20000 Hz to 5000 Hz with 1000 samples gives floor(0.25 * 1000) = 250
            // points. A ratio so small that the product falls below 1, such as 0.05 * 10 = 0.5,
            // would give 0, and the block is then forced to 2 points.
            if (nSubPointsPerChannel == 0) nSubPointsPerChannel = 2;
            #endregion (3)

            #region (4) How many consecutive points get skipped for the new sampling points?

            // The stepsize is the fractional distance between kept samples. 1000 / 250 gives 4.0,
            // and in the forced case 10 / 2 gives 5.0.
            double index_stepsize =  (double)nOriPointsPerChannel/ nSubPointsPerChannel;
            if (index_stepsize == 0)
                throw PDebug.Ex(this, "Stepsize cannot be zero.");
            if(nSubPointsPerChannel == 0)
                throw PDebug.Ex(this, "No data in subsampled data block.");
            #endregion (4)

            #region (5) Declare an array containing the finely sampled data that has been LP aliasing filtered as above.
            // Columns are sized by NumChannels while the loop below runs to 64. The columns of
            // inactive channels stay at zero in the new matrix.
            double[,] filteredYValues = new double[nSubPointsPerChannel, rawData.BlockInfo.NumChannels];
            double[] filteredXValues = new double[nSubPointsPerChannel];
            #endregion (5)

            #region (6) Get the values of the subsampled YDat.
            bool[] activeChannels = rawData.BlockInfo.ActiveChannels_ref;
            for (int iChannel = 0; iChannel < nChannels; iChannel++)
            {
                if (!activeChannels[iChannel])
                    continue;
                else
                {
                    // Subsample by sampling every other point, every third point, etc, starting with the first point.
                    for (uint timeIndex = 0; timeIndex < nSubPointsPerChannel; timeIndex++)
                    {
                        // Floor of k * stepsize picks original indices 0, 4, 8 and so on up to 996
                        // for a stepsize of 4.0. A fractional stepsize such as 2.5 gives 0, 2, 5,
                        // 7 and so on.
                        int oriIndex = (int)System.Math.Floor(timeIndex * index_stepsize);
                        filteredYValues[timeIndex, iChannel]
                            = yValuesMatrix[oriIndex, iChannel];
                    }
                }
            }
            #endregion (6)

            #region (7) Get the values of the subsampled X_Values.
            for (uint timeIndex = 0; timeIndex < nSubPointsPerChannel; timeIndex++)
            {
                // The time axis uses the same indices, so each kept X value stays paired with its
                // Y samples.
                int oriIndex = (int)System.Math.Floor(timeIndex * index_stepsize);
                filteredXValues[timeIndex]
                    = rawData.XValues[oriIndex];
            }
            #endregion (7)

            #region (8) Update some of the properties of the block we were given for return to Mobius for
            //             subsequent storage in a binary file on disk.
            DataBlockInfo filteredBlockInfo = new DataBlockInfo(
                rawData.BlockInfo.BlockNumber, rawData.BlockInfo.TraceNumber, rawData.BlockInfo.LastTraceNumber,
                rawData.BlockInfo.StorageNamePrefix, rawData.BlockInfo.SessionStartTime,
                rawData.BlockInfo.BlockStartOffset, rawData.BlockInfo.TraceStartOffset,
                rawData.BlockInfo.IsLastBlockOfTrace, rawData.BlockInfo.IsFirstBlockOfTrace,
                rawData.BlockInfo.TypeOfBlock, rawData.BlockInfo.ActiveChannels_cpy,
                subFreq_Hz,
                rawData.BlockInfo.BlockDuration_ms, rawData.BlockInfo.TraceDuration_ms, rawData.BlockInfo.StimulationLoop, rawData.BlockInfo.StimulationStep, 
                rawData.BlockInfo.NumTraces, rawData.BlockInfo.NumBlocksPerTrace,
                rawData.BlockInfo.DurationTotalMilliseconds, rawData.BlockInfo.AmpType, rawData.BlockInfo.PreAmpGain, rawData.BlockInfo.ConversionFactor);
            #endregion (8)

            #region (9) Put it all together
            // Assigning through ref replaces the caller's filteredData. The block info is a copy
            // of the original with only the sampling rate changed to subFreq_Hz, and the durations
            // are carried over as they were.
            rawData = new TypeMed64Data(filteredXValues, filteredYValues, rawData.DaqVoltageRange_V, filteredBlockInfo);
            #endregion (9)
        }

        /// <summary>
        /// Follows the same decimation as FilterDataDownSampling but leaves out the 20-pole
        /// anti-alias low-pass, so the kept samples are the raw values at the picked indices.
        /// </summary>
        private void FilterDataDownSamplingNoLowPass(ref TypeMed64Data rawData, FilterRawDataSettings settingsSnapshot)
        {
            if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.DownSamplingNoLowPass)
                throw PDebug.Ex(this, "Wrong filter type");

            if (rawData == null) return;

            // 'oriFreq_Hz' is the sampling frequency of the given original data in 'rawData', and 'subFreq_Hz' will be 
            // the sampling frequency of the subsampled data that we will obtain after the subsampling filter is applied.
            double oriFreq_Hz = rawData.BlockInfo.SamplingFreq_Hz;
            double subFreq_Hz = settingsSnapshot.FilterParam;
            if (subFreq_Hz > oriFreq_Hz)
                throw PDebug.Ex(this, "subsampling freq > original freq");

            if (subFreq_Hz == 0 || oriFreq_Hz == 0)
                throw PDebug.Ex(this, "Neither the original nor the subsampling freqs can be zero.");

            #region (2) Make sure we get a non_zero 'rawData.DataMatrix' with non_zero dimension
            // YValues contains Ypoints organized by time sample point and channel number.
            // Get the number of points that our 'YValues' array can maximally hold:
            double[,] yValuesMatrix = rawData.DataMatrix;
            if (yValuesMatrix == null) return;
            int nOriPointsPerChannel = yValuesMatrix.GetLength(0);
            if (nOriPointsPerChannel == 0)
                throw PDebug.Ex(this, "No data in data block.");
            #endregion (2)

            #region (3) Calculate the total number of sampling points in our subsampled data.

            // Here we calculate the ratio of the original and subsampling frequencies:  Frequency_oriFreq_Hz/Frequency_subFreq_Hz.  
            // Then we multiply this ratio by the total points of the original data array to get the number of 
            // subsampled data points that we'll create with the filter.
            int nSubPointsPerChannel = (int)System.Math.Floor(subFreq_Hz / oriFreq_Hz * nOriPointsPerChannel);
            // As in the filtered path, a result of 0 points is forced to 2. For example, 100
            // samples at a ratio of 0.005 give 0.5, which floors to 0.
            if (nSubPointsPerChannel == 0) nSubPointsPerChannel = 2;
            #endregion (3)

            #region (4) How many consecutive points get skipped for the new sampling points?

            double index_stepsize = (double)nOriPointsPerChannel / nSubPointsPerChannel;
            if (index_stepsize == 0)
                throw PDebug.Ex(this, "Stepsize cannot be zero.");
            if (nSubPointsPerChannel == 0)
                throw PDebug.Ex(this, "No data in subsampled data block.");
            #endregion (4)

            #region (5) Declare an array for the subsampled data.
            double[,] filteredYValues = new double[nSubPointsPerChannel, rawData.BlockInfo.NumChannels];
            double[] filteredXValues = new double[nSubPointsPerChannel];
            #endregion (5)

            #region (6) Get the values of the subsampled YDat.
            bool[] activeChannels = rawData.BlockInfo.ActiveChannels_ref;
            for (int iChannel = 0; iChannel < nChannels; iChannel++)
            {
                if (!activeChannels[iChannel])
                    continue;
                else
                {
                    // Subsample by sampling every other point, every third point, etc, starting with the first point.
                    for (uint timeIndex = 0; timeIndex < nSubPointsPerChannel; timeIndex++)
                    {
                        int oriIndex = (int)System.Math.Floor(timeIndex * index_stepsize);
                        filteredYValues[timeIndex, iChannel]
                            = yValuesMatrix[oriIndex, iChannel];
                    }
                }
            }
            #endregion (6)

            #region (7) Get the values of the subsampled X_Values.
            for (uint timeIndex = 0; timeIndex < nSubPointsPerChannel; timeIndex++)
            {
                int oriIndex = (int)System.Math.Floor(timeIndex * index_stepsize);
                filteredXValues[timeIndex]
                    = rawData.XValues[oriIndex];
            }
            #endregion (7)

            #region (8) Update some of the properties of the block we were given for return to Mobius for
            //             subsequent storage in a binary file on disk.
            DataBlockInfo filteredBlockInfo = new DataBlockInfo(
                rawData.BlockInfo.BlockNumber, rawData.BlockInfo.TraceNumber, rawData.BlockInfo.LastTraceNumber,
                rawData.BlockInfo.StorageNamePrefix, rawData.BlockInfo.SessionStartTime,
                rawData.BlockInfo.BlockStartOffset, rawData.BlockInfo.TraceStartOffset,
                rawData.BlockInfo.IsLastBlockOfTrace, rawData.BlockInfo.IsFirstBlockOfTrace,
                rawData.BlockInfo.TypeOfBlock, rawData.BlockInfo.ActiveChannels_cpy,
                subFreq_Hz,
                rawData.BlockInfo.BlockDuration_ms, rawData.BlockInfo.TraceDuration_ms, rawData.BlockInfo.StimulationLoop, rawData.BlockInfo.StimulationStep,
                rawData.BlockInfo.NumTraces, rawData.BlockInfo.NumBlocksPerTrace,
                rawData.BlockInfo.DurationTotalMilliseconds, rawData.BlockInfo.AmpType, rawData.BlockInfo.PreAmpGain, rawData.BlockInfo.ConversionFactor);
            #endregion (8)

            #region (9) Put it all together
            rawData = new TypeMed64Data(filteredXValues, filteredYValues, rawData.DaqVoltageRange_V, filteredBlockInfo);
            #endregion (9)
        }

        /// <summary>
        /// Moving-average smoothing with the same odd window and running sum as
        /// FilterOneChannelMean. It outputs the mean itself instead of subtracting it from x.
        /// </summary>
        private void FilterOneChannelSmoothing(double[] x, ref double[] xFiltered, 
            double samplingFreq_Hz, FilterRawDataSettings settingsSnapshot)
        {
            double windowMs = settingsSnapshot.FilterParam;
            double nPointsPerMs = samplingFreq_Hz / 1000.0;
            int windowPoints = (int)(windowMs * nPointsPerMs) / 2 * 2 + 1; // odd: the running sum below spans i - half .. i + half
            int halfWindowPoints = windowPoints / 2;
            int nPoints = x.Length;
            if (nPoints < windowPoints)
            {
                x.CopyTo(xFiltered, 0);
                return;
            }

            double sumVal = 0.0;
            // With a window of 1 point, half is 0 and each output equals its input, so the signal
            // passes through unchanged.
            int i;
            for (i = 0; i < windowPoints; i++)
                sumVal += x[i];
            double oldVal = sumVal / windowPoints;
            
            // The first half + 1 samples all take the first window's mean, so the start of the
            // block comes out flat.
            for (i = 0; i <= halfWindowPoints && i < nPoints; i++)
                xFiltered[i] = oldVal;

            for (i = halfWindowPoints + 1; i < nPoints - halfWindowPoints; i++)
            {
                sumVal = sumVal - x[i - halfWindowPoints - 1];
                sumVal = sumVal + x[i + halfWindowPoints];
                xFiltered[i] = (sumVal / windowPoints);
            }

            oldVal = sumVal / windowPoints;
            // The last half samples repeat the final window's mean, so the end of the block is
            // flat as well.
            for (i = nPoints - halfWindowPoints; i < nPoints; i++)
                xFiltered[i] = oldVal;
        }

        #endregion

        #region Preferences
        /// <summary>
        /// The whole settings object is read under ssLock, so a packet arriving during the load
        /// clones either the old settings or the new ones, never a mix.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }

        /// <summary>
        /// Saving holds the same lock, so it cannot interleave with a concurrent read from XML.
        /// </summary>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }
        #endregion Preferences

    }
}
