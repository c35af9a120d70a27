/*
 * Takes each incoming data packet as text, stores that text in its settings for display, and then
 * tells its UI to refresh. It also manages an output file stream under its own lock: stop, exit
 * and start-from-stop close and clear the stream, and OpenOutputFile opens a .csv file under the
 * protocol's base directory. Settings reads, writes and text updates all share ssLock.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	public class DisplayResultsTableNode : BaseConsumerNode
	{
		#region Members
		private FileStream stream;
		private string openFileName;
		private object openFileLock = new object();

		public object ssLock = new object();
		#endregion

		#region Accessors
		public DisplayResultsTableSettings settings = new DisplayResultsTableSettings();
		#endregion
		
		#region Methods
		public DisplayResultsTableNode(Node node, Protocol protocol)
			: base(node, protocol)
		{ }

		public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
		{
			if (dpea == null)
            {
                return;
            }

            try
            {
                lock (ssLock)
                {
                    // The packet's data must implement ITypeSaveAsciiData or the cast throws; the
                    // UI refresh runs after the lock is released.
                    settings.TableText = ((ITypeSaveAsciiData)dpea.Data).GetDataAsString(false);
                }
                iNodeUi.SetSettings();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new exception whose message is the original stack
                // trace.
                throw new Exception(ex.StackTrace);
            }
        }

		protected override void CleanupOnStop()
		{
		   ReleaseFileResources();
        }

		protected override void CleanupOnExit()
		{
		  ReleaseFileResources();
        }

		public override string InitOnStartFromStop()
		{
			ReleaseFileResources();

			return null;
		}

		public override string InitOnRecordFromStop()
		{
			InitOnStartFromStop();
			return null;
		}

		private void ReleaseFileResources()
		{
			lock (openFileLock)
			{
				// Closing and clearing under openFileLock means repeated calls do nothing once the
				// stream is null.
				if (null != stream) stream.Close();
				stream = null;
			}
		}

		private void OpenOutputFile(DisplayResultsTableSettings snapshotSettings, DateTime sessionStartTime, string fileNamePrefix, object data)
		{
			// Data types not listed below leave the type label empty in the generated name.
			string exptype = string.Empty;
			if (data is TypeEPAverages)
			{
				exptype = "ep averages data";
			}
			else if (data is TypeCumulativeSpikeFrequencyData)
			{
				exptype = "spike freqs data";
			}
			else if (data is TypeCumulativeEPMeasuresData)
			{
				exptype = "ep measures data";
			}

			lock (openFileLock)
			{
				try
				{
					string fileName =
						StringAids.GenerateFileName(
							protocol.settings.BaseDirectory + @"\" + fileNamePrefix,
							protocol.settings.WorkflowBaseName,
							node.Name,
							StringAids.GetIDNumber(node.Id),
							node.CustomName,
							protocol.settings.OutputVersion.ToString(),
							exptype,
							snapshotSettings.Filename,
							"csv");

					// FileMode.Create overwrites an existing file, and FileShare.None blocks other
					// opens while the stream is held.
					stream = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
                    
                }
				catch (Exception)
				{
					string exceptionString = "Failed to open file: " + snapshotSettings.Filename;
					PDebug.Tag(this, exceptionString);
					stream = null;
					// On failure the stream stays null and the error is reported through FireError
					// rather than thrown.
					FireError(exceptionString);
				}
			}
		}

		public override void ReadSettingsFromXml(XmlTextReader tr)
		{
			lock (this.ssLock)
			{
				settings.ReadFromXml(tr);
			}
		}

		public override void SaveSettingsToStream(StreamWriter sw)
		{
			lock (this.ssLock)
			{
				settings.SaveToStream(sw);
			}
		}
		#endregion
	}
}
