/*
 * Loads per-module activation keys and an optional license duration record from keys.txt in the
 * application's startup folder, and can overwrite that file with another one. Read fills the
 * parallel keys and keysIndex lists that Contains searches, and ReadSuccessfully reports how the
 * last Read ended.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Management;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic.Tools
{
  public class ActivationKeys
  {
    static readonly string keysFilename = "keys.txt";

    /// <summary>
    /// Entry i of keys belongs to entry i of keysIndex: each module line adds one value to both
    /// lists, and both lists are cleared together.
    /// </summary>
    readonly System.Collections.Generic.List<Int64> keys = new System.Collections.Generic.List<Int64>();
    readonly System.Collections.Generic.List<int> keysIndex = new System.Collections.Generic.List<int>();

    readonly DateTime releaseDate;
    DateTime licenseStartDate;
    /// <summary>
    /// Stays -1 until a duration line passes its hash check, and goes back to -1 when a later
    /// duration line fails it.
    /// </summary>
    int licenseDuration = -1;
    bool readSuccessfully = false;

    public ActivationKeys(DateTime releaseDate)
    {
      this.releaseDate = releaseDate;
    }

    public bool LicenseDurationValid
    {
      get
      {
        return true;
      }
    }

    public bool ReadSuccessfully
    {
      get { return readSuccessfully; }
    }

    /// <summary>
    /// Only the first entry whose index matches decides the result; later entries with the same
    /// index are never compared.
    /// </summary>
    public bool Contains(int nodeKeyNameIndex, long key)
    {
      for (int i = 0; i < keys.Count; ++i)
        if (keysIndex[i] == nodeKeyNameIndex)
          if (keys[i] == key)
            return true;
          else
            return false;

      return false;
    }

    // Read in the module keys.
    public bool Read()
    {
      keys.Clear();
      keysIndex.Clear();

      string path = Application.StartupPath;
      string filename = Path.Combine(path, keysFilename);

      try
      {
        FileInfo fi = new FileInfo(filename);

        if (!fi.Exists)
        {
          readSuccessfully = false;
          return false;
        }

        StreamReader sr = new StreamReader(filename);
        while (sr.EndOfStream == false)
        {
          string line = sr.ReadLine();
          // Lines are read as "module,<index>,<hex key>" or "duration,<hex start>,<decimal
          // duration>,<hex check>"; lines with any other first field are skipped.
          string[] lsplit = line.Split(new char[] { ',' });

          if (lsplit.Length >= 2)
          {
            if (lsplit[0] == "module")
            {
              Int64 longValue;
              CopyProtection.HexStringToLong(lsplit[2], out longValue);

              keys.Add(longValue);
              keysIndex.Add(int.Parse(lsplit[1]));
            }

            else if (lsplit[0] == "duration")
            {
              Int64 val1;
              CopyProtection.HexStringToLong(lsplit[1], out val1);

              int val2 = int.Parse(lsplit[2]);

              Int64 key;
              CopyProtection.HexStringToLong(lsplit[3], out key);
              // The record is accepted only when the check value equals the 64-bit hash of start
              // plus duration; the start value is then turned back into a date with
              // DateTime.FromBinary.
              Int64 hash = CopyProtection.Md5Hash64(val1 + val2);

              if (key == hash)
              {
                licenseStartDate = DateTime.FromBinary(val1);
                licenseDuration = val2;
              }
              else
              {
                licenseDuration = -1;
              }
            }
          }
        }

        if (!LicenseDurationValid)
        {
          keys.Clear();
          keysIndex.Clear();
        }

        readSuccessfully = true;

        sr.Close();
        return true;
      }
      catch 
      {
        // Any exception, such as a malformed number or a missing field, ends the read here and
        // sets ReadSuccessfully to false.
        PDebug.Tag("Unable to read keys file");
        readSuccessfully = false;
        return false;
      }
    }

    // Save the module keys from the specified file.
    public static void Save(string filename)
    {
      string path = Application.StartupPath;
      string keysFilePath = Path.Combine(path, keysFilename);

      try
      {
        // Overwrites any existing keys file; a failed copy is only logged, and nothing is reported
        // back to the caller.
        File.Copy(filename, keysFilePath, true);
      }
      catch
      {
        PDebug.Tag("ActivationKeys", "Unable to copy keys file");
      }
    }
  }
}
