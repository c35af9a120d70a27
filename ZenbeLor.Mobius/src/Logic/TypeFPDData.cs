using System;
using System.Globalization;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Class to hold final processed cardio data (ventricular pressure,  atrial pressure, lv volume, etc.)
    /// </summary>
    public class TypeFPDData : ITypeSaveAsciiData
    {
        #region Constants

        private const string fileFormatVersionNumber = "20130701";
        private const int beatMeasuresCount = 4;

        #endregion

        #region Properties

        /// <summary>
        /// The cardio data instance.
        /// </summary>
        public FPDData Data
        {
            get { return data; }
        }

        /// <summary>
        /// Euler algorithm related stuff:
        /// the time in milliseconds of the new data instance.
        /// </summary>
        public double Time_ms
        {
            get { return time_ms; }
        }
        
        /// <summary>
        /// True if at least one setting is dirty for this session.
        /// </summary>
        public bool SettingsDirty
        {
            get { return settingsDirty; }
        }

        /// <summary>
        /// Prefix of the file to create for saving the data.
        /// </summary>
        public string FileNamePrefix
        {
            get { return fileNamePrefix; }
        }

        public DateTime SessionStartTime
        {
            get { return sessionStartTime; }
        }

        #endregion


        /// <summary>
        /// Constructor. Deep-clones the FPDData instance.
        /// </summary>
        /// <param name="fpdData"></param>
        /// <param name="activeChannels"></param>
        /// <param name="sessionStartTime"></param>
        /// <param name="fileNamePrefix"></param>
        /// <param name="settingsDirty"></param>
        public TypeFPDData(FPDData fpdData, bool[] activeChannels, DateTime sessionStartTime, string fileNamePrefix,
                              bool settingsDirty)
        {
            this.data = fpdData == null ? null : (FPDData)fpdData.Clone();
            this.activeChannels = (bool[])activeChannels.Clone();
            this.sessionStartTime = sessionStartTime;
            this.fileNamePrefix = fileNamePrefix;
            this.settingsDirty = settingsDirty;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="typeFpdData">instance to copy</param>
        public TypeFPDData(TypeFPDData typeFpdData)
        {
            this.data = typeFpdData.Data == null ? null : (FPDData)typeFpdData.Data.Clone();
            this.activeChannels = (bool[])typeFpdData.activeChannels.Clone();
            this.sessionStartTime = typeFpdData.sessionStartTime;
            this.fileNamePrefix = typeFpdData.fileNamePrefix;
            this.settingsDirty = typeFpdData.settingsDirty;
        }
        
        #region Public methods

        /// <summary>
        /// Saves data as CSV to custom FileStream. The header is saved if this is the first block
        /// in this file.
        /// </summary>
        /// <param name="stream">Ascii FileStream to write to.</param>
        /// <param name="firstBlockInTheFile">True if this is the first block to be saved in this file, 
        /// false otherwise</param>
        public void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile, string measureName, double[] values)
        {
            if (stream == null || data == null) { return; }

            StreamWriter writer = new StreamWriter(stream);
            writer.NewLine = "\n";
            if (firstBlockInTheFile)
            {
                stream.SetLength(0);
                SaveAsciiHeaderToStreamShort(writer, measureName);
            }

            writer.Write(string.Format(CultureInfo.InvariantCulture, "{0:#.000},", Math.Round(data.TimeStamp_mins, 3)));

            for (int c = 0; c < values.Length; c++)
            {
                if (activeChannels[c])
                {
                    writer.Write(string.Format(CultureInfo.InvariantCulture, "{0:#.000},", Math.Round(values[c], 3)));
                }
            }
            writer.Write("\n");
            writer.Flush();
        }

        /// <summary>
        /// Saves data as CSV to custom FileStream. The header is saved if this is the first block
        /// in this file.
        /// </summary>
        /// <param name="stream">Ascii FileStream to write to.</param>
        /// <param name="firstBlockInTheFile">True if this is the first block to be saved in this file, 
        /// false otherwise</param>
        public void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile, string measureName, double[] values0, double[] values1, double[] values2, double[] values3)
        {
            if (stream == null || data == null)
            {
                PDebug.Tag("Null value.");
                return;
            }

            StreamWriter writer = new StreamWriter(stream);
            writer.NewLine = "\n";
            if (firstBlockInTheFile)
            {
                stream.SetLength(0);
                SaveAsciiHeaderToStream(writer,measureName);
            }

            writer.Write(string.Format(CultureInfo.InvariantCulture, "{0:#.000},", Math.Round(data.TimeStamp_mins, 3)));

            for (int c = 0; c < values1.Length; c++)
            {
                if (activeChannels[c])
                {
                    writer.Write(string.Format(CultureInfo.InvariantCulture, "{0:#.000},{1:#.000},{2:#.000},{3:#.000},", Math.Round(values0[c], 3), Math.Round(values1[c], 3), Math.Round(values2[c], 3), Math.Round(values3[c], 3)));
                }
            }
            writer.Write("\n");
            writer.Flush();
        }

        /// <summary>
        /// Writes a header with settings info etc.
        /// </summary>
        /// <param name="sw"></param>
        private void SaveAsciiHeaderToStream(StreamWriter sw, string measureName)
        {
            sw.WriteLine("File Format Version, " + fileFormatVersionNumber);
            sw.WriteLine("Session Start Time," + sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
            sw.Write("\n");
            sw.Write("," + measureName + "\n");

            sw.Write(",");
            for (int c = 0; c < data.NumChannels; c++)
            {
                if (activeChannels[c])
                {
                    sw.Write("channel {0}, ", c + 1);
                    for (int i = 0; i < beatMeasuresCount - 1; i++)
                    {
                        sw.Write(",");
                    }
                }
            }
            sw.Write("\n");
            sw.Write("Time (min),");
            for (int c = 0; c < data.NumChannels; c++)
            {
                if (activeChannels[c]) { sw.Write("Ave, SD, CV, STV,"); }
            }
            sw.Write("\n");

            sw.Flush();
        }

        /// <summary>
        /// Writes a header with settings info etc.
        /// </summary>
        /// <param name="sw"></param>
        private void SaveAsciiHeaderToStreamShort(StreamWriter sw, string measureName)
        {
            sw.WriteLine("File Format Version, " + fileFormatVersionNumber);
            sw.WriteLine("Session Start Time," + sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
            sw.Write("\n");
            sw.Write("," + measureName + "\n");

            sw.Write(",");
            for (int c = 0; c < data.NumChannels; c++)
            {
                if (activeChannels[c])
                {
                    sw.Write("channel {0}, ", c + 1);
                }
            }
            sw.Write("\n");
            sw.Write("Time (min),");
            for (int c = 0; c < data.NumChannels; c++)
            {
                if (activeChannels[c]) { sw.Write("Rate,"); }
            }
            sw.Write("\n");

            sw.Flush();
        }


        public void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile)
        {
        }
        #endregion Ascii (CSV) implementation

        /// <summary>
        /// Gets the cardio data as a string
        /// </summary>
        public string GetDataAsString(bool firstBlockInTheFile)
        {
            return null;
        }

        #region Private stuff

        /// <summary>
        /// The data.
        /// </summary>
        private FPDData data;

        /// <summary>
        /// True if an ADC channel is active this data instance
        /// </summary>
        private bool[] activeChannels;

        /// <summary>
        /// The start time of the session.
        /// Carried across copy constructors so that every copy has the same time.
        /// </summary>
        private readonly DateTime sessionStartTime = DateTime.MinValue;

        /// <summary>
        /// The prefix of the file name to write to.
        /// </summary>
        private readonly string fileNamePrefix;

        /// <summary>
        /// True if at least one setting is dirty for this session.
        /// </summary>
        private bool settingsDirty;

        #region Euler algorithm related stuff

        /// <summary>
        /// The time in ms of the data
        /// </summary>
        private double time_ms;

        #endregion //  Euler algorithm related stuff

        #endregion Private stuff
    }
}
