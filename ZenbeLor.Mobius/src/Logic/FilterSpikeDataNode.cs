/*
 * Filters spike packets with an IIR Bessel filter and forwards them. ReceiveDataPacket clones the
 * settings under ssLock and copies the incoming TypeSpikeData. It then applies a 2- or 9-pole
 * low-pass or high-pass filter chosen by the filter type, or no filter for None, and sends the
 * copy on with FirePacketReady. The filter methods run every spike of each active channel through
 * one filter object and replace the spike's trace values. Loading and saving settings hold the
 * same lock as the snapshot.
 */
using System.IO;
using System.Xml;
using System.Collections.Generic;

using ZenbeLor.Tools.Diagnostics;

using ZenbeLor.Mobius.Common;
using ZenbeLor.Mobius.Drawing;

using NationalInstruments.Analysis.Dsp;
using NationalInstruments.Analysis.Dsp.Filters;


//*******************************************************
//*******************************************************

namespace ZenbeLor.Mobius.Logic
{
  public class FilterSpikeDataNode : BaseConsumerNode
  {
    /// <summary>
    /// The filter loops index channels 0 to 63, so the active-channel array must cover at least
    /// this many.
    /// </summary>
    private const int nChannels = 64;

    // Settings lock
    public object ssLock = new object();

    //Settings
    public FilterSpikeDataSettings settings = new FilterSpikeDataSettings();


    //***************************************** 
    public FilterSpikeDataNode(Node node, Protocol protocol) : base(node, protocol) { }


    //********************
    public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
    {
      // The type check runs before the settings snapshot, so a wrong payload throws without
      // touching the node's state.
      if (!(dpea.Data is TypeSpikeData))
        throw PDebug.Ex(this, "Data type mismatch");

      //Copy settings
      FilterSpikeDataSettings settingsSnapshot;
      lock (ssLock)
      {
        // Cloning under the lock lets filtering run without holding it, and a settings change made
        // during filtering applies from the next packet.
        settingsSnapshot = (FilterSpikeDataSettings)settings.Clone();
      } //unlock

      // Copy raw data and create an empty Filtered Data Dictionary
      TypeSpikeData filteredData = new TypeSpikeData((TypeSpikeData)dpea.Data);

      // Filter data
      if (settingsSnapshot.FilterType == FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass2)
      {
        //// Filter Data
        FilterDataBesselLowPass(ref filteredData, settingsSnapshot, 2);
      }
      else if (settingsSnapshot.FilterType == FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass9)
      {
        //// Filter Data
        FilterDataBesselLowPass(ref filteredData, settingsSnapshot, 9);
      }
      else if (settingsSnapshot.FilterType == FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass2)
      {
        //// Filter Data
        FilterDataBesselHighPass(ref filteredData, settingsSnapshot, 2);
      }
      else if (settingsSnapshot.FilterType == FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass9)
      {
        //// Filter Data
        FilterDataBesselHighPass(ref filteredData, settingsSnapshot, 9);
      }
      else if (settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.None)
      {
        // Reached by any type other than None and the four Bessel types, including the smoothing
        // types.
        throw PDebug.Ex(this, "Invalid filter type: " + (int)settingsSnapshot.FilterType);
      }
      //otherwise do nothing

      // Create new DataPacket
      DataPacketEventArgs dpeaFilteredData = new DataPacketEventArgs(filteredData);

      // With None, the copy is forwarded as it is.
      FirePacketReady(dpeaFilteredData);
    }


    //******************
    private void FilterDataMean(ref TypeSpikeData rawData, FilterSpikeDataSettings settingsSnapshot)
    {
      return;
    }

    //*******************
    private void FilterOneChannelMean(double[] x, ref double[] xFiltered, double samplingFreq_Hz, FilterSpikeDataSettings settingsSnapshot)
    {
      return;
    }

    //*******************
    private void FilterDataBesselHighPass(ref TypeSpikeData spikeData, FilterSpikeDataSettings settingsSnapshot, int poles)
    {
      // The type check comes before the null check, so a mismatched type throws even when there is
      // no data.
      if (settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass2 && settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass9)
        throw PDebug.Ex(this, "Wrong filter type");

      //exit if no data or no changes
      if (spikeData == null)
        return;

      // Zero or negative pole counts throw, and the callers here pass only 2 or 9.
      if (poles <= 0)
        throw PDebug.Ex(this, "Filter: Illegal number of poles.");

      double freq = settingsSnapshot.FilterParam;
      bool[] activeChannels = spikeData.BlockInfo.ActiveChannels_ref;

      // Keeps the cutoff below half the sampling rate: at 30000 Hz, a 16000 Hz setting becomes
      // 14999 Hz.
      if (freq >= 0.5 * spikeData.BlockInfo.SamplingFreq_Hz)
        freq = 0.5 * spikeData.BlockInfo.SamplingFreq_Hz - 1.0;

      // IIR Bessel Highpass Filter
      NationalInstruments.Analysis.Dsp.Filters.BesselHighpassFilter highpass = new BesselHighpassFilter(poles, spikeData.BlockInfo.SamplingFreq_Hz, freq);

      // Filter Spikes
      double[] yRawArray;
      double[] yFilteredArray;
      // Steps through all 64 channel indexes, skipping those flagged inactive and leaving their
      // spikes unfiltered.
      for (int activeChannel = 0; activeChannel < nChannels; activeChannel++)
      {
        if (!activeChannels[activeChannel])
          continue;

        foreach (Spike spike in spikeData.SpikesInAllChannels[activeChannel])
        {
          yRawArray = spike.Trace.YValues;
          // Resetting before each spike means every trace is filtered from a fresh state,
          // independent of the spike filtered before it.
          highpass.Reset();
          yFilteredArray = highpass.FilterData(yRawArray);
          spike.Trace.YValues = yFilteredArray;
        }
      }
    }

    //*******************
    private void FilterDataBesselLowPass(ref TypeSpikeData spikeData, FilterSpikeDataSettings settingsSnapshot, int poles)
    {
      // Follows the high-pass path but with a low-pass filter, and a wrong type throws before
      // anything else runs.
      if (settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass2 && settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass9)
        throw PDebug.Ex(this, "Wrong filter type");

      //exit if no data or no changes
      if (spikeData == null)
        return;

      if (poles <= 0)
        throw PDebug.Ex(this, "Filter: Illegal number of poles.");

      double freq;  //Cutoff frequency (Hz)
      // The snapshot is already a private copy, and the value read here is FilterParam, the cutoff
      // in hertz.
      lock (ssLock)
        freq = settingsSnapshot.FilterParam;

      bool[] activeChannels = spikeData.BlockInfo.ActiveChannels_ref;

      // Example: with 10000 Hz sampling, a 5000 Hz setting gives 4999 Hz.
      if (freq >= 0.5 * spikeData.BlockInfo.SamplingFreq_Hz)
        freq = 0.5 * spikeData.BlockInfo.SamplingFreq_Hz - 1.0;

      // IIR Bessel Lowpass Filter
      NationalInstruments.Analysis.Dsp.Filters.BesselLowpassFilter lowpass = new BesselLowpassFilter(poles, spikeData.BlockInfo.SamplingFreq_Hz, freq);

      // Filter Spikes
      double[] yRawArray;
      double[] yFilteredArray;
      for (int activeChannel = 0; activeChannel < nChannels; activeChannel++)
      {
        if (!activeChannels[activeChannel])
          continue;

        foreach (Spike spike in spikeData.SpikesInAllChannels[activeChannel])
        {
          yRawArray = spike.Trace.YValues;
          // Uses the same per-spike reset as the high-pass path.
          lowpass.Reset();
          yFilteredArray = lowpass.FilterData(yRawArray);
          spike.Trace.YValues = yFilteredArray;
        }
      }
    }

    //**********************
    private void FilterDataSmoothing(ref TypeSpikeData rawData, FilterSpikeDataSettings settingsSnapshot)
    {
      return;
    }

    //**********************
    private void FilterDataDownSampling(ref TypeSpikeData rawData, FilterSpikeDataSettings settingsSnapshot)
    {
      return;
    }

    //****************************
    private void FilterOneChannelSmoothing(double[] x, ref double[] xFiltered, double samplingFreq_Hz, FilterSpikeDataSettings settingsSnapshot)
    {
      return;
    }

    //****************
    public override void ReadSettingsFromXml(XmlTextReader tr)
    {
      // Shares ssLock with the snapshot in ReceiveDataPacket, so a packet never clones a
      // half-loaded settings object.
      lock (ssLock)
      {
        settings.ReadFromXml(tr);
      } //unlock      
    }//end ReadSettingsFromXml


    //********************
    public override void SaveSettingsToStream(StreamWriter sw)
    {
      // Holding the lock keeps a concurrent load from changing values while they are written.
      lock (ssLock)
      {
        settings.SaveToStream(sw);
      } //unlock      
    }// end SaveSettingsToStream


  } // end class
} // end namespace
