using System;
using System.Management;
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
    }
}
