using System;
using System.Linq;
using System.Text;

using System.Management;
using System.Security.Cryptography;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic.Tools
{
    public class CopyProtection
    {
        // Setting the hardwareSerialOffset to 0 will result in a key that matches the hardware serial
        // number (algorthimically transformed).  Any other value will skew that.  Without a HW serial
        // number or offset, the software will never be activated.  It can't even be replicated (e.g. by
        // asking for a key with a hardware serial number of zero since the offset is hard coded.
        private const long hardwareSerialOffset = 1153395379490980097L;

        private bool withinDemoTime;
        public bool LicenseDurationValid
        {
            get { return activationKeys.LicenseDurationValid; }
        }

        public bool WithinDemoTime
        {
            get { return withinDemoTime; }
            set { withinDemoTime = value; }
        }
        public bool KeysFilePresent
        {
            get { return activationKeys.ReadSuccessfully; }
        }

        private long hardwareSerial;
        private ActivationKeys activationKeys;
        private bool[] hasValidKey = new bool[NodeKeyNames.Length];

        // We need the release date when constructing the ActivationKeys object
        // since that determines whether some duration licenses are valid or not.
        public CopyProtection(DateTime releaseDate)
        {
            hardwareSerial = GetHardwareInfo.GetHardwareSerial();
            activationKeys = new ActivationKeys(releaseDate);
            ReadKeysFile();
        }

        // Reads in keys file and computes hasValidKey
        public void ReadKeysFile()
        {
            activationKeys.Read();
            UpdateHasValidKey();
        }

        // For display purposes.  Returns a string that can be printed in a text box or something similar.
        public string GetHardwareSerialHexString()
        {
            return LongToHexString(hardwareSerial, true);
        }

        // Instance method version.  Not currently used, but might be useful.  Gets the 
        // system hardware serial number, transforms it into the software code, and returns it.
        private long GenerateKey()
        {
            // Transform the hardware serials via adding the hex offset
            long hwSerialCopy = hardwareSerial + hardwareSerialOffset;

            // Encrypt the transformed serial number
            long retval = Md5Hash64(hwSerialCopy);
            return retval;
        }

        // Static version of the above.  Not currently used but useful for a vendor to build a license key generator.
        public static long GenerateKey(long hwSerial)
        {
            // Transform the hardware serials via adding the hex offset
            long hwSerialCopy = hwSerial + hardwareSerialOffset;

            // Encrypt the transformed serial number
            long retval = Md5Hash64(hwSerialCopy);
            return retval;
        }

        // Static version of the above that computes the code for a specific node using the "nodeKeyNameIndex"
        // by adding this value into the transformed hardware serial number before encrypting.
        public static long GenerateKey(long hwSerial, int nodeKeyNameIndex)
        {
            // Transform the hardware serials via adding hardwareserailOffset and nodeKeyNameIndex
            long hwSerialCopy = hwSerial + hardwareSerialOffset + nodeKeyNameIndex;

            // Encrypt the transformed serial number
            long retval = Md5Hash64(hwSerialCopy);
            return retval;
        }

        // Instance version.  This version is used for checking that the keys file has an entry for the current
        // hardware serial number and node name index.
        public long GenerateKey(int nodeKeyNameIndex)
        {
            long hwSerialCopy = hardwareSerial + hardwareSerialOffset + nodeKeyNameIndex;
            long retval = Md5Hash64(hwSerialCopy);
            return retval;
        }

        // *****************************************
        // *****************************************
        // ************* STATIC METHODS ************

        // We truncate this to 64 bits, because we need 64 bits to do the checks on the
        // Mobius side.  We don't use 64 bit Md5, but rather map 128 bit into 64 bits.
        public static long Md5Hash64(long input)
        {
            MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();

            byte[] inputBytes = LongToByteArray(input);
            byte[] hash = md5Provider.ComputeHash(inputBytes);
            long retval = ByteArrayToLong(hash);
            return retval;
        }

        private bool HasValidKey(int nodeKeyNameIndex)
        {
            if (nodeKeyNameIndex < 0 || nodeKeyNameIndex >= NodeKeyNames.Length)
                return false;

            // Always show valid while within the demo time.
            return WithinDemoTime || hasValidKey[nodeKeyNameIndex];
        }

        // Designed to have the nodes call this method to queue whether or not there is a 
        // valid key for a specific node name.
        public bool HasValidKey(string nodeKeyName)
        {
            if (string.IsNullOrEmpty(nodeKeyName))
                return false;

            for (int c = 0; c < NodeKeyNames.Length; c++)
                if (NodeKeyNames[c] == nodeKeyName)
                    return HasValidKey(c);

            return false;
        }

        // This method uses the ActivationKeys class to check and see if keys
        // for all nodes are in the keys file for this hardware serial number.
        private void UpdateHasValidKey()
        {
            for (int c = 0; c < NodeKeyNames.Length; c++)
            {
                long expectedSoftwareKey = this.GenerateKey(c);
                hasValidKey[c] = activationKeys.Contains(c, expectedSoftwareKey);
            }
        }

        // Highest order byte goes in index ZERO.
        public static byte[] LongToByteArray(long x)
        {
            byte[] retval = new byte[8];
            for (int c = 0; c < 8; c++)
            {
                byte val = (byte)((x >> (c * 8)) & 0xFF);
                retval[7 - c] = val;
            }
            return retval;
        }

        // Highest order byte from index ZERO.
        public static long ByteArrayToLong(byte[] bs)
        {
            if (bs == null || bs.Length < 8)
                return 0;

            long retval = 0;
            for (int c = 0; c < 8; c++)
                retval |= (((long)(bs[7 - c]) << (c * 8)));

            return retval;
        }

        // PREREQUISITE: Input needs to be sans dash, space, etc.
        // Also, the input needs to look like 10F06500 85B1C001
        public static bool HexStringToLong(string s, out long x)
        {
            x = 0;
            if (string.IsNullOrEmpty(s))
                return false;
            string ss = s.Trim();
            ss = ss.Replace(" ", "");
            ss = ss.Replace("l", "1");
            ss = ss.ToUpper();
            ss = ss.Replace("O", "0");
            if (ss.Length < 16)
                return false;

            long resultFromParse;
            if (long.TryParse(ss, System.Globalization.NumberStyles.HexNumber, null, out resultFromParse))
            {
                x = resultFromParse;
                return true;
            }
            else
                return false;
        }

        public static string LongToHexString(long x, bool withSpaces)
        {
            byte[] array = LongToByteArray(x);
            StringBuilder sb = new StringBuilder();
            for (int c = 0; c < 8; c++)
            {
                sb.Append(array[c].ToString("X2"));
                if (withSpaces && c < 7)
                    sb.Append(" ");
            }
            return sb.ToString();
        }

        public static readonly string[] NodeKeyNames = new string[] { 
            "editor",                                   
            "acquire_med64_data",
            "acquire_med64_data_w_stim",
            "cluster_spikes",
            "compute_ep_averages",
            "compute_spike_freqs",
            "display_all_channels",
            "display_spike_measures",
            "display_single_channel",
            "export_raw_data",
            "extract_ep_measures",
            "extract_spikes",
            "filter_raw_data",
            "replay_data",
            "save_spike_data",
            "save_freq_data",
            "save_ep_data",
            "save_ep_ave_data",
            "compute_bpm",
            "compute_interspike",
            "display_bpm",
            "display_interspike_intervals",
            "display_extracted_spikes",
            "display_results_table",
            "extract_long_spikes",
            "extract_spike_measures",
            "filter_spike_data",
            "save_bpm_data",
            "save_interspike_data",
                "acquire_med64r2_data_w_stim",
                "acquire_med64r2_data",
        };                                              // 31 keys
    }
}
