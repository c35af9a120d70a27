using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic {
	/// <summary>
	/// Encapsulates both the EPAverages data and the ComputeEPAveragesSettings
	/// in an object that can be collected by the DataPacketEventArgs
	/// class. Also make it cloneable to the DataPacketEventArgs. So this TypeEPAverages class
	/// will be transferred through DataPacketEventArgs
	/// </summary>
	public class TypeEPAverages : ITypeSaveAsciiData {
		public enum EPAveragesStorageFormat {
			NONE,
			EPS,
			CLUSTERS
		};
		private const string fileFormatVersionNumber1 = "20080212";
		private const string fileFormatVersionNumber2 = "20090613";
		private EPAverages data; 
		private readonly System.DateTime sessionStartTime;
		private readonly string fileNamePrefix;
		private ComputeEPAveragesSettings settingsSnapshot;
		private EPAveragesStorageFormat storageFormat;
	
		public TypeEPAverages(EPAverages data, System.DateTime sessionStartTime, string fileNamePrefix, ComputeEPAveragesSettings settingsSnapshot, EPAveragesStorageFormat storageFormat) {
			this.data = data == null? null:(EPAverages)data.Clone();
			this.sessionStartTime = sessionStartTime;
			this.fileNamePrefix = fileNamePrefix;
			this.settingsSnapshot = settingsSnapshot;
			this.storageFormat = storageFormat;
		}

		public object Clone(TypeEPAverages type) {
			EPAverages newData = type.Data == null? null:(EPAverages)type.Data.Clone();
			return new TypeEPAverages(newData, type.sessionStartTime, type.fileNamePrefix, type.SettingsSnapshot, this.storageFormat);
		}

		public ComputeEPAveragesSettings SettingsSnapshot {
			get{return settingsSnapshot;}
		}
		public string FileNamePrefix {
			get {return fileNamePrefix;}
		}
		public System.DateTime SessionStartTime {
			get {return sessionStartTime;}
		}
		public EPAverages Data {
			get {return data;}
		}

      public void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile) {
			if (storageFormat == EPAveragesStorageFormat.CLUSTERS) {
				SaveAsciiToStreamByChannel(stream, firstBlockInTheFile);
			} else {
				SaveAsciiToStreamByMeasure(stream, firstBlockInTheFile);
			}
      }

		/// <summary>
		/// Returns the data as a string, used for saving to the clipboard.
		/// </summary>
		/// <param name="firstBlockInTheFile"></param>
		/// <returns></returns>
		public string GetDataAsString(bool firstBlockInTheFile) {
			return this.SaveToString(firstBlockInTheFile);
		}

		/// <summary>
		/// Basically the same as the function 'SaveAsciiToStreamByMeasure(...)'
		/// except that SaveToString returns the data as a string with
		/// fixed-width columns.
		/// Saving to clipboard will call this function.
		/// </summary>
		/// <param name="firstBlockInTheFile"></param>
		/// <returns></returns>
		public string SaveToString(bool firstBlockInTheFile) {

			string retVal = string.Empty;

			if (data == null) {
				return retVal;
			}

			// channels may hold different numbers of measures (one per cluster); the longest list names the rows
			string[] measureNames = settingsSnapshot.MeasureNames[0];
			foreach (string[] names in settingsSnapshot.MeasureNames)
				if (names.Length > measureNames.Length) measureNames = names;
			int totalMeasures = measureNames.Length;
			System.IO.StringWriter writer = new System.IO.StringWriter();
			writer.NewLine = "\n";
			writer.WriteLine("Recording Date: "
				+ sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
			writer.Flush();
			// Loop through all measurments
			for(int measure=0; measure<totalMeasures; measure++) {
				writer.Write("\n");
				writer.Write(measureNames[measure]);
				writer.Write("\n{0,-30}","Phase");
				// gen headers of the table
				for(int chan=0; chan<settingsSnapshot.NumChannels; chan++) {
					int chanNumber = chan+1;
					if(settingsSnapshot.ActiveChannels != null 
						&& settingsSnapshot.ActiveChannels[chan]==true) {
						writer.Write("{0,-10}","ch" + chanNumber);
						writer.Write("{0,-10}","+/-sd");
					}
				}
				writer.Write("\n");
				for(int phase=0; phase<settingsSnapshot.NumPhases; phase++) {
					writer.Write("{0,-30}",settingsSnapshot.PhaseNames[phase]);
					for(int chan=0; chan<settingsSnapshot.NumChannels; chan++) {
						if(settingsSnapshot.ActiveChannels != null 
							&& settingsSnapshot.ActiveChannels[chan]==true) {
							// the average data
							if (measure < data.EPAveragesData[chan].Length && !Double.IsNaN(data.EPAveragesData[chan][measure][phase])) {
								writer.Write(String.Format("{0,-10:0.000}", data.EPAveragesData[chan][measure][phase]));
							} else {
								writer.Write(String.Format("{0,-10:0.000}", " "));
							}
							// the sd/adjusted sd (the adjusted std dev is an output type that does not generate an std deviation)
							if (measure < data.EPStdDevsData[chan].Length && !Double.IsNaN(data.EPStdDevsData[chan][measure][phase])) {
								writer.Write(String.Format("{0,-10:0.000}",data.EPStdDevsData[chan][measure][phase]));
							} else {
								writer.Write(String.Format("{0,-10:0.000}", " "));
							}
						}
					} // end for(int chan=0; chan<settingsSnapshot.NumChannels; chan++)
					writer.Write("\n");
				} // end for(int phase=0; phase<settingsSnapshot.NumPhases; phase++)
				writer.Write("\n");
			} // end for(int measure=0; measure<totalMeasures; measure++)
			writer.Flush();
			retVal = writer.ToString();
			return retVal;
		}


		/// <summary>
		/// Save data by sorting the averages and standard deviations according
		/// to measure name. Basically measure names are categories of the data.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="firstBlockInTheFile"></param>
		public void SaveAsciiToStreamByMeasure(FileStream stream, bool firstBlockInTheFile) {
			
			if(stream==null || data == null) {
				return ;
			}
			// the outter-most loop is going to count the measurment
			int totalMeasures = settingsSnapshot.MeasureNames[0].Length;
			stream.SetLength(0);
			StreamWriter writer = new StreamWriter(stream);
			writer.NewLine = "\n";
			writer.WriteLine("File Format Version:, " + fileFormatVersionNumber2);
			writer.WriteLine("Recording Date:, "
				+ sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
			writer.Flush();
			// Loop through all measurments
			for(int measure=0; measure<totalMeasures; measure++) {
				writer.Write("\n" + settingsSnapshot.MeasureNames[0][measure] + "\n");
				writer.Write("Phase, ");
				// gen headers of the table
				for(int chan=0; chan<settingsSnapshot.NumChannels; chan++) {
					int chanNumber = chan+1;
					if(settingsSnapshot.ActiveChannels != null 
						&& settingsSnapshot.ActiveChannels[chan]==true) {
						writer.Write("ch" + chanNumber + ", +/-sd, ");
					}
				}
				writer.Write("\n");
				for(int phase=0; phase<settingsSnapshot.NumPhases; phase++) {
					writer.Write(settingsSnapshot.PhaseNames[phase] + ", ");
					for(int chan=0; chan<settingsSnapshot.NumChannels; chan++) {
						if(settingsSnapshot.ActiveChannels != null 
							&& settingsSnapshot.ActiveChannels[chan]==true) {
							// the average data
							if (!Double.IsNaN(data.EPAveragesData[chan][measure][phase])) {
								writer.Write("{0,1:0.000}, ", data.EPAveragesData[chan][measure][phase]);
							} else {
								writer.Write(", ");
							}
							// the sd/adjusted sd (the adjusted std dev is an output type that does not generate an std deviation)
							if (!Double.IsNaN(data.EPStdDevsData[chan][measure][phase])) {
								writer.Write("{0,1:0.000}, ",data.EPStdDevsData[chan][measure][phase]);
							} else {
								writer.Write(", ");
							}
						}
					} // end for(int chan=0; chan<settingsSnapshot.NumChannels; chan++) 
					writer.Write("\n");
				} // end for(int phase=0; phase<settingsSnapshot.NumPhases; phase++)
				writer.Write("\n");
			} // end for(int measure=0; measure<totalMeasures; measure++)
			writer.Flush();
		}

		private void SaveAsciiHeaderToStream(FileStream stream) {
			if(stream==null) {
				return ;
			}
			StreamWriter writer = new StreamWriter(stream);
			writer.NewLine = "\n";
			writer.WriteLine("File Format Version, " + fileFormatVersionNumber1);
			writer.WriteLine("Session Start Time," + sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
			writer.Write("\n");
         writer.Write("\n");
			writer.Flush();
		}

		public void SaveAsciiToStreamByChannel(FileStream stream, bool firstBlockInTheFile) {
			
			if(stream==null || data==null) {
				return ;
			}

			stream.SetLength(0);

			SaveAsciiHeaderToStream(stream);

			StreamWriter writer = new StreamWriter(stream);
			writer.NewLine = "\n";

			for(int chan=0; chan<settingsSnapshot.NumChannels; chan++) {
				if(settingsSnapshot.ActiveChannels != null 
					&& settingsSnapshot.ActiveChannels[chan]==true) {
					int chanNumber = chan+1;
					writer.Write("\n" + "Channel Number " + chanNumber  + "\n");
					writer.Write("Measure, ");
					for(int phase=0; phase<settingsSnapshot.NumPhases; phase++) {
						writer.Write(settingsSnapshot.PhaseNames[phase] + ", +/-sd, ");
					}
					writer.Write("\n");
					for(int measure=0; measure<settingsSnapshot.MeasureNames[chan].Length; measure++) {
						writer.Write(settingsSnapshot.MeasureNames[chan][measure]);
						for(int phase=0; phase<settingsSnapshot.NumPhases; phase++) {
							if( ! Double.IsNaN(data.EPAveragesData[chan][measure][phase])) {
								writer.Write(" ," +  String.Format("{0:0.000}"
									,data.EPAveragesData[chan][measure][phase]));
							} else {
								writer.Write(" ,");
							}
							if( ! Double.IsNaN(data.EPStdDevsData[chan][measure][phase])) {
								writer.Write(" ," +  String.Format("{0:0.000}"
									,data.EPStdDevsData[chan][measure][phase]));
							} else {
								writer.Write(" ,");
							}
						}
						writer.Write("\n");
					}
				}
			}			
			writer.Flush();
		}
	}
}
