/*
 * Carries a snapshot of evoked-potential averages and standard deviations, indexed
 * [channel][measure][phase], together with the settings that describe that shape, and writes them
 * as text. SaveAsciiToStream picks the layout: CLUSTERS writes one block per active channel, and
 * any other format writes one block per measure with channels as columns. SaveToString builds the
 * per-measure layout as fixed-width columns in memory instead of a file. Each file write truncates
 * the stream first, so the file always holds only the latest snapshot. Every writer takes
 * NumChannels, NumPhases, PhaseNames, MeasureNames and ActiveChannels from settingsSnapshot, and
 * the data arrays must be at least that large.
 */
using System;
using System.IO;


namespace ZenbeLor.Mobius.Logic {
    // ========================================================================
    // Class: TypeEPasAverage
    // Desc: Data type for output of ComputeEPAveragesNode for transport to a
    //  storage node.
    // ========================================================================

  public class TypeEPAverages : ITypeSaveAsciiData {
      /// <summary>
      /// Written by the header of the by-channel layout; fileFormatVersionNumber2 is written by the
      /// by-measure layout.
      /// </summary>
      private const string fileFormatVersionNumber1 = "20080212";
      private const string fileFormatVersionNumber2 = "20090613"; // Adding stimulus paramaters to recording header comments
        // private fields that are treated like proprerties
    private EPAverages data;
    private readonly DateTime sessionStartTime;
    private readonly string fileNamePrefix;

    /// <summary>
    /// Held as given, not cloned here; its counts and names decide which array cells the writers
    /// read.
    /// </summary>
    private ComputeEPAveragesSettings settingsSnapshot;
    
    // Should the averages be saved with cluster numbers as columns or with
    // averages for each cluster as a set of rows
    private EPAveragesStorageFormat storageFormat; 

    /// <summary>
    /// NONE and EPS both lead to the by-measure layout, because SaveAsciiToStream only tests for
    /// CLUSTERS.
    /// </summary>
    public enum EPAveragesStorageFormat { NONE, EPS, CLUSTERS }


    public TypeEPAverages(EPAverages data,
      DateTime sessionStartTime,
      string fileNamePrefix,
      ComputeEPAveragesSettings settingsSnapshot,
      EPAveragesStorageFormat storageFormat) {
      
      // The averages are cloned so that later changes to the producer's EPAverages cannot alter
      // what this object saves; a null input stays null and makes every writer output nothing.
      this.data = (data == null) ? null : (EPAverages)data.Clone();
      this.sessionStartTime = sessionStartTime;
      this.fileNamePrefix = fileNamePrefix;

      this.settingsSnapshot = settingsSnapshot;
      this.storageFormat = storageFormat;

    }

      public object Clone(TypeEPAverages type) {
          // The data is cloned here and then cloned again by the constructor, so the result never
          // shares arrays with the argument.
          EPAverages d = (type.Data == null) ? null : (EPAverages)type.Data.Clone();
          TypeEPAverages t = new TypeEPAverages(d, type.sessionStartTime, type.fileNamePrefix, type.SettingsSnapshot, storageFormat);
          return t;
      }

    public ComputeEPAveragesSettings SettingsSnapshot {
      get { return settingsSnapshot; }
    }

    public string FileNamePrefix {
      get { return fileNamePrefix; }
    }

    public System.DateTime SessionStartTime {
      get { return sessionStartTime; }
    }

    public EPAverages Data {
      get { return data; }
    }

    /// <summary>
    /// firstBlockInTheFile is passed on unchanged to the writer that is chosen.
    /// </summary>
    public void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile) {
      if (this.storageFormat == EPAveragesStorageFormat.CLUSTERS) {
        SaveAsciiToStreamByChannel(stream, firstBlockInTheFile);
        return;
      }

      SaveAsciiToStreamByMeasure(stream, firstBlockInTheFile);        
    }

      public string GetDataAsString(bool firstBlockInTheFile) {
          string tStr = SaveToString(firstBlockInTheFile);
          return tStr;
      }

    // add a function that mimics SaveAsciiToStreamByMeasure, but writes the ascii to the
    // console instead of a file so that things like error bars can be evaluated
    // e.g. TypeEPAverages averages;
    // Console.WriteLine(averages.SaveToString())
    public string SaveToString(bool firstBlockInTheFile) {
        string returnstring = string.Empty;
        // A null snapshot gives an empty string, not a header-only text.
        if (data == null) { return returnstring; }
        // Channels may hold different numbers of measures (one per cluster): the longest list names
        // the rows, and a channel with fewer measures leaves the cells of the others blank.
        string[] measureNames = settingsSnapshot.MeasureNames[0];
        foreach (string[] names in settingsSnapshot.MeasureNames)
            if (names.Length > measureNames.Length) measureNames = names;
        int numMeasures = measureNames.Length;
        StringWriter epAveragesStream = new StringWriter();
        // "\n" line endings match the file writers, so the text looks the same on any platform.
        epAveragesStream.NewLine = "\n";
        epAveragesStream.WriteLine("Recording Date: " + this.sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
        epAveragesStream.Flush();
        for (int i = 0; i < numMeasures; i++) {
            epAveragesStream.Write("\n");
            epAveragesStream.Write(measureNames[i]);
            epAveragesStream.Write("\n");
            // The phase column is 30 characters wide and every value cell is 10. With channels 1
            // and 3 active, the header reads "Phase" padded to 30, then "ch1", "+/-sd", "ch3" and
            // "+/-sd", each padded to 10.
            epAveragesStream.Write("{0,-30}", "Phase");
            for (int chanNum = 0; chanNum < settingsSnapshot.NumChannels; chanNum++) {
                int uiChanNum = chanNum + 1;
                // A null ActiveChannels array writes no channel columns, so every row holds only
                // its phase name.
                if (settingsSnapshot.ActiveChannels != null && settingsSnapshot.ActiveChannels[chanNum]) {
                    epAveragesStream.Write("{0,-10}", "ch" + uiChanNum);
                    epAveragesStream.Write("{0,-10}", "+/-sd");
                }
            }
            epAveragesStream.Write("\n");
            for (int j = 0; j < settingsSnapshot.NumPhases; j++) {
                epAveragesStream.Write("{0,-30}", settingsSnapshot.PhaseNames[j]);
                for (int chanNum = 0; chanNum < settingsSnapshot.NumChannels; chanNum++) {
                    if (settingsSnapshot.ActiveChannels != null && settingsSnapshot.ActiveChannels[chanNum]) {
                        if (i < data.EPAveragesData[chanNum].Length && !Double.IsNaN(data.EPAveragesData[chanNum][i][j])) {
                            epAveragesStream.Write(String.Format("{0,-10:0.000}", data.EPAveragesData[chanNum][i][j]));
                        } else {
                            // A NaN cell is written as a blank string padded to 10, which keeps
                            // the later columns aligned; the "0.000" format has no effect on a
                            // string.
                            epAveragesStream.Write(String.Format("{0,-10:0.000}", " "));
                        }
                        if (i < data.EPStdDevsData[chanNum].Length && !Double.IsNaN(data.EPStdDevsData[chanNum][i][j])) {
                            epAveragesStream.Write(String.Format("{0,-10:0.000}", data.EPStdDevsData[chanNum][i][j]));
                        } else {
                            epAveragesStream.Write(String.Format("{0,-10:0.000}", " "));
                        }
                    }
                }
                epAveragesStream.Write("\n");
            }
            epAveragesStream.Write("\n");
        }
        epAveragesStream.Flush();
        returnstring = epAveragesStream.ToString();
        return returnstring;
    }

    public void SaveAsciiToStreamByMeasure(FileStream stream, bool firstBlockInTheFile) {
      if (stream == null || data == null) { return; }
      // As in SaveToString, all channels are assumed to have at least channel 0's number of
      // measures.
      int numMeasures = settingsSnapshot.MeasureNames[0].Length;

      // Truncating before writing makes each call replace the whole file content.
      stream.SetLength(0);
      // The writer is flushed but not disposed, because disposing a StreamWriter also closes the
      // caller's FileStream.
      StreamWriter epAveragesStream = new StreamWriter(stream);
      epAveragesStream.NewLine = "\n";
      epAveragesStream.WriteLine("File Format Version:, " + fileFormatVersionNumber2);
      epAveragesStream.WriteLine("Recording Date:, " + this.sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
      epAveragesStream.Flush();
      for (int i = 0; i < numMeasures; i++) {
        // Each measure block is a blank line, the measure name, a "Phase, " header with "chN,
        // +/-sd, " for each active channel, and then one row per phase. For phases "Pre" and
        // "Post" with only channel 2 active, an average of 1.2345 and a NaN deviation, the "Pre"
        // row reads "Pre, 1.235, , ".
        epAveragesStream.Write("\n" + settingsSnapshot.MeasureNames[0][i]);
        epAveragesStream.Write("\nPhase, ");
        for (int chanNum = 0; chanNum < settingsSnapshot.NumChannels; chanNum++) {
          int uiChanNum = chanNum + 1;
          if (settingsSnapshot.ActiveChannels != null && settingsSnapshot.ActiveChannels[chanNum]) {
            epAveragesStream.Write("ch" + uiChanNum + ", +/-sd, ");
          }
        }
        epAveragesStream.Write("\n");
        for (int j = 0; j < settingsSnapshot.NumPhases; j++) {
          epAveragesStream.Write(settingsSnapshot.PhaseNames[j] + ", ");
          for (int chanNum = 0; chanNum < settingsSnapshot.NumChannels; chanNum++) {
            if (settingsSnapshot.ActiveChannels != null && settingsSnapshot.ActiveChannels[chanNum]) {
              if (!Double.IsNaN(data.EPAveragesData[chanNum][i][j])) {
                // A width of 1 never pads, so each value is written at its natural length and
                // followed by ", ".
                epAveragesStream.Write(String.Format("{0,1:0.000}, ", data.EPAveragesData[chanNum][i][j]));
              }
              else {
                epAveragesStream.Write(", ");
              }
              if (!Double.IsNaN(data.EPStdDevsData[chanNum][i][j])) {
                epAveragesStream.Write(String.Format("{0,1:0.000}, ", data.EPStdDevsData[chanNum][i][j]));
              }
              else { 
                epAveragesStream.Write(", "); }
            }
          }
          epAveragesStream.Write("\n");
        }
        epAveragesStream.Write("\n");
      }
      epAveragesStream.Flush();   
    }

    private void SaveAsciiHeaderToStream(FileStream stream) {
      if (stream == null) { return; }
      // This header uses fileFormatVersionNumber1 and a "Session Start Time" label, unlike the
      // by-measure header.
      StreamWriter epAveragesStream = new StreamWriter(stream);
      epAveragesStream.NewLine = "\n";
      epAveragesStream.WriteLine("File Format Version, " + fileFormatVersionNumber1);
      epAveragesStream.WriteLine("Session Start Time," + this.sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
      epAveragesStream.Write("\n"); // extra blank lines because average file also contains
      epAveragesStream.Write("\n"); // individual channel data with a header on one line
      epAveragesStream.Flush();
    }

    public void SaveAsciiToStreamByChannel(FileStream stream, bool firstBlockInTheFile) {
      if (stream == null || data == null) { return; }

      stream.SetLength(0);
      // The header goes through its own writer and is flushed before the second writer is made, so
      // its bytes land first in the stream and the channel blocks follow at the advanced position.
      SaveAsciiHeaderToStream(stream);

      StreamWriter epAveragesStream = new StreamWriter(stream);
      epAveragesStream.NewLine = "\n";
      for (int chanNum = 0; chanNum < settingsSnapshot.NumChannels; chanNum++) {
        if (settingsSnapshot.ActiveChannels != null && settingsSnapshot.ActiveChannels[chanNum]) {
          int uiChanNum = chanNum + 1;
          // Channel numbers are shown 1-based, so array index 0 appears as "Channel Number 1".
          epAveragesStream.Write("\nChannel Number " + uiChanNum + "\n");
          epAveragesStream.Write("Measure, ");
          for (int j = 0; j < settingsSnapshot.NumPhases; j++) {
            epAveragesStream.Write(settingsSnapshot.PhaseNames[j] + ", +/-sd, ");
          }
          epAveragesStream.Write("\n");
          // This layout uses each channel's own measure count, so channels may list different
          // numbers of measures.
          for (int i = 0; i < settingsSnapshot.MeasureNames[chanNum].Length; i++) {
            epAveragesStream.Write(settingsSnapshot.MeasureNames[chanNum][i]);
            for (int j = 0; j < settingsSnapshot.NumPhases; j++) {
              if (!Double.IsNaN(data.EPAveragesData[chanNum][i][j])) {
                // A present value is written as " ,0.000" with its comma in front; a NaN writes
                // " ," so that the row keeps its columns.
                epAveragesStream.Write(String.Format(" ,{0:0.000}", data.EPAveragesData[chanNum][i][j]));
              }
              else {
                epAveragesStream.Write(" ,");
              }
              if (!Double.IsNaN(data.EPStdDevsData[chanNum][i][j])) {
                epAveragesStream.Write(String.Format(" ,{0:0.000}", data.EPStdDevsData[chanNum][i][j]));
              }
              else {
                epAveragesStream.Write(" ,");
              }
            }
            epAveragesStream.Write("\n");
          }
        }
      }
      epAveragesStream.Flush();   
    }    
  }
}
