/*
 * Computes a SHA-256 hash of a file and keeps it in a side file named after it with
 * "+sha256_hash_code.txt" appended, then later recomputes the hash and checks it against that side
 * file. SaveHashCodeFile writes each of the 32 hash bytes as a decimal number followed by a space.
 * VerifyHashCode reads that line back and compares it number by number with a fresh hash. Save
 * must run for a path before Verify can succeed for it. Both methods report failures through
 * MessageBox and return false, so they expect a Windows Forms UI.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Holds only static methods, and being abstract it cannot be instantiated.
    /// </summary>
    public abstract class FileHashing
    {
        /// <summary>
        /// Verify hash code. Save code function must be called first.
        /// </summary>
        /// <param name="filename">Filename without extension.</param>
        /// <returns>Was the verification successful.</returns>
        public static bool VerifyHashCode(string filename)
        {
            // Starts true and is only set false by a byte mismatch; every exception path returns
            // false before it is read.
            bool same = true;
            FileStream dataFile = null, hashcodeFile = null;
            string[] oldHash= null;
            byte[] newHash = null;
            SHA256 sha256CryptProvider;

            try
            {
                // The second try block can use this variable only because every catch in this
                // block returns.
                sha256CryptProvider = SHA256.Create(); // SHA256 is example

                // Old hash value
                hashcodeFile = File.Open(filename + "+sha256_hash_code.txt", FileMode.Open, FileAccess.Read, FileShare.None);
                var sr = new StreamReader(hashcodeFile);
                string line = sr.ReadLine();
                
                // An empty hash file makes ReadLine return null, which becomes one empty element
                // and later fails the 32-length check.
                oldHash = (line ?? string.Empty).Split(' ');

                // we have to remove as many elements as too many (=strip off empty array elements at the end of the array)
                if (oldHash.Length > 32) for (; oldHash.Length > 32; oldHash = oldHash.Take(oldHash.Count() - 1).ToArray()) { }

                hashcodeFile.Close();
            }
            catch (FileNotFoundException ex)
            {
                MessageBox.Show("Verify hash code problem: Cannot find hash code file: " + ex.FileName);
                return false;
            }
            catch (IOException ex)
            {
                MessageBox.Show("Verify hash code problem: " + ex.Message);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show("Verify hash code problem: " + ex.Message);
                return false;
            }
            finally
            {
                // Runs after the Close inside the try as well; closing an already closed
                // FileStream has no effect.
                if (hashcodeFile != null)
                {
                    hashcodeFile.Close();
                }
            }

            try
            {
                // new hash value
                dataFile = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None);
                newHash = sha256CryptProvider.ComputeHash(dataFile);
                dataFile.Close();
            }
            catch (FileNotFoundException ex)
            {
                MessageBox.Show("Verify hash code problem: Cannot find data file" + ex.FileName);
                return false;
            }
            catch (IOException ex)
            {
                MessageBox.Show("Verify hash code problem: " + ex.Message);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show("Verify hash code problem: " + ex.Message);
                return false;
            }

            #region compare hash
            try
            {
                // A missing or short hash line, such as the single empty element from an empty
                // file, fails here.
                if (oldHash.Length != 32)
                {
                    throw new Exception("Old hash of data file is not the correct length!");
                }
                if (newHash.Length != 32)
                {
                    throw new Exception("New hash of data file is not the correct length!");
                }
                var i = 0;
                foreach (var hashByte in newHash)
                {
                    // Produces unpadded decimal text, so byte 7 becomes "7", matching how
                    // SaveHashCodeFile wrote it.
                    string stringValue = Convert.ToString(hashByte);

                    // The loop goes on through all 32 bytes even after a mismatch.
                    if (string.CompareOrdinal(stringValue, oldHash[i]) != 0)
                        same = false;
                    ++i;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Verify hash code problem: " + ex.Message);
                return false;
            }
            #endregion

            return same;
        }


        /// <summary>
        /// Hashes the file at the given path, overwrites the side file with the byte values, and
        /// returns true if no exception occurred.
        /// </summary>
        public static bool SaveHashCodeFile(string filename)
        {
            bool okay = false;
            FileStream f = null;

            try
            {
                f = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None);
                SHA256 sha256CryptProvider = SHA256.Create();

                // compute hash
                byte[] myhash = sha256CryptProvider.ComputeHash(f);
                f.Close();

                // txt file to store hash code
                f = File.Open(filename + "+sha256_hash_code.txt", FileMode.Create, FileAccess.Write, FileShare.None);

                var sw = new StreamWriter(f);

                // convert to number - MAKE SURE UI ALREADY EXISTS!
                foreach (var hashByte in myhash)
                {
                    // No newline is written, so Verify's single ReadLine gets the whole hash.
                    sw.Write(String.Format("{0} ", hashByte));
                }

                // StreamWriter buffers its text, and the finally block closes only the FileStream,
                // so without this Flush the hash text could be lost.
                sw.Flush();

                okay = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                okay = false;
            }
            finally
            {
                if (f != null)
                {
                    f.Close();
                }
            }

            return okay;
        }
    }
}
