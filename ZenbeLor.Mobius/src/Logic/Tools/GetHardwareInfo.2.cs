using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
namespace ZenbeLor.Mobius.Logic.Tools
{
    public abstract class GetHardwareInfo
    {
        public static long GetHardwareSerial()
        {
            long hwSrNum = 0;

            string strSrNum = string.Empty;
            string strVolSrNum = string.Empty;
            string strCPUSrNum = string.Empty;
            try
            {
                // Get the volume serial  number number.
                // Note: The drive letter defaults to C when this call is made 
                // if no other letter is provided.
                strVolSrNum = GetVolumeSerial(null);

                // Get the CPU system ID.
                strCPUSrNum = GetCPUId();

                // Simple sanity check.
                if (strCPUSrNum.Length <= 8 || strVolSrNum.Length <= 0 || strCPUSrNum.Length > 32 || strVolSrNum.Length > 32)
                {
                    throw new Exception("GetHardwareSerial: CPU or volume ID not available or wrong size: cpuID = " + strCPUSrNum + " and volID = " + strVolSrNum);
                }

                // combine two parts to make one value
                strSrNum = string.Format("{0}{1}", strCPUSrNum.Substring(8), strVolSrNum.Substring(0));

                // Hex-to-dec conversion
                hwSrNum = long.Parse(strSrNum, System.Globalization.NumberStyles.HexNumber);

            }
            catch (Exception exp)
            {
                throw exp;
            }
            return hwSrNum;
        }

        /// <summary>
        /// /get drive serial number
        /// Note: The drive letter defaults to C when this call is made 
        /// if no other letter is provided.
        /// </summary>
        /// <param name="strDriveLetter"></param>
        /// <returns></returns>
        public static string GetVolumeSerial(string strDriveLetter)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return GetUnixRootVolumeSerial();
            }
            if (strDriveLetter == "" || strDriveLetter == null)
            {
                strDriveLetter = "C";
            }
            System.Management.ManagementObject disk = new System.Management.ManagementObject("win32_logicaldisk.deviceid=\"" + strDriveLetter + ":\"");

            // retrieve the logical disk object
            disk.Get();

            return disk["VolumeSerialNumber"].ToString();
        }

        /// <summary>
        /// /get MAC address of a physical NIC installed on PC
        /// Make sure IP is enabled on the adapter and it knows its IP address
        /// </summary>
        /// <returns></returns>
        public static string GetMACAddress()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            string MACAddress = string.Empty;

            foreach (ManagementObject mo in moc)
            {
                if (MACAddress == string.Empty)  // only return MAC Address from first card  
                {
                    if ((bool)mo["IPEnabled"] == true)
                        MACAddress = mo["MacAddress"].ToString();
                }
                mo.Dispose();
            }

            MACAddress = MACAddress.Replace(":", "");

            return MACAddress;
        }

        public static string GetCPUId()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return GetUnixMachineId();
            }
            string cpuInfo = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (cpuInfo == string.Empty)
                {
                    // only return cpuInfo from first CPU
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                }
            }

            return cpuInfo;
        }

        // WMI is not there on Linux (Mono throws NotImplementedException), so the same two parts are read
        // from the system: the machine's identity stands for the processor ID and the file system ID of
        // the root volume for the volume serial number, each in the length and hex form WMI gives.

        [DllImport("libc", SetLastError = true)]
        private static extern int statfs(string path, byte[] buf);

        /// <summary>
        /// The machine-id of the installation, readable by every user, so the identity is the same
        /// whoever runs the program: 16 hex digits.
        /// </summary>
        private static string GetUnixMachineId()
        {
            string id = File.ReadAllText("/etc/machine-id");
            return id.Trim().Substring(0, 16).ToUpperInvariant();
        }

        /// <summary>
        /// The file system ID of "/" (statfs f_fsid, made from the volume UUID): 8 hex digits.
        /// </summary>
        private static string GetUnixRootVolumeSerial()
        {
            byte[] buf = new byte[256];     // struct statfs is 120 bytes on 64-bit Linux
            if (statfs("/", buf) != 0)
            {
                throw new Exception("GetVolumeSerial: statfs failed, errno " + Marshal.GetLastWin32Error());
            }
            int fsidOffset = 7 * IntPtr.Size;   // after f_type, f_bsize, f_blocks, f_bfree, f_bavail, f_files, f_ffree
            uint fsid = BitConverter.ToUInt32(buf, fsidOffset) ^ BitConverter.ToUInt32(buf, fsidOffset + 4);
            return fsid.ToString("X8");
        }
    }
}
