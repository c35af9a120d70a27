/*
 * Starts the application. It first demands full access to a product registry key and stops if that
 * is refused. It then derives a release date from the embedded build date and runs the demo-period
 * checks only when no keys file is present, before building the main logic and window. The demo
 * state lives in the local machine registry: a first-run date stored as a binary QWord under the
 * versioned product key, and an "expired" subkey whose presence alone ends the demo. Any exception
 * after the permission check is shown in a message box with its stack traces.
 */
namespace ZenbeLor.Mobius.Application
{
    using System;
    using System.Windows.Forms;
    using System.ServiceModel;
    using System.Security.AccessControl;
    using System.Security.Permissions;

    using Microsoft.Win32;
    using ZenbeLor.Tools.Diagnostics;
    using ZenbeLor.Mobius.Logic;
    using ZenbeLor.Mobius.Logic.Tools;

    internal static class Program
    {
        // The registry data is not created if the demo time limit has expired

        private const int demoTimeLimit_days = 45;

        /// <summary>
        /// Contact string appended to every license, demo and date message below.
        /// </summary>
        static string contactEmail = "support@vendor.example";

        [STAThread]   
        static void Main(string[] args)
        {
            // 1st Check, does our business account has registry permission ?
            try 
            {
                // A failed Demand throws, and the catch ends Main before any window or license
                // check runs, writing only to the console.
                RegistryPermission rp = new RegistryPermission(RegistryPermissionAccess.AllAccess, @"HKEY_LOCAL_MACHINE\SOFTWARE\ZenbeLor\Mobius\Win7 0.3.9");
                
                 rp.Demand();
    
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);                
                return;
            }
                        
            try
            {                
                // The first argument selects the launch mode: absent means no document, "blank"
                // means a new one, and anything else is a file path to open.
                string fileName = (args.Length > 0) ? args[0] : null;

                // Copyright protection                                             
                string head_number  = (args.Length > 1) ? args[1] : "-1";

                // DateAndTime is a 4 digit year, hyphen, 2 digit month, hyphen, 2 digit day
                int year = Int32.Parse(SvnInfo.DateAndTime.Substring(0, 4));
                // Offsets 5 and 8 skip the hyphens after the year and month. Non-digit text makes
                // Parse throw, which the outer catch reports.
                int month = Int32.Parse(SvnInfo.DateAndTime.Substring(5, 2));
                int day = Int32.Parse(SvnInfo.DateAndTime.Substring(8, 2));

                // The release date has no time of day. DateLimitTests uses it as the earliest
                // acceptable clock value.
                DateTime releaseDate = new DateTime(year, month, day);

                CopyProtection cp = new CopyProtection(releaseDate);

                // The registry demo tests run only without a keys file. With one, WithinDemoTime
                // keeps whatever CopyProtection gave it.
                if (!cp.KeysFilePresent)
                {
                    if (DateLimitTests(releaseDate))
                    {
                        // Signal within demo time for the rest of the tests.
                        cp.WithinDemoTime = true;
                    }
                }

                // The warning does not stop startup, and neither does a false result from
                // DateLimitTests. Execution continues into MainLogic either way.
                if (!cp.WithinDemoTime && cp.KeysFilePresent && !cp.LicenseDurationValid)
                {                    
                    string msg = string.Format("INVALID LICENSE\n\nPlease contact: {0}", contactEmail);

                    MessageBox.Show(msg,
                                    @"Mobius -- Invalid License Warning",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Stop);
                }
                                
                // These settings decide whether MainLogic verifies and writes hash files.
                bool verifyDataFiles = ZenbeLor.Mobius.Application.Properties.Settings.Default.VerifyHashFiles;
                bool saveDataFiles  = ZenbeLor.Mobius.Application.Properties.Settings.Default.SaveHashFiles;

                // Copyright protection
                MainLogic mainLogic = new MainLogic(cp, verifyDataFiles, saveDataFiles);

                // Both calls must come before the first window is created.
                // SetCompatibleTextRenderingDefault throws if a window already exists.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // head_number is "-1" when no second argument was given.
                using (MainWindow mainWindow = new MainWindow(mainLogic, head_number))
                {
                    // Null when the key or the "open_path" value is missing, or when reading it
                    // failed.
                    mainWindow.PersistentOpenPath = ReadPersistentPathToRegistry();
             
                    mainWindow.WindowState = FormWindowState.Maximized;
                    
                    // Each branch goes through the window's own menu handlers, so startup behaves
                    // like the matching menu command.
                    if (String.IsNullOrEmpty(fileName))
                    {
                        mainWindow.closeToolStripMenuItem_Click(null, null);
                    }
                    else if (fileName == "blank") 
                    {
                        mainWindow.newToolStripMenuItem_Click(null, EventArgs.Empty);
                    }
                    else
                    {
                        mainWindow.OpenProtocolFileFromCommandLine(fileName);
                    }                                        
                    
                    // Blocks in the message loop until the window closes; the using block then
                    // disposes it.
                    Application.Run(mainWindow);
                }

            }
            catch (Exception ex)
            {
                // The inner exception's stack trace is added only when there is one; otherwise an
                // empty string is appended.
                MessageBox.Show
                  (ex.Source + " : " + ex.Message + "\n\n" +
                   ex.StackTrace + "\n\n" +
                   ((ex.InnerException != null) ? ex.InnerException.StackTrace : String.Empty));
            }            
        }

        /// <summary>
        /// Reads "open_path" from the unversioned product key, so every version shares it. A
        /// non-string value makes the cast throw, and the bare catch then leaves the result null.
        /// </summary>
        private static string ReadPersistentPathToRegistry()
        {
            RegistryKey product = Registry.LocalMachine;

            string RUNSubKey = string.Format(@"Software\{0}\{1}", SvnInfo.CopyrightHolder, SvnInfo.Name);            

            string open_path = null;

            try
            {
                RegistryKey RUNkey = product.OpenSubKey(RUNSubKey);

                if (RUNkey != null)
                {
                    open_path = (string)RUNkey.GetValue("open_path");

                    RUNkey.Close();
                }
            }
            catch
            {
                PDebug.Tag("Program", "Unable to open the RUN subkey!");
            }

            product.Close();

            return open_path;
        }

        // Tied demo to first run date
        private static void WriteFirstRunDateToRegistry(DateTime firstRunDate)
        {
            RegistryKey product = Registry.LocalMachine;

            string RUNSubKey = string.Format(@"Software\{0}\{1}\{2}", SvnInfo.CopyrightHolder, SvnInfo.Name, SvnInfo.VersionNumber);

            try
            {
                // CreateSubKey opens the key if it exists and creates it otherwise. Writing under
                // the local machine hive can be refused, and any failure is only logged.
                RegistryKey RUNkey = product.CreateSubKey(RUNSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (RUNkey != null)
                {
                    // ToBinary packs ticks and DateTime kind into a long. Storing it as a QWord
                    // lets VerifyInstallDateFromRegistry cast it straight back to long.
                    RUNkey.SetValue("firstrun", firstRunDate.ToBinary(), RegistryValueKind.QWord);

                    RUNkey.Close();
                }
            }
            catch (Exception ex)
            {
                PDebug.Tag("Program", "Unable to create/set subkey!" + ex.Message);
            }

            product.Close();
        }

        /// <summary>
        /// Returns true only when the demo is still running and the clock is not before the release
        /// date. Every outcome, success included, shows a message box.
        /// </summary>
        private static bool DateLimitTests(DateTime releaseDate)
        {
            RegistryKey product = Registry.LocalMachine;

            string expiredSubKey = string.Format(@"Software\{0}\{1}\{2}\expired", SvnInfo.CopyrightHolder, SvnInfo.Name, SvnInfo.VersionNumber);            

            bool expired = false;

            try
            {
                // Only the existence of the "expired" subkey is tested; it holds no values.
                RegistryKey expiredkey = product.OpenSubKey(expiredSubKey);

                if (expiredkey != null)
                {
                    expired = true;

                    expiredkey.Close();
                }
            }
            catch 
            {
                PDebug.Tag("Program", "Unable to open the subkey!");
            }

            // A previously recorded expiry ends the check before the first-run date is read or
            // written.
            if (expired)
            {                
                string msg = string.Format("The {0} day demo period of this software has expired.\n\nPlease contact: {1}", demoTimeLimit_days, contactEmail);
                
                MessageBox.Show(msg,                    
                                @"Mobius -- Expired Demo Period",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Stop);

                product.Close();
                return false;
            }

            // The demo period runs from the first run date recorded in the registry

            DateTime firstRunDate = VerifyInstallDateFromRegistry();

            PDebug.Tag("Program", "firstRunDate: " + firstRunDate.ToString());

            // With a 45-day limit, a first run at day 0 gives an expiry at day 45. Any moment
            // after that fails the next test.
            DateTime expiryDate = firstRunDate + TimeSpan.FromDays(demoTimeLimit_days);
            DateTime releaseBuildDate = releaseDate;
            DateTime transposedDate = DateTime.UtcNow;

            // The comparison is strict, so the exact expiry instant still counts as inside the
            // demo.
            if (transposedDate > expiryDate)
            {
                string msg = string.Format("The {0} day demo period of this software " +
                                               "has expired.\n\nFirst run date: {1}\nCurrent date: {2}\n\nPlease contact: {3}", 
                                               demoTimeLimit_days,
                                               firstRunDate.ToShortDateString(),
                                               DateTime.Now.ToShortDateString(),
                                               contactEmail);
                
                MessageBox.Show(msg,
                                "Mobius -- Expired Demo Period",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Stop);

                // Make expire folder
                try
                {
                    RegistrySecurity rs = new RegistrySecurity();
                    
                    // Creating the "expired" subkey makes later launches stop at the earlier
                    // presence check, even if the clock is later moved back.
                    RegistryKey expired2 = product.CreateSubKey(expiredSubKey);
                }
                catch (Exception ex)
                {
                    PDebug.Tag("Program", "CreateSubKey problem!" + ex.Message);
                }

                product.Close();

                return false;
            }

            product.Close();

            // A clock set earlier than the build's release date is rejected, so the demo window
            // cannot be stretched by winding the date back.
            if (transposedDate < releaseBuildDate)
            {
                string msg = "Please set your computer's date accurately." +
                             string.Format("\n\nCurrent date: {0}\n\nFor support contact: {1}", DateTime.Now.ToShortDateString(), contactEmail);

                MessageBox.Show(msg, 
                                "Mobius -- Inaccurate Date Setting", 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Stop);

                return false;
            }

            // Create a message box to prevent the user from seeing a vanishing window of demo daya remaining.        
            TimeSpan runLength = (DateTime.Now - firstRunDate);
            // Whole days are truncated and then 1 is added, so the first day counts as day 1. For
            // example, 0.5 days elapsed gives day 1, and 44.2 days gives day 45.
            int runTime = (int)runLength.TotalDays + 1;
                        
            string finalMsg = string.Format("This is day {0} of your {1} day demo period." +
                                            "\n\nFor support contact: {2}", runTime, demoTimeLimit_days, contactEmail);

            MessageBox.Show(finalMsg, 
                            "Mobius -- Demo Period",
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Warning);
            
            return true;
        }

        /// <summary>
        /// Returns the stored first-run date. When the value is absent, it records the current
        /// local time as the first run and returns that. If the stored value is not a long, the
        /// cast throws, nothing is written, and the current time is returned.
        /// </summary>
        private static DateTime VerifyInstallDateFromRegistry()
        {
            RegistryKey product = Registry.LocalMachine;

            string RUNSubKey = string.Format(@"Software\{0}\{1}\{2}", SvnInfo.CopyrightHolder, SvnInfo.Name, SvnInfo.VersionNumber);

            RegistryKey RUNkey = null;

            DateTime firstRunDate = DateTime.Now;

            bool bFirstRunDateSet = false;

            try
            {
                RUNkey = product.OpenSubKey(RUNSubKey);

                if (RUNkey != null)
                {
                    Object o = RUNkey.GetValue("firstrun");

                    if (o != null)
                    {
                        firstRunDate = DateTime.FromBinary((long)o);

                        bFirstRunDateSet = true;
                    }

                    RUNkey.Close();
                }

                if (!bFirstRunDateSet)
                {
                    WriteFirstRunDateToRegistry(firstRunDate);
                }
            }
            catch (Exception ex)
            {
                PDebug.Tag("Program", "Unable to open the RUN subkey! " + ex.Message);
            }

            product.Close();

            return firstRunDate;
        }
    }
}
