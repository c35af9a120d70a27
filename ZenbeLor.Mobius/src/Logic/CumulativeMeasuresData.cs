using System;
using System.Collections.Generic;
using System.IO;   //for StreamWriter
using NationalInstruments;
using NationalInstruments.DAQmx;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
   public class CumulativeMeasuresData : ICloneable
   {
      private double[][][] measures;
      private double[][][] measureTimes;
      private int numChannels = -1;
      public CumulativeMeasuresData() { }
      public CumulativeMeasuresData(TypeCumulativeEPMeasuresData data)
      {
         try
         {
            CumulativeEPMeasuresData P = data.PrimaryMeasures;
            CumulativeEPMeasuresData S = data.ShiftedMeasures;
            if ((S != null) && (P.NumChannels != S.NumChannels)) throw new Exception("CumulativeEPMeasuresData.CombineMeasures: Number of channels don't match.");
            else numChannels = P.NumChannels;
            int numMeasures = (S == null) ? P.NumMeasures : P.NumMeasures + S.NumMeasures;
            int maxNumPoints = P.MaxNumPoints;
            measures = new double[numChannels][][];
            measureTimes = new double[numChannels][][];
            for (int c = 0; c < numChannels; c++)
            {  // Allocate the jagged double array
               measures[c] = new double[numMeasures][];
               measureTimes[c] = new double[numMeasures][];
               for (int m = 0; m < numMeasures; m++)
               {  // Individually allocate the measures[][][] elements.
                  //      NOTE: maxNumPoints should be the same for P and S!
                  measures[c][m] = new double[maxNumPoints];
                  measureTimes[c][m] = new double[maxNumPoints];
               }
            }
            for (int c = 0; c < numChannels; c++)
            {  // Fill in the measures[][][] elements
               for (int p = 0; p < maxNumPoints; p++)
               {  // p is the number of the measure point which we're currently filling
                  int m2 = 0;       // m2 is an index into the (row) measure type being deal with
                  for (int m = 0; m < numMeasures; m++)
                  {  // Catenate the data in the rows of the two source data sets
                     if (m < P.NumMeasures)
                     {  // Use primary data
                        m2 = m;
                        if ((P.Measures[c] != null) && (P.Measures[c][m2] != null))
                        {  // Copy in measure value and time from the primary data set
                           measures[c][m][p] = P.Measures[c][m2][p];
                           measureTimes[c][m][p] = P.MeasureTimes[c][m2][p];
                        }
                     }
                     else if ((S != null) && (S.Measures[c] != null) && (S.Measures[c][m - P.NumMeasures] != null))
                     {  // Use shifted measures -- but the measure table indices must
                        // still start at zero for the first row
                        m2 = m - P.NumMeasures;
                        // Copy in measure value and time from the shifted data set
                        measures[c][m][p] = S.Measures[c][m2][p];
                        measureTimes[c][m][p] = S.MeasureTimes[c][m2][p];
                     }
                  }
               }
            }
         }
         catch (Exception ex) { PDebug.Tag(ex.Message); throw; }
      }
      public CumulativeMeasuresData(TypeCumulativeSpikeFrequencyData freqs)
      {
         numChannels = 64;
         measures = new double[numChannels][][];
         measureTimes = new double[numChannels][][];
         for (int channel = 0; channel < numChannels; channel++)
         {
            int numMeasures = freqs.Data.NumClusters(channel) + 1;
            measures[channel] = new double[numMeasures][];
            measureTimes[channel] = new double[numMeasures][];
            int numPoints = freqs.Data.NumPoints(channel);
            for (int cluster = 0; cluster < numMeasures; cluster++)
            {
               measures[channel][cluster] = new double[numPoints];
               measureTimes[channel][cluster] = new double[numPoints];
               for (int n = 0; n < numPoints; n++)
               {
                  measures[channel][cluster][n] = freqs.Data.SpikeFreqs[channel][cluster][n];
                  measureTimes[channel][cluster][n] = freqs.Data.SpikeFreqsTime[channel][cluster][n] / 1000d;
               }
            }
         }
      }
      public CumulativeMeasuresData(TypeCumulativeInterspikeData isis)
      {
         numChannels = 64;
         measures = new double[numChannels][][];
         measureTimes = new double[numChannels][][];
         for (int channel = 0; channel < numChannels; channel++)
         {
            int numMeasures = isis.Data.NumClusters(channel) + 1;
            measures[channel] = new double[numMeasures][];
            measureTimes[channel] = new double[numMeasures][];
            int numPoints = isis.Data.NumPoints(channel);
            for (int cluster = 0; cluster < numMeasures; cluster++)
            {
               measures[channel][cluster] = new double[numPoints];
               measureTimes[channel][cluster] = new double[numPoints];
               for (int n = 0; n < numPoints; n++)
               {
                  measures[channel][cluster][n] = isis.Data.SpikeFreqs[channel][cluster][n];
                  measureTimes[channel][cluster][n] = isis.Data.SpikeFreqsTime[channel][cluster][n] / 1000d;
               }
            }
         }
      }
      public object Clone()
      {
         CumulativeMeasuresData Answer = new CumulativeMeasuresData();
         Answer.numChannels = this.numChannels;
         if (this.numChannels > 0)
         {
            Answer.measures = new double[this.numChannels][][];
            Answer.measureTimes = new double[this.numChannels][][];
         }
         for (int channel = 0; channel < numChannels; channel++)
         {
            Answer.measures[channel] = new double[measures[channel].Length][];
            Answer.measureTimes[channel] = new double[measures[channel].Length][];
            for (int measureType = 0; measureType < measures[channel].Length; measureType++)
               if (this.measures[channel][measureType] != null)
               {  // Copy the measures array
                  int length = this.measures[channel][measureType].Length;
                  Answer.Measures[channel][measureType] = new double[length];
                  Answer.MeasureTimes[channel][measureType] = new double[length];
                  for (int index = 0; index < length; index++)
                  {
                     Answer.Measures[channel][measureType][index] = this.measures[channel][measureType][index];
                     Answer.MeasureTimes[channel][measureType][index] = this.measureTimes[channel][measureType][index];
                  }
               }
         }
         return Answer;  // return clone of this object
      }
      //===========================
      // Public Instance Methods
      //   Memory Management
      public void Add(int channel, int selectedMeasure, double value, double timeStamp)
      {
         if (this.numChannels < 1) throw PDebug.Ex(this, "numChannels: " + this.numChannels);
         try
         {
            if (this.measures[channel][selectedMeasure] == null)
            {  // First time being used for the measure type
               this.measures[channel][selectedMeasure] = new double[1];
               this.measureTimes[channel][selectedMeasure] = new double[1];
            }
            else
            {  // Array has already been created, so resize it.
               // Expand this.measures[][][] by a single element.
               Array.Resize(ref this.measures[channel][selectedMeasure], this.measures[channel][selectedMeasure].Length + 1);
               Array.Resize(ref this.measureTimes[channel][selectedMeasure], this.measureTimes[channel][selectedMeasure].Length + 1);
            }
            // Add measure in its proper array position in the jagged measures[][][] arrays
            this.measures[channel][selectedMeasure][this.measures[channel][selectedMeasure].Length - 1] = value;
            this.measureTimes[channel][selectedMeasure][this.measureTimes[channel][selectedMeasure].Length - 1] = timeStamp;
         }
         catch (IndexOutOfRangeException ex)
         {
            PDebug.Tag(ex.Message);
            PDebug.Tag("1st dimension length = " + this.measures.GetLength(0));
            PDebug.Tag("channel index = " + channel);
            PDebug.Tag("measure index = " + selectedMeasure);
            throw;
         }
      }
      //   Accessing
      public double[][][] Measures { get { return this.measures; } }
      public double[][][] MeasureTimes { get { return this.measureTimes; } }
      public int NumChannels { get { return this.numChannels; } }
      public int[] NumMeasuresPerChannel
      {
         get
         {
            if (this.measures == null) return null;
            int[] answer = new int[this.numChannels];
            for (int channel = 0; channel < this.numChannels; channel++)
               answer[channel] = this.measures == null ? 0 : this.measures[channel].Length;
            return answer;
         }
      }
      public int NumMeasures(int channel) { return this.measures[channel].Length; }
      public int NumPoints(int channel, int measure)
      {
         if (this.numChannels < 1) throw PDebug.Ex(this, "numChannels: " + this.numChannels);
         if (this.measures[channel][measure] == null)
         {
            PDebug.Tag(this, "This array is null.");
            return 0;
         }
         return this.measures[channel][measure].Length;
      }
      public double[] GetMeasure(int channel, EPMeasures.MeasureTypes measure)
      {
         if (this.measures == null) return null;
         return (double[])this.measures[channel][(int)measure]?.Clone();
      }
      public double[] GetMeasureTimes(int channel, EPMeasures.MeasureTypes measure)
      {
         if (this.measureTimes == null) return null;
         return (double[])this.measureTimes[channel][(int)measure]?.Clone();
      }
      //     Clean-up
      public void Reset(int numChannels, int numMeasures)
      {
         if (numChannels < 1) throw PDebug.Ex(this, "numChannels: " + numChannels);
         this.measures = new double[numChannels][][];
         this.measureTimes = new double[numChannels][][];
         for (int channel = 0; channel < numChannels; channel++)
         {
            this.measures[channel] = new double[numMeasures][];
            this.measureTimes[channel] = new double[numMeasures][];
         }
      }
      //   Debugging
      public void DumpChannel(int channel, EPMeasures.MeasureTypes measure)
      {
         Console.WriteLine("[{0}.DumpChannel] Channel {1}: ", GetType(), channel);
         for (int i = 0; this.measures[channel][(int)measure] != null && i < this.measures[channel][(int)measure].Length; i++)
            Console.Write("{0}:{1} ", this.measureTimes[channel][(int)measure][i], this.measures[channel][(int)measure][i]);
         Console.WriteLine();
      }
   }

   #region TypeCumulativeInterspikeData
   //--------------------------------------------------
   //----------   TypeCumulativeInterspikeData   ------
   //--------------------------------------------------
   public class TypeCumulativeInterspikeData : ITypeSaveAsciiData, ITypeCumulativeMeasures
   {
      private const string fileFormatVersionNumber = "20071201";

      // Public Constructor
      public TypeCumulativeInterspikeData
      (
         CumulativeInterspikeData cisd,
         bool[] activeChannels,
         PhaseMarkers phaseMarkers,    // Clone of the collection maintained by the DAQControlPanel
         DateTime sessionStartTime,    // time stamp of when the session started
         string fileNamePrefix,
         bool settingsDirty
      )
      {
         this.data = cisd == null ? null : (CumulativeInterspikeData)cisd.Clone();
         this.activeChannels = (bool[])activeChannels.Clone();
         this.phaseMarkers = (PhaseMarkers)phaseMarkers.Clone();
         this.sessionStartTime = sessionStartTime;
         this.fileNamePrefix = fileNamePrefix;
         this.settingsDirty = settingsDirty;
      }
      public TypeCumulativeInterspikeData(TypeCumulativeInterspikeData tcisd)
      {
         this.data = tcisd.Data == null ? null : (CumulativeInterspikeData)tcisd.Data.Clone();
         this.activeChannels = (bool[])tcisd.activeChannels.Clone();
         this.phaseMarkers = (PhaseMarkers)tcisd.phaseMarkers.Clone();
         this.sessionStartTime = tcisd.sessionStartTime;
         this.fileNamePrefix = tcisd.fileNamePrefix;
         this.settingsDirty = tcisd.settingsDirty;
      }

      //----------- Internal Data ----------
      private CumulativeInterspikeData data;       // Interspike data associated with this marker
      private bool[] activeChannels;
      private readonly string fileNamePrefix;
      private bool settingsDirty;

      private PhaseMarkers phaseMarkers;
      private readonly DateTime sessionStartTime = DateTime.MinValue;

      //------- Private methods --------
      //
      // Private Instance Methods
      //
      private void SaveAsciiHeaderToStream(FileStream stream)
      {  // Output a file header descriptor on the first page of the file
         // This header information is output only once, and should appear only
         // on the first page of the output file.
         // NOTE: This should not be saved with the individual page records,
         // waveform-info files, or in the settings file!!!
         if (stream == null) return;
         StreamWriter writer = new StreamWriter(stream); writer.NewLine = "\n";
         writer.WriteLine("File Format Version, " + fileFormatVersionNumber);
         writer.WriteLine("Session Start Time," + sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
         writer.Write("\n");
         writer.Write("time_secs,");   // time_secs is now the time at the start of the period.
         writer.Write("phase");
         for (int ich = 0; ich < data.NumChannels; ich++)
            if (activeChannels[ich])
            {
               for (int cluster = -1; cluster < data.NumClusters(ich); cluster++)
                  writer.Write(", ch{0}", ich + 1);
            }
         writer.Write("\n, ");
         for (int ich = 0; ich < data.NumChannels; ich++)
            if (activeChannels[ich])
               for (int cluster = -1; cluster < data.NumClusters(ich); cluster++)
               {
                  int c = cluster + 1;
                  if (c > 0) writer.Write(", C{0}", c);
                  else writer.Write(", NC");
               }
         writer.Write("\n");
         writer.Flush();
      }

      //
      // Public Instance Methods
      //
      //  Data Management
      public void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile)
      {  // Assumes that the stream initially has zero length, and stream becomes 
         // stream.Position = 0, with stream.Length += total number of chars saved.
         if (stream == null || this.data == null) return;
         stream.SetLength(0);    // Truncate the file to it's header and start over
         SaveAsciiHeaderToStream(stream);
         StreamWriter writer = new StreamWriter(stream);
         writer.NewLine = "\n";     //for unix file compatibility
         int refChannel = data.MaxNumPointsChannel();     // Time reference channel for xaxis values
         int numPoints = data.NumPoints(refChannel);
         int phaseIndex = 0;
         // For each data acquisition period...
         for (int column = 0; column < numPoints; column++)
         {  // ...Display the time_secs of the REF_CHANNEL in the first column of the row string.
            // Note that time_secs is the time at the start of the period.
            double time_secs = data.SpikeFreqsTime[refChannel][0][column] / 1000;
            writer.Write("{0},", time_secs);
            if (phaseIndex < phaseMarkers.List.Count)
            {  // A new phase marker has been detected
               if (time_secs >= phaseMarkers.List[phaseIndex].TimeStamp_secs)
               {  // Place marker the column order
                  writer.Write("{0}", phaseMarkers.List[phaseIndex].PhaseName);
                  phaseIndex++;
               }
            }
            for (int ich = 0; ich < data.NumChannels; ich++)
               if (activeChannels[ich])
               {
                  // For each of the cluster type measures...
                  for (int cluster = -1; cluster < data.NumClusters(ich); cluster++)
                  {  // Use 'cluster+1' so as to be positive for the unsorted spikes
                     // clusterChannel will be zero for the unsorted spikes.
                     int clusterChannel = cluster + 1;
                     // offset is to avoid getting lost when you look at values lined up by column number
                     int offset = column - numPoints + data.NumPoints(ich);
                     if (offset >= 0) writer.Write(", {0}", data.SpikeFreqs[ich][clusterChannel][offset]);   // isolated cluster or non-cluster frequencies
                     else writer.Write(",");
                  }
                  // NOTE: All channels must output something in ascii to be compatible with excel, even an empty field.
               }
            writer.Write("\n");
         }
         writer.Flush();
      }

      //  Accessing
      public CumulativeInterspikeData Data { get { return this.data; } }
      public int NumClusters(int channel)
      {
         int answer = 0;
         if (this.data != null) answer = this.data.NumClusters(channel);
         return answer;
      }
      public bool SettingsDirty { get { return this.settingsDirty; } }
      public CumulativeMeasuresData MeasuresData { get { return this.data == null ? null : new CumulativeMeasuresData(this); } }
      public PhaseMarkers PhaseMarkerList { get { return this.phaseMarkers; } }
      public DateTime SessionStartTime { get { return this.sessionStartTime; } }
      public string FileNamePrefix { get { return this.fileNamePrefix; } }
      public string[][] MeasureNames
      {
         get
         {
            if (this.data == null) return null;
            string[][] measureNames = new string[this.data.NumChannels][];
            // Names for the cumulative spike frequency data types
            for (int channel = 0; channel < this.data.NumChannels; channel++)
            {  // Create array in teh second (2) dimension of the two-dimensional jagged array.
               int numClusters = this.data.NumClusters(channel);
               measureNames[channel] = new string[numClusters + 1];
               for (int cluster = -1; cluster < numClusters; cluster++)
               {  // Allows for the unsorted cluster type (-1, see above), 
                  // as well as all other positive cluster subtypes.
                  // If the cluster type is positive, then add 1 for offset 0
                  // Otherwise, (clusterNum == -1 for unsorted spikes) force number to zero.  
                  int clusterNum = cluster + 1;
                  if (clusterNum > 0) measureNames[channel][clusterNum] = string.Format("C{0}", clusterNum);
                  else measureNames[channel][clusterNum] = string.Format("NC");
               }
            }
            return measureNames;
         }
      }
      public bool[] ActiveChannels { get { return this.activeChannels == null ? null : (bool[])this.activeChannels.Clone(); } }
      public string GetDataAsString(bool firstBlockInTheFile) { return null; }
   }
   #endregion
}
