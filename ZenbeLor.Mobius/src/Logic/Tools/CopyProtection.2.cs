/*
 * Decides which processing nodes may run by checking activation keys that are bound to this
 * machine's hardware serial. The constructor reads the serial, then loads the keys file, which
 * fills one cached flag per entry in NodeKeyNames. Each expected key is the MD5 digest of the
 * serial plus a fixed offset plus the node's index, folded into a long. Callers ask HasValidKey by
 * node name, and a set WithinDemoTime overrides the cached flags. The static helpers convert
 * between longs, big-endian byte arrays and spaced hex strings, so keys can be shown and typed
 * back in.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Windows.Forms;
using System.Management;

namespace ZenbeLor.Mobius.Logic.Tools
{
    public class CopyProtection
    {
        /// <summary>
        /// The position of each name is its key index, and it feeds into the key hash. Reordering
        /// or inserting names changes every later key and breaks the fixed indices in
        /// UpdateHasValidKey; appending at the end keeps existing keys.
        /// </summary>
        public static readonly String[] NodeKeyNames = { "editor",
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
                                                         "extract_spikes_advanced",
                                                         "display_spike_waveform",
                                                         "display_extracted_spikes_traces",
                                                         "display_spike_frequencies",
                                                         "acquire_med64r2_w_pacing",
                                                         "extract_long_spikes_single_channel",
                                                         "acquire_med64r3_data_w_stim",
                                                         "display_4x4_channels",
                                                         "display_2x4_channels",
                                                         "display_remaining_time",
                                                         "compute_fpd_measures", 
                                                         "save_fpd_data", 
                                                         "display_micrograph",
                                                         "display_fpm",
                                                         "display_2x8_channels"
                                                        };

        private const long hardwareSerialOffset = 0x1001AEFC98230101;
        private bool withinDemoTime = false;
        private long hardwareSerial;
        /// <summary>
        /// Holds one cached flag per node, in the same order as NodeKeyNames; only
        /// UpdateHasValidKey fills it.
        /// </summary>
        private bool[] hasValidKey = new bool[NodeKeyNames.Length];

        private ActivationKeys activationKeys;

        //Constructor
        public CopyProtection(DateTime releaseDate)
        {
            // The serial must be set before ReadKeysFile, because ReadKeysFile computes the
            // expected keys from it.
            hardwareSerial = GetHardwareInfo.GetHardwareSerial();
            activationKeys = new ActivationKeys(releaseDate);
            ReadKeysFile();
        }

        public bool LicenseDurationValid
        {
            get
            {
                return activationKeys.LicenseDurationValid;
            }

        }
        public bool WithinDemoTime
        {
            get
            {
                return withinDemoTime;
            }
            set
            {
                withinDemoTime = value;
            }
        }

        public bool KeysFilePresent
        {
            get
            {
                return activationKeys.ReadSuccessfully;
            }
        }

        /// <summary>
        /// Can be called again to reload the file; it recomputes every flag, so keys added since
        /// construction take effect.
        /// </summary>
        public void ReadKeysFile()
        {
            activationKeys.Read();
            UpdateHasValidKey();
        }

        public String GetHardwareSerialHexString()
        {
            // Passing true groups the output in byte pairs, such as "01 02 03 04 05 06 07 08",
            // which HexStringToLong accepts back.
            return LongToHexString(hardwareSerial, true);
        }


        //////////////////////////////////////////////
        //Core generate key function
        //
        private long GenerateKey()
        {
            // The addition wraps around rather than throwing in C#'s default unchecked context, so
            // any serial is valid input.
            long hwSerialWithOffset = hardwareSerial + hardwareSerialOffset;
            return Md5Hash64(hwSerialWithOffset);
        }

        //Version with hardware serial input
        public static long GenerateKey(long hwSerial)
        {
            long hwSerialWithOffset = hwSerial + hardwareSerialOffset;
            return Md5Hash64(hwSerialWithOffset);;
        }

        //Version with hardware serial and NodeKeyName input
        public static long GenerateKey(long hwSerial, int nodeKeyNameIndex)
        {
            // Adding the index gives each node a different hash input, so a key issued for one
            // node does not unlock another.
            long hwSerialWithOffset = hwSerial + hardwareSerialOffset + nodeKeyNameIndex;
            return Md5Hash64(hwSerialWithOffset);
        }

        //Version of GenerateKey with only node name index (hardware serial is already set in class constructor)
        public long GenerateKey(int nodeKeyNameIndex)
        {
            long hwSerialWithOffset = hardwareSerial + hardwareSerialOffset + nodeKeyNameIndex;
            return Md5Hash64(hwSerialWithOffset);

        }

        /// <summary>
        /// Hashes the long's eight big-endian bytes. ByteArrayToLong then keeps only the first 8 of
        /// MD5's 16 digest bytes, read big-endian, so the result can be negative.
        /// </summary>
        public static long Md5Hash64(long input)
        {
            MD5CryptoServiceProvider md5csp = new MD5CryptoServiceProvider();
            byte[] inputByteArray = CopyProtection.LongToByteArray(input);
            byte[] md5ByteArray = md5csp.ComputeHash(inputByteArray);
            
            return ByteArrayToLong(md5ByteArray);
        }    
        
        //Core generate key function
        /////////////////////////////////////////////


        /////////////////////////////////////////////
        //Conditional-Key checking functions
        //
        private bool HasValidKey(int nodeKeyNameIndex)
        {
            //Demo mode bypass for everything
            if (nodeKeyNameIndex < 0 || nodeKeyNameIndex >= NodeKeyNames.Length)
            {
                return false;
            }
            else
            {
                return (this.WithinDemoTime || this.hasValidKey[nodeKeyNameIndex]); 
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and it checks names in list order. A null, empty
        /// or unlisted name returns false even in demo mode.
        /// </summary>
        public bool HasValidKey(String nodeKeyName)
        {
            if (String.IsNullOrEmpty(nodeKeyName))
            {
                return false;
            }

            for (int i = 0; i < NodeKeyNames.Length; i++)
            {
                if (NodeKeyNames[i] == nodeKeyName)
                {
                    return this.HasValidKey(i);
                }
            }

            return false; //couldn't find
        }

        /// <summary>
        /// Every flag is rebuilt from scratch. A node is unlocked when the file holds, under its
        /// index, the key computed from this machine's serial.
        /// </summary>
        private void UpdateHasValidKey()
        {
            
            for (int i = 0; i < NodeKeyNames.Length; i++)
            {
                long key = this.GenerateKey(i);
                hasValidKey[i] = activationKeys.Contains(i, key);
            }
            
            //Always allow these nodes to run....
            hasValidKey[43] = true; //display_micrograph
            hasValidKey[45] = true; //display_2x8_channels
            //////
        }

        /////////////////////////////////////////////

        /////////////////////////////////////////////
        //Helper functions
        //
        public static byte[] LongToByteArray(long x)
        {
            // Writes the most significant byte first. For example, 0x0102030405060708 becomes 01
            // 02 03 04 05 06 07 08.
            byte[] b = new byte[8];
            for (int i = 0; i < 8; ++i)
            {
                byte bLocal = (byte)((x >> (i * 8)) & 0xFF);
                b[7 - i] = bLocal;
            }
            return b;
        }

        public static long ByteArrayToLong(byte[] bs)
        {
            // Null or short arrays give 0 instead of an exception. Bytes past the eighth are
            // ignored, which is what lets Md5Hash64 pass the full 16-byte digest.
            if (bs == null || bs.Length < 8)
            {
                return 0;
            }
            else
            {
                long convertedLong = 0;
                for (int i = 0; i < 8; ++i)
                {
                    // Reverses LongToByteArray: bs[0] lands in the top byte and bs[7] in the
                    // lowest.
                    convertedLong |= ((long)bs[7 - i]) << (i * 8);
                }
                return convertedLong;
            }
        }

        public static bool HexStringToLong(String s, out long x)
        {
            x = 0;
            if (String.IsNullOrEmpty(s))
            {
                return false;
            }
            
            //Handle possible spaces in 's'
            String sNoSpaces = s.Trim();
            sNoSpaces = sNoSpaces.Replace(" ", "");
            // This runs before ToUpper, so only lowercase l becomes 1. After ToUpper, both o and O
            // become 0.
            sNoSpaces = sNoSpaces.Replace("l", "1"); //Common typo
            sNoSpaces = sNoSpaces.ToUpper();
            sNoSpaces = sNoSpaces.Replace("O", "0"); //Common typo

            // Requires at least 16 characters, so shortened input such as "1A2B" is rejected even
            // though it is valid hex.
            if (sNoSpaces.Length < 16)
            {
                return false;
            }

            long ty;
            // HexNumber reads the digits as two's complement. So "FF FF FF FF FF FF FF FF" gives
            // -1, which matches what LongToHexString produces for negative keys.
            if (Int64.TryParse(sNoSpaces, System.Globalization.NumberStyles.HexNumber, null, out ty))
            {
                x = ty;
                return true;
            }

            return false;
        }

        public static String LongToHexString(long x, bool withSpaces)
        {
            byte[] arr = LongToByteArray(x);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 8; ++i)
            {
                // "X2" pads each byte to two uppercase digits, so the output always has 16 digits,
                // plus 7 spaces when withSpaces is true.
                sb.Append(arr[i].ToString("X2"));
                if (withSpaces && i < 7)
                {
                    sb.Append(" ");
                }
            }
            return sb.ToString();
        }
    }
}
