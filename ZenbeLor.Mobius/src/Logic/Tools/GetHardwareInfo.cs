/*
 * Reads hardware identifiers through WMI and combines the first IP-enabled adapter's MAC address
 * with the system drive's volume serial into one number. GetHardwareSerial calls GetMACAddress and
 * GetVolumeSerial, each running its own WMI query, while GetCPUId reads the first processor's
 * ProcessorId separately.
 */
using System;
using System.Management;
namespace ZenbeLor.Mobius.Logic.Tools
{
	/// <summary>
	/// Generalized class to get hardware identifiers of this machine.
	/// </summary>
	public abstract class GetHardwareInfo
	{
		
		public static long GetHardwareSerial()
		{
			// Return a hardware identifier.
			string macAddresses = GetMACAddress();
			string volumeSerial = GetVolumeSerial(null);
			// Both strings are treated as hex: each loses its first two characters and the rests
			// are joined, so MAC 001A2B3C4D5E and serial 1234ABCD give 1A2B3C4D5E34ABCD, which is
			// parsed as a hex long.
			string strHardwareId = string.Format("{0}{1}", macAddresses.Substring(2), volumeSerial.Substring(2));
			long numericHardwareSerial = long.Parse(strHardwareId, System.Globalization.NumberStyles.HexNumber);
			return numericHardwareSerial;
		}

		/// <summary>
		/// Returns Volume Serial Number of Hard Drive 
		/// </summary>
		/// <param name="strDriveLetter">Drive letter,if unspecify it is C by default</param>
		/// <returns>Volume Serial Number of Hard Drive</returns>
		public static string GetVolumeSerial(string strDriveLetter)
		{
			if (strDriveLetter == ""  || strDriveLetter == null)
			{
				// An empty or null letter falls back to drive C, which GetHardwareSerial relies on
				// by passing null.
				strDriveLetter = "C";
			}

			ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + strDriveLetter + ":\"");
			disk.Get();

			return disk["VolumeSerialNumber"].ToString();
		}

		/// <summary>
		/// method to get the MACAddress of all the Enabled network adapters and then return the
		/// first mac address found.
		/// </summary>
		/// <returns>String</returns>
		///
		public static string GetMACAddress()
		{
			ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
			ManagementObjectCollection moc = mc.GetInstances();
			string MACAddress = string.Empty;
			foreach (ManagementObject mo in moc)
			{
				// After the first match, later adapters are skipped but still disposed, and
				// adapters without IP enabled are passed over.
				if (MACAddress == string.Empty)
				{ // only return MAC Address from first card
					if ((bool) mo["IPEnabled"] == true) MACAddress = mo["MacAddress"].ToString();
				}
				mo.Dispose();
			}

			// Removing the colons leaves bare hex digits, so 00:1A:2B:3C:4D:5E becomes
			// 001A2B3C4D5E; with no IP-enabled adapter this returns the empty string.
			MACAddress = MACAddress.Replace(":","");
			return(MACAddress);
		}

		/// <summary>
		/// method to get the CPUId and return it.
		/// </summary>
		/// <returns>String.</returns>
		///
		public static string GetCPUId()
		{
			string cpuInfo = string.Empty;
			ManagementClass mc = new ManagementClass("Win32_Processor");
			ManagementObjectCollection moc = mc.GetInstances();
			foreach (ManagementObject mo in moc)
			{
				if (cpuInfo == "")
				{  //Get only the first CPU's ID
					cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
				}
			}
			return cpuInfo;
		}
	}
}
