/*
 * Filters each block of 64-channel recording data with one method chosen in the settings, then
 * passes the block on. ReceiveDataPacket copies the settings under ssLock, clones the incoming
 * TypeMed64Data and sends the clone to the FilterData method picked by FilterType. All filters
 * except down-sampling overwrite the active channels' columns of the clone's DataMatrix in place.
 * Down-sampling builds a new block and returns it through the ref parameter. The result goes out
 * through FirePacketReady, and ReadSettingsFromXml and SaveSettingsToStream hold the same lock, so
 * the settings cannot change while the snapshot is being cloned.
 */
using System;
using System.Xml;

using NationalInstruments.UI;
using NationalInstruments.Analysis.Dsp.Filters;


using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// non GUI part of the LowPassFilter
	/// </summary>
    public class FilterRawDataNode : BaseConsumerNode
	{
		//internal stuff
		private const int nChannels = 64;	//number of rows of the data matrix
		/// <summary>
		/// Shared state: every access in this class holds ssLock, and filtering only ever reads a
		/// clone of it.
		/// </summary>
		public FilterRawDataSettings settings = new FilterRawDataSettings();
		public Object ssLock = new Object();

        public FilterRawDataNode(Node node, Protocol protocol) : base(node, protocol)
        {
        }

        /// <summary>
        /// Receives the next raw data packet from the traffic control
        /// slot.
        /// </summary>
        /// <param name="dpea">Dsp data object.</param>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
			// Only TypeMed64Data blocks can be filtered; any other packet type raises an exception
			// before anything is sent on.
			if (!(dpea.Data is TypeMed64Data))
				throw PDebug.Ex(this, "Data type mismatch");
			FilterRawDataSettings settingsSnapshot;
			lock (ssLock) {
				// Cloning under the lock gives the whole block one fixed set of settings, even if
				// new XML settings are read while it is being filtered.
				settingsSnapshot = (FilterRawDataSettings)settings.Clone();
			}

			TypeMed64Data rawDataOld = (TypeMed64Data)dpea.Data;
			// All filtering works on this clone, and rawDataNew, possibly replaced by
			// down-sampling, is what gets sent on.
			TypeMed64Data rawDataNew = (TypeMed64Data)rawDataOld.Clone();

			//make filtering depending on the filter type
			//some have access to the original data, others not
			switch (settingsSnapshot.FilterType) {
				// With None the unchanged clone is still passed on.
				case FilterRawDataSettings.FilterTypeEnum.None: //no filtering
					break;
				case FilterRawDataSettings.FilterTypeEnum.Mean:
					FilterDataMean(ref rawDataNew, settingsSnapshot);
					break;
				case FilterRawDataSettings.FilterTypeEnum.BesselLowPass2:
					FilterDataBesselLowPass(ref rawDataNew, settingsSnapshot, 2);
					break;
				case FilterRawDataSettings.FilterTypeEnum.BesselLowPass9:
					FilterDataBesselLowPass(ref rawDataNew, settingsSnapshot, 9);
					break;
				case FilterRawDataSettings.FilterTypeEnum.BesselHighPass2:
					FilterDataBesselHighPass(ref rawDataNew, settingsSnapshot, 2);
					break;
				case FilterRawDataSettings.FilterTypeEnum.BesselHighPass9:
					FilterDataBesselHighPass(ref rawDataNew, settingsSnapshot, 9);
					break;
				case FilterRawDataSettings.FilterTypeEnum.Smoothing:
					FilterDataSmoothing(ref rawDataNew, settingsSnapshot);
					break;
				case FilterRawDataSettings.FilterTypeEnum.DownSampling:
					FilterDataDownSampling(ref rawDataNew, settingsSnapshot);
					break;
				default:
					// Reached for an enum value without a case, so a new filter type needs its own
					// case here.
					throw PDebug.Ex(this, "Invalid filter type: " + (int)settingsSnapshot.FilterType);
			}
			// After DownSampling, rawDataNew refers to a new object rather than the clone; this is
			// why the filter methods take it by ref.
			DataPacketEventArgs dpeaOut = new DataPacketEventArgs(rawDataNew);
			FirePacketReady(dpeaOut);
		}

		/// <summary>
		/// filters a data block by subtracting the average value before
		/// and after each point
		/// </summary>
		/// <param name="rawData"></param>
		/// <param name="settingsSnapshot"></param>
		private void FilterDataMean(ref TypeMed64Data rawData, FilterRawDataSettings settingsSnapshot)
		{
			// Each FilterData method checks that it was chosen for the filter type in the
			// snapshot.
			if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.Mean)
				throw PDebug.Ex(this, "Wrong filter type");
			if (rawData == null)
				return;
			// DataMatrix is indexed [sample row, channel column] and is changed in place.
			double[,] dataMatrix = rawData.DataMatrix;
			int numRows = dataMatrix.GetLength(0);
			double[] channelBefore = new double[numRows];
			double[] channelAfter = new double[numRows];
			// Indexed 0..63 by channel; inactive channels keep their unfiltered values in the
			// output.
			bool[] activeChannels = rawData.BlockInfo.ActiveChannels_ref;	//channels measured
			for (int channelIndex = 0; channelIndex < nChannels; channelIndex++) {
				if (activeChannels[channelIndex]) {	//only measured channels
					for (uint rowIndex = 0; rowIndex < numRows; rowIndex++)
						channelBefore[rowIndex] = dataMatrix[rowIndex, channelIndex];	//one channel
					// channelAfter is reused for every channel, so each result is copied back into
					// its column before the next channel is filtered.
					FilterOneChannelMean(channelBefore, ref channelAfter, rawData.BlockInfo.SamplingFreq_Hz, settingsSnapshot);
					for (uint rowIndex = 0; rowIndex < numRows; rowIndex++)
                        dataMatrix[rowIndex, channelIndex] = channelAfter[rowIndex];	//store into data matrix
				};
			}
		}

		/// <summary>
		/// Subtracts from each sample the mean of a window of 2*filterParamPts+1 samples centred on
		/// it, with FilterParam giving the half-width in ms. Example: 10000 Hz and 0.5 ms give 10
		/// samples per ms, filterParamPts 5 and window p = 11.
		/// </summary>
		private void FilterOneChannelMean(double[] x, ref double[] xFiltered, double samplingFreq_Hz, FilterRawDataSettings settingsSnapshot)
		{
			double filterParamMs = settingsSnapshot.FilterParam;	//parameter for mean filter
			double samplesPerMs = samplingFreq_Hz / 1000;	//number of points in a millisecond
			// Truncated to whole samples, so a half-width under one sample period gives 0 points,
			// a one-sample window and an output of all zeros.
			int filterParamPts = (int)(filterParamMs * samplesPerMs);	//parameter for filter [points]
			int n = x.Length;					//number of points
			int p = 2*filterParamPts+1;	//range: filterParam pts before+ actual pt + filterParam pts after
			// If the block is too short for one full window, the channel is passed through
			// unchanged.
			if (p > n) {	//wothless filter, or not enough points to calculate the mean
				x.CopyTo(xFiltered, 0);
				return;
			}
			double sum = 0;
			for (int k = 0; k < p; k++)
				sum += x[k];
			double vl = sum/p;	//first filtered value: average over p points
			// Samples 0..filterParamPts have no full window centred on them, so they all use the
			// first window's mean; with p = 11 that is samples 0..5 with the mean of x[0..10].
			for (int k = 0; k <= filterParamPts && k < n; k++)
				xFiltered[k] = x[k] - vl;
			//for all these values, add the next and substract the first
			for (int k = filterParamPts+1; k < n - filterParamPts; k++) {
				// Running sum: dropping the oldest sample and adding the newest moves the window
				// one step at constant cost; at k = 6 the window becomes x[1..11].
				sum -= x[k - filterParamPts -1];
				sum += x[k+filterParamPts];
				xFiltered[k] = x[k] - (sum/p);
			}
			// The last window ends at x[n-1]; the final filterParamPts samples have no full
			// window, so they reuse its mean.
			vl = sum/p;	//last average value obtained in the loop
			for (int k = n - filterParamPts; k < n; k++) {
				xFiltered[k] = x[k] - vl;
			}
			return;
		}

		/// <summary>
		/// Filters rawData by a Highpass Bessel filter on each channel
		/// </summary>
		/// <param name="rawData"></param>
		/// <param name="settingsSnapshot"></param>
		/// <param name="poles"></param>
		private void FilterDataBesselHighPass(ref TypeMed64Data rawData, FilterRawDataSettings settingsSnapshot, int poles)
		{
			// The pole count comes from the switch in ReceiveDataPacket (2 or 9); zero or negative
			// counts are rejected.
			if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.BesselHighPass2 &&
				settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.BesselHighPass9)
				throw PDebug.Ex(this, "Wrong filter type");
			if (rawData == null)
				return;
			if (poles <=0)
				throw PDebug.Ex(this, "Low pass filter: Illegal number of poles.");
			// For the high pass, FilterParam is the cutoff in Hz.
			double cutoffFreq_Hz = settingsSnapshot.FilterParam;

			double[,] dataMatrix = rawData.DataMatrix;		//without copy!
			int numRows = dataMatrix.GetLength(0);
			double[] channelBefore = new double[numRows];	//dummies to be filtered
			double[] channelAfter = new double[numRows];
			bool[] activeChannels = rawData.BlockInfo.ActiveChannels_ref;	//channels measured

			// A cutoff at or above half the sampling rate is lowered to 1 Hz below it; at 10000 Hz
			// a requested 6000 Hz becomes 4999 Hz.
			if (cutoffFreq_Hz >= 0.5 * rawData.BlockInfo.SamplingFreq_Hz) {
                cutoffFreq_Hz = 0.5 * rawData.BlockInfo.SamplingFreq_Hz-1;	//max filter cutoff
			}
			// One filter, built from this block's sampling rate, is reset before each active
			// channel of the block.
			BesselHighpassFilter filter = new BesselHighpassFilter(poles,
				rawData.BlockInfo.SamplingFreq_Hz, cutoffFreq_Hz);
			//filter all channels
			for (int channelIndex = 0; channelIndex < nChannels; channelIndex++) {
				if (activeChannels[channelIndex]) {	//only measured channels
					for (uint rowIndex = 0; rowIndex < numRows; rowIndex++)
						channelBefore[rowIndex] = dataMatrix[rowIndex, channelIndex];	//one channel
					// The array returned by FilterData replaces channelAfter and is copied back
					// into this channel's column.
					filter.Reset();
					channelAfter = filter.FilterData(channelBefore);
					for (uint rowIndex = 0; rowIndex < numRows; rowIndex++)
						dataMatrix[rowIndex, channelIndex] = channelAfter[rowIndex];	//store into data matrix
				}
			}
		}

		/// <summary>
		/// Filters rawData by a lowpass Bessel filter of 2 or 9 poles
		/// </summary>
		/// <param name="rawData"></param>
		/// <param name="settingsSnapshot"></param>
		/// <param name="poles">number of poles</param>
		private void FilterDataBesselLowPass(ref TypeMed64Data rawData, FilterRawDataSettings settingsSnapshot, int poles)
		{
			if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.BesselLowPass2 &&
				settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.BesselLowPass9)
				throw PDebug.Ex(this, "Wrong filter type");
			if (rawData == null)
				return;
			if (poles <=0)
				throw PDebug.Ex(this, "Low pass filter: Illegal number of poles.");
			// FilterParam is the cutoff in Hz; the work is done in BesselLowPass, which
			// down-sampling also calls.
			double cutoffFreq_Hz = settingsSnapshot.FilterParam;
			BesselLowPass(rawData, cutoffFreq_Hz, poles);
		}

		/// <summary>
		/// Low-passes every active channel of rawData in place. It checks no settings, so callers
		/// validate first, and it applies the same cutoff clamp as the high pass: at most 1 Hz
		/// under half the sampling rate.
		/// </summary>
		private void BesselLowPass(TypeMed64Data rawData, double cutoffFreq_Hz, int poles)
		{
			double[,] dataMatrix = rawData.DataMatrix;		//without copy!
			int numRows = dataMatrix.GetLength(0);
			double[] channelBefore = new double[numRows];	//dummies to be filtered
			double[] channelAfter = new double[numRows];
			bool[] activeChannels = rawData.BlockInfo.ActiveChannels_ref;	//channels measured

			if (cutoffFreq_Hz >= 0.5 * rawData.BlockInfo.SamplingFreq_Hz) {
				cutoffFreq_Hz = 0.5 * rawData.BlockInfo.SamplingFreq_Hz-1;	//max filter cutoff
			}
			BesselLowpassFilter filter = new BesselLowpassFilter(poles,
				rawData.BlockInfo.SamplingFreq_Hz, cutoffFreq_Hz);
			//filter all channels
			for (int channelIndex = 0; channelIndex < nChannels; channelIndex++) {
				if (activeChannels[channelIndex]) {	//only measured channels
					for (uint rowIndex = 0; rowIndex < numRows; rowIndex++)
						channelBefore[rowIndex] = dataMatrix[rowIndex, channelIndex];	//one channel
					filter.Reset();
					channelAfter = filter.FilterData(channelBefore);
					for (uint rowIndex = 0; rowIndex < numRows; rowIndex++)
						dataMatrix[rowIndex, channelIndex] = channelAfter[rowIndex];	//store into data matrix
				}
			}
		}

		/// <summary>
		/// Filters rawData by a linear filter: replaces every point by the average signal
		/// filter period: given
		/// </summary>
		/// <param name="rawData"></param>
		/// <param name="settingsSnapshot"></param>
		private void FilterDataSmoothing(ref TypeMed64Data rawData, FilterRawDataSettings settingsSnapshot)
		{
			if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.Smoothing)
				throw PDebug.Ex(this, "Wrong filter type");
			if (rawData == null)
				return;
			double[,] dataMatrix = rawData.DataMatrix;
			int numRows = dataMatrix.GetLength(0);
			double[] channelBefore = new double[numRows];
			double[] channelAfter = new double[numRows];
			bool[] activeChannels = rawData.BlockInfo.ActiveChannels_ref;	//channels measured
			for (int channelIndex = 0; channelIndex < nChannels; channelIndex++) {
				if (activeChannels[channelIndex]) {	//only measured channels
					for (uint rowIndex = 0; rowIndex < numRows; rowIndex++)
						channelBefore[rowIndex] = dataMatrix[rowIndex, channelIndex];	//one channel
					// FilterParam is the window half-width in ms and is converted to samples with
					// each block's own sampling rate.
					FilterOneChannelSmoothing(channelBefore, ref channelAfter, rawData.BlockInfo.SamplingFreq_Hz, settingsSnapshot);
					for (uint rowIndex = 0; rowIndex < numRows; rowIndex++)
						dataMatrix[rowIndex, channelIndex] = channelAfter[rowIndex];	//store into data matrix
				};
			}
		}

		/// <summary>
		/// Subsamples the given data. First applies a lowpass filter with
		/// the half of the subsampling frequency
		/// </summary>
		/// <param name="rawData"></param>
		/// <param name="settingsSnapshot"></param>
		private void FilterDataDownSampling(ref TypeMed64Data rawData, FilterRawDataSettings settingsSnapshot)
		{
			if (settingsSnapshot.FilterType != FilterRawDataSettings.FilterTypeEnum.DownSampling)
				throw PDebug.Ex(this, "Wrong filter type");
			if (rawData == null)
				return;
			double originalSamplingFreq_Hz = rawData.BlockInfo.SamplingFreq_Hz;
			double subSamplingFreq_Hz = settingsSnapshot.FilterParam;
			// FilterParam is the target sampling rate in Hz and must not exceed the block's rate.
			if (subSamplingFreq_Hz > originalSamplingFreq_Hz)
				throw PDebug.Ex(this, "subsampling freq > original freq");
			// Zero rates are rejected before the anti-alias low pass below. That low pass cuts at
			// half the target rate with 20 poles, so content above the new Nyquist limit is
			// removed before samples are dropped.
			if (subSamplingFreq_Hz == 0 || originalSamplingFreq_Hz == 0)
				throw PDebug.Ex(this, "Neither the original nor the subsampling freqs can be zero.");

			//Low pass filter must be applied first
			BesselLowPass(rawData, 0.5 * subSamplingFreq_Hz, 20);
			//Filter with a frequency <= 0.5* subsampling frequency

			//Start downsampling
			double[,] oldData = rawData.DataMatrix;	//old data
			if (oldData == null)
				return;
			// Example: 1000 rows at 10000 Hz down to 2500 Hz give countNew = floor(0.25 * 1000) =
			// 250 and step = floor(1000 / 250) = 4, so rows 0, 4, ..., 996 are kept.
			int countOld = oldData.GetLength(0);
			if (countOld == 0)
				throw PDebug.Ex(this, "No data in data block.");
			//# of data needed
			int countNew = (int)System.Math.Floor(subSamplingFreq_Hz/originalSamplingFreq_Hz*((double)countOld));
			// A target rate that yields less than one sample is raised to two samples; 100 rows at
			// 10000 Hz down to 5 Hz give 0, so with step 50 rows 0 and 50 are kept.
			if (countNew == 0)	//smpling freq too low
                countNew = 2;

			//elemenents to skip when storing
			int step = (int)System.Math.Floor((double)countOld / (double)countNew);
			if (step == 0)
                throw PDebug.Ex(this, "Stepsize cannot be zero.");
			if (countNew == 0)
               throw PDebug.Ex(this, "No data in subsampled data block.");

			//make downsampling
			double[,] newData = new double[countNew, rawData.BlockInfo.NumChannels];
			double[] newXValues = new double[countNew];
			bool[] activeChannels = rawData.BlockInfo.ActiveChannels_ref;	//channels measured
			// Only active channels are copied; the other columns of newData stay 0.
			for (int channelIndex = 0; channelIndex < nChannels; channelIndex++) {
				if (activeChannels[channelIndex]) {
					for (uint rowIndex = 0; rowIndex < countNew; rowIndex++) {
						newData[rowIndex, channelIndex] = oldData[rowIndex*step, channelIndex];
					}
				}
			}
			//make the same for XValues
			for (uint rowIndex = 0; rowIndex < countNew; rowIndex++) {
				// X values are picked with the same step, so time stays aligned with the kept
				// samples.
				newXValues[rowIndex] = rawData.XValues[rowIndex*step];
			}
			//settings for the new DataBlockInfo
			DataBlockInfo BlkInfo = rawData.BlockInfo;
			// Every block property is carried over except the sampling rate, which becomes the
			// rate of the kept rows (original rate / step) so that later stages see the new rate.
			DataBlockInfo newBlkInfo = new DataBlockInfo(
				BlkInfo.BlockNumber,
				BlkInfo.TraceNumber,
				BlkInfo.StorageNamePrefix,
				BlkInfo.SessionStartTime,
				BlkInfo.BlockStartOffset,
				BlkInfo.TraceStartOffset,
				BlkInfo.IsLastBlockOfTrace,
				BlkInfo.IsFirstBlockOfTrace,
				BlkInfo.TypeOfBlock,
				BlkInfo.ActiveChannels_cpy,
				originalSamplingFreq_Hz / step,
				BlkInfo.BlockDuration_ms,
				BlkInfo.TraceDuration_ms,
				BlkInfo.StimulationLoop,
				BlkInfo.StimulationStep
				);
			//complete rawData with the subsampled data and subsampled freq
			rawData = new TypeMed64Data(newXValues, newData, rawData.DaqVoltageRange_V, newBlkInfo);
		}
		/// <summary>
		/// Moving-average smoothing with the same window and edge handling as FilterOneChannelMean,
		/// but each sample is replaced by the window mean instead of having it subtracted; with
		/// filterParamPts 0 the channel comes out unchanged.
		/// </summary>
		private void FilterOneChannelSmoothing(double[] x, ref double[] xFiltered, double samplingFreq_Hz, FilterRawDataSettings settingsSnapshot)
		{
			double filterParamMs = settingsSnapshot.FilterParam;	//parameter for mean filter
			double samplesPerMs = samplingFreq_Hz / 1000;	//number of points in a millisecond
			int filterParamPts = (int)(filterParamMs * samplesPerMs);	//parameter for filter [points]
			int n = x.Length;					//number of points
			int p = 2*filterParamPts+1;	//range: filterParam pts before+ actual pt + filterParam pts after
			if (p > n) {	//wothless filter, or not enough points to calculate the mean
				x.CopyTo(xFiltered, 0);
				return;
			}
			double sum = 0;
			for (int k = 0; k < p; k++)
				sum += x[k];
			double vl = sum/p;	//first filtered value: average over p points
			for (int k = 0; k <= filterParamPts && k < n; k++)
				xFiltered[k] = vl;
			//for all these values, add the next and substract the first
			for (int k = filterParamPts+1; k < n - filterParamPts; k++) {
				sum -= x[k - filterParamPts -1];
				sum += x[k+filterParamPts];
				xFiltered[k] = sum/p;
			}
			vl = sum/p;	//last average value obtained in the loop
			for (int k = n - filterParamPts; k < n; k++) {
				xFiltered[k] = vl;
			}
			return;
		}

		/// <summary>
		/// Holds ssLock so that ReceiveDataPacket cannot clone the settings while they are being
		/// read in.
		/// </summary>
		public override void ReadSettingsFromXml(XmlTextReader tr)
		{
			lock (ssLock) {
				settings.ReadFromXml(tr);
			}
		}

		public override void SaveSettingsToStream(System.IO.StreamWriter sw)
		{
			lock (ssLock) {
				settings.SaveToStream(sw);
			}
		}

    }
}
