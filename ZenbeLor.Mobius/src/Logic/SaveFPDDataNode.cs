/*
 * Writes incoming FPD measure packets to CSV files, with one lazily opened stream per enabled
 * measure: beat rate, first peak, FPD and corrected FPD. Each packet is processed against a
 * snapshot of the settings taken under ssLock. Nothing is written while protocol output is
 * disabled. A change of the configured file name closes every open stream, so the next packets
 * open new files. All stream creation, writes and closing happen under openFileLock. The stop,
 * exit and restart hooks all release the files, and the XML methods read and save the settings
 * under ssLock.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using NationalInstruments;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// FPD data writer node.
    /// Writes the incoming FPD measures out to disk as csv files, one file per enabled measure.
    /// </summary>
    public class SaveFPDDataNode : BaseConsumerNode
    {
        /// <summary>
        /// The file name used for the currently open streams. Its initial value is null, so the
        /// first packet with a non-null Filename runs ReleaseFileResources and records the name.
        /// </summary>
        private string fileNameModifier;
        private FileStream streamBeatRate;
        /// <summary>
        /// Each stream stays null until a packet arrives with its measure enabled. Each is reset to
        /// null by ReleaseFileResources.
        /// </summary>
        private FileStream streamFirstPeak;
        private FileStream streamFPD;
        private FileStream streamCFPD;

        /// <summary>
        /// Guards the output streams.
        /// </summary>
        private object openFileLock = new object();
        /// <summary>
        /// Public, so any access from other threads must take ssLock, as this class does when
        /// cloning, reading and saving.
        /// </summary>
        public SaveFPDDataSettings settings = new SaveFPDDataSettings();
        public object ssLock = new object();


        public SaveFPDDataNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
        }

        /// <summary>
        /// Data to write out to disk.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dpea"></param>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // A null packet is ignored and opens no file.
            if (dpea == null)
                return;

            // Make a copy of our settings that we can refer to. The consumer thread deep copies the
            // incoming packet so it is safe and private to the consumer thread.
           SaveFPDDataSettings settingsCopy;
            // The snapshot fixes which measures and which file name apply to this packet, even if
            // the settings are edited on another thread while it is being written.
            lock (this.ssLock)
            {
                settingsCopy = (SaveFPDDataSettings) this.settings.Clone();
            }

            // With output disabled the method returns before touching any stream. Streams that are
            // already open stay open until a release.
            lock (protocol.settings)
            {
                if (!protocol.settings.OutputEnabled)
                    return;
            }

            // Save trace config
            if (settingsCopy.Filename != fileNameModifier)
            {
                // Invalidate the stream and the writer because there is a new modifier (file name)
                ReleaseFileResources();
                // For example, if Filename changes from "runA" to "runB", all four streams close,
                // and each enabled measure opens a new file whose name contains runB on its next
                // write.
                fileNameModifier = settingsCopy.Filename;
            }

            // Check for output file
            if (settingsCopy.EnabledFileTypes.BeatAve)
            {
                // firstUse is true only for the packet that opened the stream, and it is passed to
                // SaveAsciiToStream so that call can tell a new file from an append.
                bool firstUse;
                lock (this.openFileLock)
                {
                    firstUse = false;
                    if (this.streamBeatRate == null)
                    {
                        // The packet data is cast to ITypeSaveAsciiData for the session start time
                        // and prefix, then to TypeFPDData for the values. The beat-rate file gets
                        // the average, SD, CV and STV arrays.
                        this.streamBeatRate = this.OpenOutputFile(fileNameModifier, (dpea.Data as ITypeSaveAsciiData).SessionStartTime, (dpea.Data as ITypeSaveAsciiData).FileNamePrefix, dpea.Data, "BeatRate");
                        firstUse = true;
                    }
                    // A failed open returns from the whole method, so the measures after this one
                    // are skipped for this packet. The next packet tries to open the file again
                    // because the stream is still null.
                    if (this.streamBeatRate == null)
                    {
                        PDebug.Tag("Problem opening stream.");
                        return;
                    }
                    (dpea.Data as TypeFPDData).SaveAsciiToStream(streamBeatRate, firstUse, "Beat Rate (beats/min)", (dpea.Data as TypeFPDData).Data.BeatsPerMinAverages, (dpea.Data as TypeFPDData).Data.BeatsPerMinSD,
                                                                    (dpea.Data as TypeFPDData).Data.BeatsPerMinCV, (dpea.Data as TypeFPDData).Data.BeatsPerMinSTV);
                }
            }
            
             // Check for output file
            if (settingsCopy.EnabledFileTypes.FirstPeakAve)
            {
                // Same open-or-append pattern for the first-peak amplitude file, in µV, using its
                // own stream.
                bool firstUse;
                lock (this.openFileLock)
                {
                    firstUse = false;
                    if (this.streamFirstPeak == null)
                    {
                        this.streamFirstPeak = this.OpenOutputFile(fileNameModifier, (dpea.Data as ITypeSaveAsciiData).SessionStartTime, (dpea.Data as ITypeSaveAsciiData).FileNamePrefix, dpea.Data, "FirstPeak");
                        firstUse = true;
                    }
                    if (this.streamFirstPeak == null)
                    {
                        PDebug.Tag("Problem opening stream.");
                        return;
                    }
                    (dpea.Data as TypeFPDData).SaveAsciiToStream(streamFirstPeak, firstUse, "First Peak Amplitude (uV)", (dpea.Data as TypeFPDData).Data.FirstPeakAverage_uV, (dpea.Data as TypeFPDData).Data.FirstPeakSD_uV,
                                                            (dpea.Data as TypeFPDData).Data.FirstPeakCV, (dpea.Data as TypeFPDData).Data.FirstPeakSTV_uV);
                }
            }

             // Check for output file
            if (settingsCopy.EnabledFileTypes.FPDAve)
            {
                // Same pattern for the field potential duration file in ms.
                bool firstUse;
                lock (this.openFileLock)
                {
                    firstUse = false;
                    if (this.streamFPD == null)
                    {
                        this.streamFPD = this.OpenOutputFile(fileNameModifier, (dpea.Data as ITypeSaveAsciiData).SessionStartTime, (dpea.Data as ITypeSaveAsciiData).FileNamePrefix, dpea.Data, "FPD");
                        firstUse = true;
                    }
                    if (this.streamFPD == null)
                    {
                        PDebug.Tag("Problem opening stream.");
                        return;
                    }
                    (dpea.Data as TypeFPDData).SaveAsciiToStream(streamFPD, firstUse, "Field Potential Duration (ms)", (dpea.Data as TypeFPDData).Data.FpdAverage_ms, (dpea.Data as TypeFPDData).Data.FpdSD_ms,
                                                                 (dpea.Data as TypeFPDData).Data.FpdCV_ms, (dpea.Data as TypeFPDData).Data.FpdSTV_ms);
                }
            }
                
            // Check for output file
            if (settingsCopy.EnabledFileTypes.CFPDAve)
            {
                // Same pattern for the corrected FPD file in ms. It is the last measure, so a
                // failed open here skips nothing else.
                bool firstUse;
                lock (this.openFileLock)
                {
                    firstUse = false;
                    if (this.streamCFPD == null)
                    {
                        this.streamCFPD = this.OpenOutputFile(fileNameModifier, (dpea.Data as ITypeSaveAsciiData).SessionStartTime, (dpea.Data as ITypeSaveAsciiData).FileNamePrefix, dpea.Data, "CFPD");
                        firstUse = true;
                    }
                    if (this.streamCFPD == null)
                    {
                        PDebug.Tag("Problem opening stream.");
                        return;
                    }
                    (dpea.Data as TypeFPDData).SaveAsciiToStream(streamCFPD, firstUse, "Corrected Field Potential Duration (ms)", (dpea.Data as TypeFPDData).Data.CfpdAverage_ms, (dpea.Data as TypeFPDData).Data.CfpdSD_ms,
                                                                  (dpea.Data as TypeFPDData).Data.CfpdCV_ms, (dpea.Data as TypeFPDData).Data.CfpdSTV_ms);
                }
            }
        }

        /// <summary>
        /// Closes every output file when the node is stopped.
        /// </summary>
        protected override void CleanupOnStop()
        {
            // This node was likely stopped mid-write so it is invalid. Hose everything!
            ReleaseFileResources();
        }

        protected override void CleanupOnExit()
        {
            // This node is terminating mid-writing so the file will almost surely be incompletely written.
            ReleaseFileResources();
        }

        /// <summary>
        /// Closes any files left from the previous run so the new run opens fresh ones, and returns
        /// null to signal no error.
        /// </summary>
        public override string InitOnStartFromStop()
        {
            // In this case the protocol we were running was stopped intentionally. The previous protocol 
            // has ended so release any open output files.
            ReleaseFileResources();
            return null;
        }

        /// <summary>
        /// Reuses the start-from-stop reset and ignores its return value, which is always null.
        /// </summary>
        public override string InitOnRecordFromStop()
        {
            // First make sure we reinitialize everything for a new run.
            InitOnStartFromStop();

            // No error
            return null;
        }

        /// <summary>
        /// Closes and flushes the associated stream and sets the file to null for all file resources.
        /// </summary>
        private void ReleaseFileResources()
        {
            // Takes the same lock as the writes, so a close waits for any write in progress.
            // Setting each stream to null makes the next packet reopen it.
            lock (this.openFileLock)
            {
                if (this.streamBeatRate != null)
                {
                    this.streamBeatRate.Close();
                    this.streamBeatRate = null;
                }
                if (this.streamFirstPeak != null)
                {
                    this.streamFirstPeak.Close();
                    this.streamFirstPeak = null;
                }
                if (this.streamFPD != null)
                {
                    this.streamFPD.Close();
                    this.streamFPD = null;
                }
                if (this.streamCFPD != null)
                {
                    this.streamCFPD.Close();
                    this.streamCFPD = null;
                }
            }  
        }

        /// <summary>
        /// Builds the file type into the name modifier. An empty modifier gives just "FPD", and
        /// "runA" gives "FPD+runA". It then asks StringAids.GenerateFileName for a .csv path under
        /// the protocol's base directory and returns the opened stream, or null on any failure.
        /// </summary>
        private FileStream OpenOutputFile(string fileNameModifier, DateTime sessionStartTime, string fileNamePrefix,  object data, string fileType)
        {
            FileStream dataStream = null;
            string fileNameOut = null;
            string typeAppend = string.Empty;
            // typeAppend is "fpd data" only for TypeFPDData packets, and empty otherwise.
            if(data is TypeFPDData)
            {
                typeAppend = "fpd data";
            }
            
            // Callers already hold openFileLock. C# lock is re-entrant on the same thread, so
            // taking it again here does not block.
            lock (this.openFileLock)
            {
                if (string.IsNullOrEmpty(fileNameModifier))
                {
                    fileNameModifier = fileType;
                }
                else
                {
                    fileNameModifier = fileType + "+" + fileNameModifier;
                }
                
                try
                {
                    fileNameOut = StringAids.GenerateFileName(protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + fileNamePrefix, protocol.settings.WorkflowBaseName, node.Name,
                                                                    StringAids.GetIDNumber(node.Id), node.CustomName, protocol.settings.OutputVersion.ToString(), typeAppend, fileNameModifier, "csv");
                    // FileMode.Create truncates any existing file with the same name, and
                    // FileShare.None blocks other opens while the stream is held.
                    dataStream = File.Open(fileNameOut, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception)
                {
                    // If GenerateFileName threw, fileNameOut is still null and the message ends
                    // without a name. The error is logged and also raised through FireError.
                    string errOut = "Failed to open file: " + fileNameOut;
                    PDebug.Tag(this, errOut);
                    dataStream = null;
                    this.FireError(errOut);
                }
            }
            return dataStream;
        }
        
        /// <summary>
        /// Refreshes settings from the protocol.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            // Holds ssLock so a packet cannot clone the settings while they are half-loaded.
            lock (this.ssLock)
            {
                this.settings.ReadFromXml(tr);
            }
        }

        /// <summary>
        /// Stores settings in the protocol.
        /// </summary>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            // Holds ssLock so the saved block reflects one consistent settings state.
            lock (this.ssLock)
            {
                this.settings.SaveToStream(sw);
            }
        }

    }
}
