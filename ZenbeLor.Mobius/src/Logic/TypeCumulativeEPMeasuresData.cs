/*
 * Holds a copy of a set of cumulative measures taken at one point in time, plus an optional
 * time-shifted set. It writes them either as a fixed-width text report or as a comma-separated
 * file. The constructor clones the measure sets, phase markers and channel mask, but keeps the
 * settings snapshot and paradigm list by reference. Both writers share one layout: for each
 * flagged stimulation paradigm and each measure, a header row of active channels comes first. One
 * row per point follows, holding a step label, an optional phase name, a timestamp and one value
 * per active channel. The shifted set follows the primary one only when the snapshot's shift is
 * nonzero.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace ZenbeLor.Mobius.Logic
{
  //*********************
  public class TypeCumulativeEPMeasuresData : ITypeSaveAsciiData, ITypeCumulativeMeasures
  {
    /// <summary>
    /// Fixed size of the per-channel name table built by MeasureNames, independent of the channel
    /// count reported by the measure data.
    /// </summary>
    private const int nChannels = 64;
    /// <summary>
    /// Written as the second field of the first line of every file produced by the primary pass of
    /// SaveToFile.
    /// </summary>
    private const string fileFormatVersionNumber = "20080210";

    private CumulativeEPMeasuresData data;
    private CumulativeEPMeasuresData shiftedData;
    private readonly DateTime sessionStartTime;
    private readonly string fileNamePrefix;
    private bool[] activeChannels;
    /// <summary>
    /// Paradigm flags: slot 0 marks a trace paradigm of -1, and slot p+1 marks paradigm p. Both
    /// writers set flags here and nothing clears them, so flags set by earlier calls stay set on
    /// this instance.
    /// </summary>
    private bool[] activeSPs = new bool[9];
    private ExtractEPMeasuresSettings settingsSnapshot;
    private List<int> traceStimParadigms;           // Optimization allowed exception - don't clone
    /// <summary>
    /// Exposed unchanged through SettingsDirty; nothing in this class changes it after
    /// construction.
    /// </summary>
    private bool settingsDirty = true;
    private PhaseMarkers phaseMarkers;

    //*************            
    public TypeCumulativeEPMeasuresData(CumulativeEPMeasuresData measures, CumulativeEPMeasuresData shiftedMeasures, ExtractEPMeasuresSettings settingsSnapshot, PhaseMarkers phaseMarkers,
      DateTime sessionStartTime, string fileNamePrefix, bool[] activeChannels, List<int> traceStimParadigms, bool settingsDirty)
    {
      //Save a local copy of the data since it can be updated.
      data = (measures == null) ? null : (CumulativeEPMeasuresData)measures.Clone();
      shiftedData = (shiftedMeasures == null) ? null : (CumulativeEPMeasuresData)shiftedMeasures.Clone();
      this.phaseMarkers = (phaseMarkers == null) ? null : (PhaseMarkers)phaseMarkers.Clone();
      this.sessionStartTime = sessionStartTime;
      this.fileNamePrefix = fileNamePrefix;
      this.activeChannels = (activeChannels == null) ? null : (bool[])activeChannels.Clone();
      // The settings snapshot and paradigm list are stored by reference, unlike the fields above,
      // so later changes the caller makes to those objects show through here.
      this.settingsSnapshot = settingsSnapshot;
      this.traceStimParadigms = traceStimParadigms;
      this.settingsDirty = settingsDirty;
    }//end ctor

    //*************
    public int BlockNum
    {
      get { return settingsSnapshot.CurrentBlockNumber; }
    }

    //*************
    public CumulativeEPMeasuresData ShiftedMeasures
    {
      get { return shiftedData; }
    }

    //*************
    public CumulativeEPMeasuresData PrimaryMeasures
    {
      get { return data; }
    }

    //*************
    public bool IsActiveChannel(int ch)
    {
      // False when no mask was supplied; otherwise the mask entry itself. An index outside the
      // mask throws.
      return (activeChannels == null || !activeChannels[ch] ? false : true);
    }

    //*************
    public void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile)
    {
      // The primary pass truncates the stream and writes the file header. The shifted pass appends
      // its tables after it without a header.
      SaveToFile(stream, firstBlockInTheFile, data, false);
      if (settingsSnapshot.Shift_ms != 0)
      {
        SaveToFile(stream, firstBlockInTheFile, shiftedData, true);
      }
    }

    //*************
    public string GetDataAsString(bool firstBlockInTheFile)
    {
      // The recording-date line comes only from the primary pass, so joining the primary and
      // shifted output yields a single header.
      string ret = SaveToString(firstBlockInTheFile, data, false);
      if (settingsSnapshot.Shift_ms != 0)
      {
        ret += SaveToString(firstBlockInTheFile, shiftedData, true);
      }
      return ret;
    }

    //*************
    public string SaveToString(bool firstBlockInTheFile, CumulativeEPMeasuresData data, bool shifted)
    {
      // Returned unchanged when data is null or when any exception is thrown, so a failure
      // part-way through yields an empty string rather than partial output.
      string ret = string.Empty;
      try
      {
        if (data == null)
        {
          return ret;
        }

        StringWriter sw = new StringWriter();
        if (!shifted)
        {
          sw.NewLine = "\n";
          // The zz specifier writes the UTC offset in whole hours, e.g. +02.
          sw.WriteLine("Recording Date" + ":" + sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
          sw.Write("\n");
          sw.Flush();
        }

        // Map each trace paradigm to a slot in activeSPs: values from 0 up to below
        // Magic.NumStimSteps go to slot value+1, -1 goes to slot 0, and other values are ignored.
        // For example, paradigms {2, 2, 5} set slots 3 and 6.
        for (int i = 0; i < traceStimParadigms.Count; i++)
        {
          if (traceStimParadigms[i] >= 0 && traceStimParadigms[i] < Magic.NumStimSteps)
          {
            activeSPs[traceStimParadigms[i] + 1] = true;
          }
          else if (traceStimParadigms[i] == -1)
          {
            activeSPs[0] = true;
          }
        }

        for (int sp = 0; sp < activeSPs.Length; sp++)
        {
          if (activeSPs[sp])
          {
            // Paradigm headings appear only when no -1 paradigm was seen. With slot 0 set, the
            // loop writes one unlabelled pass for slot 0 and then stops at the break below.
            if (!activeSPs[0])
            {
              sw.Write(shifted ? "\n\nSHIFTED STIMULATION PARADIGM {0},\n" : "\n\nSTIMULATION PARADIGM {0},\n", sp);
            }

            // Measure names are looked up by position in the settings snapshot, so its measure
            // list must have at least data.NumMeasures entries.
            for (int m = 0; m < data.NumMeasures; m++)
            {
              if (!shifted)
              {
                sw.Write(settingsSnapshot.MyMeasures.GetMeasure_ref(m).Name);
              }
              else
              {
                sw.Write("Shifted " + settingsSnapshot.MyMeasures.GetMeasure_ref(m).Name);
              }
              sw.Write("\n");
              sw.Write("{0,-15}", "Event#");
              sw.Write("{0,-30}", "Phase");
              sw.Write("{0,-10}", "Time(s)");
              for (int ch = 0; ch < data.NumChannels; ch++)
              {
                if (activeChannels[ch])
                {
                  sw.Write("{0,-10}", "ch" + (ch + 1));
                }
              }
              sw.Write("\n");
              // Rows run to the longest point list among active channels; channels with fewer
              // points get blank cells in the extra rows.
              int maxNumPts = 0;
              int temp;
              for (int ch = 0; ch < data.NumChannels; ch++)
              {
                if (activeChannels[ch])
                {
                  temp = data.NumPoints(ch, m);
                  if (temp > maxNumPts)
                  {
                    maxNumPts = temp;
                  }
                }
              }
              int step = 0;
              int markerIndex = 0;
              // Starts below any real time, so a marker at time 0 or later can match the first
              // row.
              double prevDataTime = -1;
              for (int pt = 0; pt < maxNumPts; pt++)
              {
                step += 1;
                if (!activeSPs[0])
                {
                  // Fixed-width step label: paradigm slot 3, step 12 gives "Step 3-12" padded to
                  // 15 characters.
                  sw.Write("Step{0,2}-{1,-8}", sp, step);
                }
                else
                {
                  sw.Write("{0,-15}", step);
                }
                bool writtenTimestamp = false;
                for (int ch = 0; ch < data.NumChannels; ch++)
                {
                  if (activeChannels[ch])
                  {
                    // Only the first active channel supplies the row's timestamp and phase. If it
                    // has fewer points than another channel, the time prints as NaN.
                    if (!writtenTimestamp)
                    {
                      double dataTime = pt < data.MeasureTimes[ch][m].Length ? data.MeasureTimes[ch][m][pt] : double.NaN;
                      double markerTime = markerIndex < phaseMarkers.List.Count ? phaseMarkers.List[markerIndex].TimeStamp_secs : double.NaN;
                      // A marker labels the first row whose time reaches it: it must be after the
                      // previous row's time and at or before this row's time. With markers at 0.5
                      // and 1.2 s and row times 0.4, 1.0 and 1.5, row one stays blank and rows two
                      // and three are labelled. At most one marker is used per row.
                      if (!double.IsNaN(dataTime) && !double.IsNaN(markerTime) && markerTime > prevDataTime && markerTime <= dataTime)
                      {
                        sw.Write("{0,-30}", phaseMarkers.List[markerIndex].PhaseName);
                        markerIndex++;
                      }
                      else
                      {
                        sw.Write("{0,-30}", " ");
                      }
                      sw.Write("{0,-10:0.000}", dataTime);
                      writtenTimestamp = true;
                      // Once a NaN time is stored, every later markerTime > prevDataTime test is
                      // false, so no further markers are placed in this table.
                      prevDataTime = dataTime;
                    }
                    double val = pt < data.Measures[ch][m].Length ? data.Measures[ch][m][pt] : double.NaN;
                    // Missing, NaN and infinite values leave a blank cell of the column width.
                    if (double.IsNaN(val) || double.IsInfinity(val))
                    {
                      sw.Write("{0,-10:0.000}", " ");
                    }
                    else
                    {
                      sw.Write("{0,-10:0.000}", val);
                    }
                  }
                }
                sw.Write("\n");
              }
              sw.Write("\n");
              sw.Flush();
            }
            if (activeSPs[0])
              break;
          }
        } //end for sp

        ret = sw.ToString();
        return ret;  // Success!
      }
      catch (Exception)
      {
        return ret;
      }
    }//end SaveToString

    //*************
    public void SaveToFile(FileStream stream, bool firstBlockInTheFile, CumulativeEPMeasuresData data, bool shifted)
    {
      // Nothing is written when either the stream or the data is missing.
      if (stream == null || data == null)
      {
        return;
      }

      if (!shifted)
      {
        // Only the primary pass discards the earlier stream contents; the shifted pass expects it
        // to have run first and appends after it.
        stream.SetLength(0);
      }
      // The writer is flushed but not closed, so the caller's stream stays open. Each pass creates
      // its own writer on the same stream.
      StreamWriter sw = new StreamWriter(stream);
      if (!shifted)
      {
        sw.NewLine = "\n";
        sw.WriteLine("File Format Version" + ", " + fileFormatVersionNumber);

        sw.WriteLine("Recording Date" + ", " + sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));

        sw.Write("\n");
        sw.Flush();
      }

      for (int i = 0; i < traceStimParadigms.Count; i++)
      {
        if (traceStimParadigms[i] >= 0 && traceStimParadigms[i] < Magic.NumStimSteps)
        {
          activeSPs[traceStimParadigms[i] + 1] = true;
        }
        else if (traceStimParadigms[i] == -1)
        {
          activeSPs[0] = true;
        }
      }

      for (int sp = 0; sp < activeSPs.Length; sp++)
      {
        if (activeSPs[sp])
        {
          if (!activeSPs[0])
          {
            sw.Write(shifted ? "\n\nSHIFTED STIMULATION PARADIGM {0},\n" : "\n\nSTIMULATION PARADIGM {0},\n", sp);
          }
          for (int m = 0; m < data.NumMeasures; m++)
          {
            if (!shifted)
            {
              sw.Write(settingsSnapshot.MyMeasures.GetMeasure_ref(m).Name);
            }
            else
            {
              sw.Write("Shifted, " + settingsSnapshot.MyMeasures.GetMeasure_ref(m).Name);
            }
            // Every field, including the last channel, is followed by ", ", so each row ends with
            // a trailing separator.
            sw.Write("\nTrace#, ");
            sw.Write("Phase, ");
            sw.Write("Time (s), ");
            for (int ch = 0; ch < data.NumChannels; ch++)
            {
              if (activeChannels[ch])
              {
                sw.Write("ch{0}, ", ch + 1);
              }
            }
            sw.Write("\n");
            int maxNumPts = 0;
            int temp;
            for (int ch = 0; ch < data.NumChannels; ch++)
            {
              if (activeChannels[ch])
              {
                temp = data.NumPoints(ch, m);
                if (temp > maxNumPts)
                {
                  maxNumPts = temp;
                }
              }
            }
            int step = 0;
            int markerIndex = 0;
            double prevDataTime = -1;
            for (int pt = 0; pt < maxNumPts; pt++)
            {
              step += 1;
              if (!activeSPs[0])
              {
                // Unpadded label such as Step3-12; with a -1 paradigm, the plain step number is
                // right-aligned in five characters instead.
                sw.Write("Step{0}-{1}, ", sp, step);
              }
              else
              {
                sw.Write("{0,5}, ", step);
              }
              bool writtenTimestamp = false;
              for (int ch = 0; ch < data.NumChannels; ch++)
              {
                if (activeChannels[ch])
                {
                  if (!writtenTimestamp)
                  {
                    double dataTime = pt < data.MeasureTimes[ch][m].Length ? data.MeasureTimes[ch][m][pt] : double.NaN;
                    double markerTime = markerIndex < phaseMarkers.List.Count ? phaseMarkers.List[markerIndex].TimeStamp_secs : double.NaN;
                    if (!double.IsNaN(dataTime) && !double.IsNaN(markerTime) && markerTime > prevDataTime && markerTime <= dataTime)
                    {
                      sw.Write(phaseMarkers.List[markerIndex].PhaseName + ", ");
                      markerIndex++;
                    }
                    else
                    {
                      // An empty phase field keeps the row's fields in line with the header
                      // columns.
                      sw.Write(", ");
                    }
                    sw.Write("{0:0.000}, ", dataTime);
                    writtenTimestamp = true;
                    prevDataTime = dataTime;
                  }
                  double val = pt < data.Measures[ch][m].Length ? data.Measures[ch][m][pt] : double.NaN;
                  if (double.IsNaN(val) || double.IsInfinity(val))
                  {
                    // Invalid or missing values become an empty field; the numeric format has no
                    // effect on an empty string.
                    sw.Write("{0:0.000}, ", string.Empty);
                  }
                  else
                  {
                    sw.Write("{0:0.000}, ", val);
                  }
                }
              }
              sw.Write("\n");
            }
            sw.Write("\n");
            sw.Flush();
          }
          if (activeSPs[0])
            break;
        }
      } //end for sp
    }//end SaveToFile


    //*************
    public bool SettingsDirty
    {
      get { return settingsDirty; }
    }
    //*************
    public CumulativeMeasuresData MeasuresData
    {
      // A new wrapper around this instance is built on each read.
      get { return new CumulativeMeasuresData(this); }
    }
    //*************
    public PhaseMarkers PhaseMarkerList
    {
      get { return phaseMarkers; }
    }
    //*************
    public DateTime SessionStartTime
    {
      get { return sessionStartTime; }
    }

    //*************
    public string FileNamePrefix
    {
      get { return fileNamePrefix; }
    }

    //*************
    public string[][] MeasureNames
    {
      get
      {
        // Primary names fill the first columns and shifted names follow them. With 3 primary and 3
        // shifted measures, columns 3 to 5 repeat the names of measures 0 to 2 with a "Shifted "
        // prefix. The primary data must be present.
        int numMeasures = (shiftedData == null ? data.NumMeasures : data.NumMeasures + shiftedData.NumMeasures); //same as cumulative measures
        string[][] ret = new string[nChannels][];
        for (int ch = 0; ch < nChannels; ch++)
        {
          ret[ch] = new string[numMeasures];
        }
        for (int m = 0; m < data.NumMeasures; m++)
        {
          string name = settingsSnapshot.MyMeasures.GetMeasure_ref(m).Name;
          for (int ch = 0; ch < nChannels; ch++)
          {
            ret[ch][m] = name;
          }
        }
        if (shiftedData != null)
        {
          for (int m = data.NumMeasures; m < numMeasures; m++)
          {
            string name = "Shifted " + settingsSnapshot.MyMeasures.GetMeasure_ref(m - data.NumMeasures).Name;
            for (int ch = 0; ch < nChannels; ch++)
            {
              ret[ch][m] = name;
            }
          }
        }
        return ret;
      }
    }

    //*************
    public bool[] ActiveChannels
    {
      // Returns a copy so callers cannot change this snapshot's channel mask.
      get { return (activeChannels == null ? null : (bool[])activeChannels.Clone()); }
    }
  } //end class TypeCumulativeEPMeasuresData
} //end namespace
