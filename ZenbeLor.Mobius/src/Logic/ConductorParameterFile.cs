using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    #region ConductorParameterFile Class
       /// <summary>
       /// A class to encapsulate a conductor parameter file, and extract its parameters into
       /// an object instance that can be utilized by W4 or other test code.
       /// </summary>
       /// <remarks>This class is intended for use only with external data simulation, so it is
       /// instantiated directly by a client.  A client just provides the absolute path to the
       /// parameter file; the rest is done by this class.</remarks>
    public class ConductorParameterFile
    {
        #region Parameter Section Labels
            private const string fileDateLabel       = "Date";
            private const string fileTimeLabel       = "Time";
            private const string oneShotSizeLabel    = "One Shot Size/CH";
            private const string daqChannelsLabel    = "DAQ Channels/BD";
            private const string gainLabel           = "Gain";
            private const string amplitudeLabel      = "Amplitude(mV/V)";
            private const string oneRecordSizeLabel  = "One Record Size/CH";
            private const string sampleFreqLabel     = "Sample Rate(kHz)/CH";
            private const string fragmentsLabel      = "Fragment(s)";
            private const string fragSizeLabel       = "One Fragment Size/CH";
            private const string totalSampleCountsLabel = "Total Sample Counts/CH"; // Points

            private const string activeChannelsLabel = "A/D Channels";
            private const string notesLabel          = "Notes";
            private const string designSectionLabel  = "[Design Infomation]";
            private const string loopCountLabel      = "LoopCount";
            private const string loop1SectionLabel   = "[Loop1_1]";
            private const string loop1IntervalLabel  = "Time1";
            private const string experimentTypeLabel = "Type";
            private const string exportFileLabel      = "Convert";
       #endregion

        #region Private Data
            private string medParameterFilename = null;
            private bool cumulativeStatusOk = false;
            /// <summary>
            /// Param file text, split by CRLF.
            /// </summary>
            private string[] parameterFileContents = null;

            private DateTime fileDateTime;
            private int oneShotSize = 0;
            private int numDaqBoards = 0;
            private int numChannelsPerBoard = 0;
            private double gain = 0.0;
            private double amplitude = 0.0;
            private int oneRecordSize = 0;
            private double samplingFreq_Hz = 0.0;
            private int fragments = 0;
            private int fragSize = 0;
            private int totalSampleCounts = 0;
            private int numChannels = 0;
            private int loop1Count = 0;
            private double interTraceDuration_ms = 0.0;
            private string notes = null;
            private bool isMedExportFile = false;
            private bool isSpontaneousFile = false;
            private bool[] activeChannels = null;
            private string experimentType = null;
            private string exportFile = null;
            #endregion

        #region Constructor
            /// <summary>
            /// Contructs an object instance from the specified Conductor parameter file.
            /// </summary>
            /// <param name="medParameterFilename">Path and name of the file.</param>
            public ConductorParameterFile(string medParameterFilename)
            {
                this.medParameterFilename = medParameterFilename;
                this.cumulativeStatusOk = false;

               #region Load the file
               bool fileLoaded = LoadFile(medParameterFilename);
               #endregion

               #region Initialize the variables
               if (fileLoaded)
               {
                  InitializeParameters();
                  DumpParameters();
               }
               #endregion
            }
        #endregion

        #region Public Properties
            /// <summary>
            /// Get the number of channels that are active in this MED file.
            /// </summary>
            public int NumActiveChannels
            {
               get
               {
                  int activeChannelCount = 0;
                  for (int i = 0; activeChannels != null && i < activeChannels.Length; i++)
                  {
                     if (activeChannels[i]) activeChannelCount++;
                  }
                  return activeChannelCount;
               }
            }

            /// <summary>
            /// Return a cloned copy of the bool array being used internally.  Changes
            /// can be made to the values without fear of corrupting the object state.
            /// </summary>
            public bool[] ActiveChannels_cpy
            {
               get { return (bool[]) activeChannels.Clone(); }
            }
            /// <summary>
            /// Get the value of the bool array maintinaing the active channels in
            /// this MED file.
            /// </summary>
            public bool[] ActiveChannels_ref
            {
               get { return activeChannels; }
            }
            /// <summary>
            /// Check to see if this parameter file belongs to an export file
            /// </summary>
            public bool IsMedExportFile
            {
               get { return isMedExportFile; }
            }
            /// <summary>
            /// Returns true if all parameters from the file have been parsed successfully, otherwise false.
            /// </summary>
            public bool ParametersAreValid
            {
                get { return cumulativeStatusOk; }
            }
            /// <summary>
            /// Returns the file name specified in the constructor call for this instance.
            /// </summary>
            public string Filename
            {
                get { return medParameterFilename; }
            }

            /// <summary>
            /// Returns the experiment type (spontaneous or evoked).
            /// </summary>
            public string ExperimentType
            {
                get { return experimentType; }
            }
            /// <summary>
            /// Returns the date and time the file was generated.
            /// </summary>
            public DateTime StartDateTime
            {
                get { return fileDateTime; }
            }
            /// <summary>
            /// Returns the size, in number of samples, of each channel's collection data in this file.
            /// </summary>
            public int OneShotSize
            {
                get { return oneShotSize; }
            }
            /// <summary>
            /// Returns the record size of each channel in this file.
            /// </summary>
            public int OneRecordSize
            {
                get { return oneRecordSize; }
            }
            /// <summary>
            /// Returns the number of DAQ boards used in the experiment that generated this file.
            /// </summary>
            public int NumDaqBoards
            {
                get { return numDaqBoards; }
            }
            /// <summary>
            /// Returns the number of ADC channels per DAQ board in this file.
            /// </summary>
            public int NumChannelsPerBoard
            {
                get { return numChannelsPerBoard; }
            }
            /// <summary>
            /// Returns the physical gain used in the experiment that generated this file.
            /// </summary>
            public double Gain
            {
                get { return gain; }
            }
            /// <summary>
            /// Returns the stimulation amplitude in this file (stimulation is fully described as a physical unit).
            /// </summary>
            public double Amplitude
            {
                get { return amplitude; }
            }
            /// <summary>
            /// Returns the sampling frequency in Hz used in this file.
            /// </summary>
            public double SamplingFreq_Hz
            {
                get { return samplingFreq_Hz; }
            }
            /// <summary>
            /// Returns the number of fragments to be collected in each channel of this file.
            /// </summary>
            public int Fragments
            {
                get { return fragments; }
            }
            /// <summary>
            /// Returns the size of a fragment in each channel in this file.
            /// </summary>
            public int FragmentSize
            {
                get { return fragSize; }
            }
            /// <summary>
            /// Returns the total number of samples in each channel in this file.
            /// </summary>
            public int TotalSampleCounts
            {
                get { return totalSampleCounts; }
            }
            /// <summary>
            /// Returns the total number of channels in this file.
            /// </summary>
            public int NumChannels
            {
                get { return numChannels; }
            }
            /// <summary>
            /// Returns the experiment's interval between two consecutive traces in milliseconds.
            /// </summary>
            public double InterTraceDuration_ms
            {
                get { return interTraceDuration_ms; }
            }
            #endregion

        #region Private Methods
            /// <summary>
            /// Attempt to open and read the specified file.
            /// </summary>
            /// <returns>true if the file was opened and read successfully</returns>
            private bool LoadFile(string medParameterFilename)
            {
               FileInfo fi = new FileInfo(medParameterFilename);
               bool result = fi.Exists;

               if (result)
               {
                  using (FileStream fileStream = new FileStream(medParameterFilename,FileMode.Open,FileAccess.Read,FileShare.None))
                  {
                     using (StreamReader reader = new StreamReader(fileStream))
                     {
                        string whole = reader.ReadToEnd();
                        this.parameterFileContents  = whole.Split(new char[] {(char)13,(char)10});
                     }
                  }  // using  (filestream

               }

               return result;
            }

            /// <summary>
            /// Extract and convert the parameter values into the internal representation as defined by this object.
            /// </summary>
            private void InitializeParameters()
            {
               bool statusOk = true;
               object o = null;
               cumulativeStatusOk = true;

               #region Get basic info, useful in all files
               isMedExportFile     = false;
               isSpontaneousFile   = false;

               GetParameter(fileDateLabel, typeof (string), out o, out statusOk);
               string stringDate = statusOk?(string)o:null;
               this.cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);

               GetParameter(fileTimeLabel, typeof (string), out o, out statusOk);
               string stringTime = statusOk?(string)o:null;
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);

               GetDateTime(stringDate, stringTime, out fileDateTime, out statusOk);
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);
               Console.WriteLine(fileDateTime.ToString());

               GetParameter(gainLabel         , typeof (double), out o, out statusOk);
                 gain = statusOk?(double)o:Double.NaN;
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);

               GetParameter(amplitudeLabel    , typeof (double), out o, out statusOk);
                 amplitude = statusOk?(double)o:Double.NaN;
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);

               GetParameter(sampleFreqLabel    , typeof (double), out o, out statusOk);
                 samplingFreq_Hz = statusOk?(((double) o) * 1000.0):Double.NaN; // multiply by 1000, parameter is in kHz
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);

               GetParameter(totalSampleCountsLabel, typeof (int)   , out o, out statusOk);
                 totalSampleCounts = statusOk?(int)o:-1;
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);

               GetActiveChannelsList(activeChannelsLabel, 64, out activeChannels);
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);

               GetParameter(fragmentsLabel , typeof (int)   , out o, out statusOk);
                 fragments = statusOk?(int)o:-1;
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);

               GetParameter(fragSizeLabel  , typeof (int)   , out o, out statusOk);
                 fragSize = statusOk?(int)o:-1;
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);


               string stringDaqChannels = null;
               GetParameter(daqChannelsLabel , typeof(string)   , out o, out statusOk);
                 stringDaqChannels = statusOk?(string)o:null;
               string[] boardCounts = statusOk ? stringDaqChannels.Split(new char[]{','}) : new string[0];
                 numDaqBoards = boardCounts.Length;
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);


               GetChannelInfo(boardCounts,
                  out numChannels,
                  out numChannelsPerBoard);


               GetParameter(notesLabel     , typeof (string), out o, out statusOk);
                 notes = statusOk?(string)o:null;
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);

               GetParameter(experimentTypeLabel     , typeof (string), out o, out statusOk);
                 experimentType = statusOk?(string)o:null;
               cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);
                    if((string)o == "Spontaneous") isSpontaneousFile = true;
                    else isSpontaneousFile = false;

               GetParameter(exportFileLabel     , typeof (string), out o, out statusOk);
               if(o != null) 
                 cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);
                    if(o != null && (string) o == "TRUE") isMedExportFile = true;
                    else isMedExportFile = false;
               #endregion

               #region Handle the four combinations of Export & Exp Type
                 if(isMedExportFile && isSpontaneousFile){
                  oneShotSize = (int) Math.Round((500* (this.samplingFreq_Hz /1000)));
                  oneRecordSize = fragSize;
                 
               }
               if(isMedExportFile && !isSpontaneousFile){
                  oneShotSize = (int) Math.Round((500* (this.samplingFreq_Hz /1000)));
                  oneRecordSize = fragSize;

                  GetParameter(designSectionLabel, loopCountLabel, typeof (int), out o, out statusOk);
                  cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);
                  this.loop1Count = statusOk?(int)o:-1;

                  GetParameter(loop1SectionLabel, loop1IntervalLabel, typeof (string), out o, out statusOk);
                  GetInterTraceDuration((string)o, out interTraceDuration_ms, out statusOk);
                  cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);
               }
               
               if(!isMedExportFile && isSpontaneousFile){
                  
                  oneRecordSize = fragSize;
                 
                  GetParameter(oneShotSizeLabel, typeof (int), out o, out statusOk);
                  cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);
                  oneShotSize = statusOk?(int)o:-1;
               }
               if(!isMedExportFile && !isSpontaneousFile){
                  GetParameter(oneShotSizeLabel, typeof (int), out o, out statusOk);
                  cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);
                  oneShotSize = statusOk?(int)o:-1;

                  GetParameter(oneRecordSizeLabel, typeof (int), out o, out statusOk);
                  cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);
                  oneRecordSize = statusOk?(int)o:-1;

                  GetParameter(designSectionLabel, loopCountLabel, typeof (int), out o, out statusOk);
                  cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);
                  this.loop1Count = statusOk?(int)o:-1;

                  GetParameter(loop1SectionLabel, loop1IntervalLabel, typeof (string), out o, out statusOk);
                  GetInterTraceDuration((string)o, out interTraceDuration_ms, out statusOk);
                  cumulativeStatusOk = (cumulativeStatusOk?statusOk:false);
               }
               #endregion
            }

            /// <summary>
            /// Convert the external notation into an equivalent in milliseconds.
            /// </summary>
            /// <param name="durationString">String to be parsed.</param>
            /// <param name="interTraceDuration_ms">The desired duration, in milliseconds.</param>
            /// <param name="statusOk">true if all is OK.</param>
            private void GetInterTraceDuration(string durationString, out double interTraceDuration_ms, out bool statusOk)
            {
               interTraceDuration_ms = Double.NaN;
               statusOk = false;
               if (durationString == null || durationString.Length != 12 || durationString[2] != ':' || durationString[5] != ':' || durationString[8] != ':')
               {
                  return;
               }
               string tempTS = durationString.Substring(0, durationString.LastIndexOf(':'));
               TimeSpan ts;
               statusOk = TimeSpan.TryParse(tempTS, out ts);
               interTraceDuration_ms = Convert.ToDouble(((ts.Days*24 + ts.Hours)*60 + ts.Minutes)*60*1000 + ts.Seconds*1000);
            }
            /// <summary>
            /// Obtain the parameter, and convert it to the equivalent object value.
            /// </summary>
            /// <param name="parameterName">Parameter name to be found in the file.</param>
            /// <param name="varType">Target type to which the parameter must be converted.</param>
            /// <param name="result">Reference to the converted value.</param>
            /// <param name="resultIsOk">true if the conversion was successful.</param>
            private void GetParameter(string parameterName, Type varType, out object result, out bool resultIsOk)
            {
               string parameterValue = GetParameterValue(parameterName);
               GetParameterCommon(parameterValue, varType, out result, out resultIsOk);
            }
            /// <summary>
            /// Obtain the parameter, and convert it to the equivalent object value.  The first param value found in a section
            /// that names that parameter will be used (and that may not always be what you intend!)
            /// </summary>
            /// <param name="sectionName">Section after which the parameter is searched.</param>
            /// <param name="parameterName">Parameter name to be found in the file.</param>
            /// <param name="varType">Target type to which the parameter must be converted.</param>
            /// <param name="result">Reference to the converted value.</param>
            /// <param name="resultIsOk">true if the conversion was successful.</param>
            private void GetParameter(string sectionName, string parameterName, Type varType, out object result, out bool resultIsOk)
            {
               string parameterValue = GetParameterValue(sectionName, parameterName);
               GetParameterCommon(parameterValue, varType, out result, out resultIsOk);
            }
            /// <summary>
            /// Obtain a parameter from the file.  
            /// </summary>
            /// <param name="parameterName"> If parameterValue == null, the parameter name was not found.</param>
            private string GetParameterValue(string parameterName)
            {
               string parameterValue = null;
               bool found = false;
               for (int i = 0; i < parameterFileContents.Length && found == false; i++)
               {
                  if (parameterFileContents[i].StartsWith(parameterName))
                  {
                     found = true;
                     parameterValue = parameterFileContents[i].Substring(parameterName.Length + 1);
                  }
               }
               return parameterValue;
            }
            /// <summary>
            /// Obtain a parameter from the file.  The first matching parameter name encountered in the specified section
            /// will be used.
            /// </summary>
            /// <param name="sectionName">Section after which the parameter is searched.</param>
            /// <param name="parameterName"> If parameterValue == null, the parameter name was not found.</param>
            private string GetParameterValue(string sectionName, string parameterName)
            {
               string parameterValue = null;
               bool sectionFound   = false;
               bool parameterFound = false;
               for (int i = 0; i < parameterFileContents.Length && parameterFound == false; i++)
               {
                  if(!sectionFound)
                  {
                     if(parameterFileContents[i].StartsWith(sectionName))
                     {
                        sectionFound = true;
                     }
                  }
                  else // section found
                  if (parameterFileContents[i].StartsWith(parameterName))
                  {
                     parameterFound = true;
                     parameterValue = parameterFileContents[i].Substring(parameterName.Length + 1);
                  }
               }
               return parameterValue;
            }
            /// <summary>
            /// Convert the Active Channels List (a string) into the appropriate bool array of channel
            /// availabilities.
            /// </summary>
            /// <param name="parameterName">Label of the list in the file; the list holds 0s and 1s.</param>
            /// <param name="numChannels">The number of channels expected in the array.</param>
            /// <param name="activeChannels">The resulting channel availabilities.</param>
            private void GetActiveChannelsList(string parameterName, int numChannels, out bool[] activeChannels)
            {
               activeChannels = new bool[numChannels];

               try
               {
                  string channelString = null;
                  bool found = false;
                  for (int i = 0; i < parameterFileContents.Length && found == false; i++)
                  {
                     if (parameterFileContents[i].StartsWith(parameterName))
                     {
                        found = true;
                        channelString = parameterFileContents[i].Substring("A/D Channels".Length + 1);
                     }
                  }

                  string[] activeChannelStrings =  channelString.Split(new char[] { ',' });
                  for (int i = 0; i < activeChannelStrings.Length; i++)
                  {
                     int activeSetting = Convert.ToInt32(activeChannelStrings[i]);
                     if (activeSetting > 0)
                     {
                        activeChannels[i] = true;
                     }
                     else
                     {
                        activeChannels[i] = false;
                     }
                  }
               }
               catch (Exception ex)
               {
                  Console.WriteLine( "Replay node: Problem with active channels list in Conductor data file." + ex.Message );
                  for (int i = 0; i < numChannels; i++)
                  {
                     activeChannels[i] = true;
                  }

               }
            }

            /// <summary>
            /// Do the parameter conversion common to all flavors.
            /// </summary>
            /// <param name="parameterValue">File par string, to be converted.</param>
            /// <param name="varType">Target output data type.</param>
            /// <param name="result">Object in which to return the converted value.</param>
            /// <param name="resultIsOk">true if the conversion was OK.</param>
            private void GetParameterCommon(string parameterValue, Type varType, out object result, out bool resultIsOk)
            {
               result = null;
               resultIsOk = false;
               if(parameterValue == null) return;

               try
               {
                  if (varType == typeof (int))
                  {
                     result = Convert.ToInt32(parameterValue);
                     resultIsOk = true;
                  }
                  else if (varType == typeof (double))
                  {
                     double doubleValue;
                     resultIsOk = Double.TryParse(parameterValue, out doubleValue); // static version works independent of instantiation
                     result = resultIsOk?doubleValue:Double.NaN;
                  }
                  else if (varType == typeof (string))
                  {
                     result = parameterValue;
                     resultIsOk = true;
                  }
               }
               catch (Exception exe)
               {
                  result = null;
                  resultIsOk = false;
                  Console.WriteLine("ex type is {0}", exe.GetType().ToString());
               }
            }
            /// <summary>
            /// Determine the total number of channels and the number of channels per board.
            /// </summary>
            /// <param name="boardCounts">Channel counts per board, as read from the file.</param>
            /// <param name="totalNumChannels">Total number of channels.</param>
            /// <param name="numChannelsPerBoard">Number of channels per board.</param>
            private void GetChannelInfo(string[] boardCounts, out int totalNumChannels, out int numChannelsPerBoard)
            {
                totalNumChannels = 0;
                numChannelsPerBoard = 0;

                try
                {
                    totalNumChannels    = 32 + 32;
                    numChannelsPerBoard = 32;
               
                }
                catch (Exception)
                {
                    Console.WriteLine("Bad conversion of channels per board");
                }
            }

            /// <summary>
            /// Combine the date and time strings from the file into a DateTime.
            /// </summary>
            /// <param name="stringDate">Date as read from the file.</param>
            /// <param name="stringTime">Time as read from the file.</param>
            /// <param name="dateTime">The combined date and time.</param>
            /// <param name="statusOk">true if the conversion was OK.</param>
            private void GetDateTime(string stringDate, string stringTime, out DateTime dateTime, out bool statusOk)
            {
               dateTime = DateTime.MaxValue;
               statusOk = false;
               if (stringDate == null || stringTime == null) return;

               statusOk = DateTime.TryParse(stringDate + " " + stringTime, out dateTime);

            }

            /// <summary>
            /// Write all parameters to the console.
            /// </summary>
            private void DumpParameters()
            {
                Console.WriteLine("OneShotSize={0}", this.oneShotSize);
                Console.WriteLine("NumDaqBoards={0}", this.numDaqBoards);
                Console.WriteLine("Gain={0}", this.gain);
                Console.WriteLine("Amplitude={0}", this.amplitude);
                Console.WriteLine("OneRecordSize={0}", this.oneRecordSize);
                Console.WriteLine("SampleFreq={0}", this.samplingFreq_Hz);
                Console.WriteLine("Fragments={0}", this.fragments);
                Console.WriteLine("FragSize={0}", this.fragSize);
                Console.WriteLine("TotalSampleCounts={0}", this.totalSampleCounts);
                Console.WriteLine("NumLoop1={0}", this.loop1Count);
                Console.WriteLine("Loop1Interval={0}", this.interTraceDuration_ms);
                Console.WriteLine("Notes={0}", this.notes);
            }
        #endregion
    }
#endregion

}
