using System;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;
using static System.Environment;
using Windows.Storage;
using Uninstaller;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Uininstallexe
{
    class Program
    {
        UninstallManager m_uninstallManager = new UninstallManager();
        delegate void NoArgDelegate();
        delegate void OneArgDelegate(int arg);
        delegate void TwoArgDelegate(string arg, int arg2);
        public int exitcode;
        /// <summary>
        /// This is the root of CommonApplicationData, such as "C:\". Every path below is appended
        /// to it directly, so it relies on the trailing separator.
        /// </summary>
        static string ospath = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

        /// <summary>
        /// The return value is the process exit code. An unknown option or no arguments returns 0
        /// without touching any files or keys.
        /// </summary>
        static int Main(string[] args)
        {
            Program UES = new Program();
            // This local holds the code that gets returned. UES.exitcode is a separate field.
            int exitcode = 0;
            if (args == null || args.Length == 0)
            {
                return 0;
            }
            if (args[0] == "-LogPackaging")
            {
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "Armoury Crate Uninstall Tool";
                    eventLog.WriteEntry("[ACUT][" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "] Uninstall start.", EventLogEntryType.Information);
                }
                UES.exitcode = 0;
                // ShowLog also creates this folder, so the check only matters before the first log
                // line.
                if (!Directory.Exists(GlobalVariables.Logpath))
                {
                    Directory.CreateDirectory(GlobalVariables.Logpath);
                }
                UES.m_uninstallManager.ShowLog($"Tool Version : {Assembly.GetExecutingAssembly().GetName().Version.ToString()}");
                UES.m_uninstallManager.ShowLog($"===== Log Packaging =====");
                // Each block copies one folder when it exists and otherwise logs which one is
                // missing. The empty catch means any exception skips the remaining copies, yet the
                // option still returns 0.
                try
                {
                    #region PackageLog

                    //Get Live Log
                    if (Directory.Exists(ospath + @"ProgramData\BRIVERIA\ARMOURY CRATE Diagnosis\"))
                    {
                        if (!Directory.Exists(GlobalVariables.Logpath + "ACDiagnosis"))
                        {
                            Directory.CreateDirectory(GlobalVariables.Logpath + "ACDiagnosis");
                        }
                        CommonFunction.DirectoryCopy(ospath + @"ProgramData\BRIVERIA\ARMOURY CRATE Diagnosis\", GlobalVariables.Logpath + @"ACDiagnosis", true);
                    }
                    else
                    {
                        UES.m_uninstallManager.ShowLog("ARMOURY CRATE Diagnosis folder doesn't exist.");
                    }

                    if (Directory.Exists(ospath + @"ProgramData\BRIVERIA\ROG Live Service\"))
                    {
                        if (!Directory.Exists(GlobalVariables.Logpath + "RLS"))
                        {
                            Directory.CreateDirectory(GlobalVariables.Logpath + "RLS");
                        }
                        CommonFunction.fileCopybyExtensionName(ospath + @"ProgramData\BRIVERIA\ROG Live Service\", GlobalVariables.Logpath + @"RLS", "");
                    }
                    else
                    {
                        UES.m_uninstallManager.ShowLog("RLS folder doesn't exist.");
                    }

                    if (Directory.Exists(ospath + @"ProgramData\BRIVERIA\RogAura30"))
                    {
                        if (!Directory.Exists(GlobalVariables.Logpath + "AC30"))
                        {
                            Directory.CreateDirectory(GlobalVariables.Logpath + "AC30");
                        }
                        CommonFunction.fileCopybyExtensionName(ospath + @"ProgramData\BRIVERIA\RogAura30", GlobalVariables.Logpath + @"AC30", "");
                    }
                    else
                    {
                        UES.m_uninstallManager.ShowLog("AC30Log folder doesn't exist.");
                    }

                    if (Directory.Exists(ospath + @"ProgramData\BRIVERIA\Update\"))
                    {
                        if (!Directory.Exists(GlobalVariables.Logpath + "Update"))
                        {
                            Directory.CreateDirectory(GlobalVariables.Logpath + "Update");
                        }
                        CommonFunction.DirectoryCopy(ospath + @"ProgramData\BRIVERIA\Update\", GlobalVariables.Logpath + @"Update", true);
                    }
                    else
                    {
                        UES.m_uninstallManager.ShowLog("UpdateLog folder doesn't exist.");
                    }

                    if (Directory.Exists(ospath + @"ProgramData\BRIVERIA\ALL\"))
                    {
                        if (!Directory.Exists(GlobalVariables.Logpath + "ALL"))
                        {
                            Directory.CreateDirectory(GlobalVariables.Logpath + "ALL");
                        }
                        CommonFunction.DirectoryCopy(ospath + @"ProgramData\BRIVERIA\ALL\", GlobalVariables.Logpath + @"ALL", true);
                    }
                    else
                    {
                        UES.m_uninstallManager.ShowLog("LoaderLog folder doesn't exist.");
                    }

                    if (Directory.Exists(ospath + @"ProgramData\BRIVERIA\ARMOURY CRATE Service\"))
                    {
                        if (!Directory.Exists(GlobalVariables.Logpath + "ACS"))
                        {
                            Directory.CreateDirectory(GlobalVariables.Logpath + "ACS");
                        }
                        CommonFunction.DirectoryCopy(ospath + @"ProgramData\BRIVERIA\ARMOURY CRATE Service\", GlobalVariables.Logpath + @"ACS", true);
                        // Per-user session logs are merged into the same ACS folder, and files
                        // with the same name are overwritten.
                        if (Directory.Exists(GlobalVariables.ACSUserSessionLogPath))
                        {
                            CommonFunction.DirectoryCopy(GlobalVariables.ACSUserSessionLogPath, GlobalVariables.Logpath + @"ACS", true);
                        }
                    }
                    else
                    {
                        UES.m_uninstallManager.ShowLog("ACService doesn't exist.");
                    }

                    {
                        if (Directory.Exists(GlobalVariables.CreatorFolderPath))
                        {
                            if (!Directory.Exists(GlobalVariables.Logpath + "Creator"))
                            {
                                Directory.CreateDirectory(GlobalVariables.Logpath + "Creator");
                            }

                            if (File.Exists(GlobalVariables.CreatorFolderPath + "DebugLog.log"))
                            {
                                File.Copy(GlobalVariables.CreatorFolderPath + "DebugLog.log", GlobalVariables.Logpath + @"\Creator\DebugLog.log", true);
                            }

                            if (File.Exists(GlobalVariables.CreatorFolderPath + "LastPlayScript.xml"))
                            {
                                File.Copy(GlobalVariables.CreatorFolderPath + "LastPlayScript.xml", GlobalVariables.Logpath + @"\Creator\LastPlayScript.xml", true);
                            }
                            if (File.Exists(ospath + @"Program Files (x86)\LightingService\script\LastScript.xml"))
                            {
                                File.Copy(ospath + @"Program Files (x86)\LightingService\script\LastScript.xml", GlobalVariables.Logpath + @"\Creator\LastScript.xml", true);
                            }
                        }
                        else
                        {
                            UES.m_uninstallManager.ShowLog("UI folder doesn't exist.");
                        }
                    }

                    if (Directory.Exists(GlobalVariables.ACFolderPath))
                    {
                        if (!Directory.Exists(GlobalVariables.Logpath + "AC"))
                        {
                            Directory.CreateDirectory(GlobalVariables.Logpath + "AC");
                        }
                        CommonFunction.DirectoryCopy(GlobalVariables.ACFolderPath, GlobalVariables.Logpath + @"AC", true);
                    }
                    else
                    {
                        UES.m_uninstallManager.ShowLog("AC folder doesn't exist.");
                    }

                    // WindowsTemp is always created. The tests expect only some .log files here,
                    // such as AURA_setup.log but not other.log.
                    if (!Directory.Exists(GlobalVariables.Logpath + "WindowsTemp"))
                    {
                        Directory.CreateDirectory(GlobalVariables.Logpath + "WindowsTemp");
                    }
                    CommonFunction.fileCopybyFileName(ospath + @"Windows\Temp\", GlobalVariables.Logpath + @"WindowsTemp", ".log");

                    // This folder is created even when the source is missing, so the output can
                    // hold an empty AcSdkInsLog.
                    if (!Directory.Exists(GlobalVariables.Logpath + @"AcSdkInsLog"))
                    {
                        Directory.CreateDirectory(GlobalVariables.Logpath + @"AcSdkInsLog");
                    }

                    if (Directory.Exists(GlobalVariables.AcSdkInsLog))
                    {
                        // Only .txt and .log files are copied. The tests expect install.dat to be
                        // left out.
                        CommonFunction.fileCopybyExtensionName(GlobalVariables.AcSdkInsLog, GlobalVariables.Logpath + @"AcSdkInsLog", ".txt");
                        CommonFunction.fileCopybyExtensionName(GlobalVariables.AcSdkInsLog, GlobalVariables.Logpath + @"AcSdkInsLog", ".log");
                    }
                    else
                    {
                        UES.m_uninstallManager.ShowLog("AcSdkInsLog folder doesn't exist.");
                    }

                    #endregion
                }
                catch (Exception)
                {
                }
                // Log packaging never zips or encrypts anything. It leaves the copies in the log
                // folder.
                return 0;
            }

            if (args[0] == "-Uninstall_Service")
            {
                UES.m_uninstallManager.ShowLog("===== Uninstall Start =====");
                UES.m_uninstallManager.ShowLog("set Diagnosis Enable key to 0");
                // The diagnosis key is set to 0 before any uninstall step, so it stays 0 even when
                // every step fails.
                CommonFunction.setDiagnosisEnablekey("0");
                // With the flag at "1111", only the Wise path runs and the flag is left unchanged.
                // Otherwise the normal path runs first and Wise is the fallback.
                if (CommonFunction.Getregistry_errorflag().Equals("1111"))
                {
                    // The explicit cast goes through ACExitCode's implicit int operator.
                    exitcode = (int)UES.m_uninstallManager.WiseUninstall_Service();
                    if (exitcode == 0)
                    {
                        // The fonts key is deleted only on this "1111" success path.
                        CommonFunction.Delete_ASUSregpath_viaSubKeyName("ROG Fonts");
                        UES.m_uninstallManager.ShowLog("Wise Uninstall ...");
                        return 0;
                    }
                    else
                    {
                        UES.m_uninstallManager.ShowLog("Wise Uninstall Fail ...");
                        UES.PackageLog(exitcode);
                        // Callers see 1 on failure, not the ACExitCode value; the value appears
                        // only in the packaged log.
                        return 1;
                    }
                }
                else
                {
                    exitcode = (int)UES.m_uninstallManager.Uninstall_Service();
                    if (exitcode != 0)
                    {
                        UES.exitcode = exitcode;
                        exitcode = (int)UES.m_uninstallManager.WiseUninstall_Service();
                        UES.exitcode = exitcode;
                        if (exitcode == 0)
                        {
                            UES.m_uninstallManager.ShowLog("Wise Uninstall ...");
                            // The flag is reset to 0 only when the Wise fallback succeeded. A
                            // normal-path success leaves it as it was.
                            CommonFunction.writeregistry_errorflag(0);
                            return 0;
                        }
                        else
                        {
                            UES.m_uninstallManager.ShowLog("Wise Uninstall Fail ...");
                            UES.PackageLog(exitcode);
                            return 1;
                        }
                    }
                    else
                    {
                        UES.m_uninstallManager.ShowLog("Uninstall_Service result = 0");
                        return 0;
                    }
                }
            }

            if (args[0] == "-UninstallFanControlService")
            {
                exitcode = (int)UES.m_uninstallManager.Uninstall_FanControlService();
                if (exitcode == 0)
                {
                    UES.m_uninstallManager.ShowLog("UninstallFanControlService Success");
                }
                else
                {
                    // Every failure from the fan control uninstall is collapsed to exit code 1.
                    exitcode = 1; // error uninstall this service code
                    UES.exitcode = exitcode;
                    UES.m_uninstallManager.ShowLog("UninstallFanControlService Fail");
                    UES.PackageLog(exitcode);
                    return 1;
                }

                return 0;
            }

            if (args[0] == "-Uninstall_DeviceView")
            {
                  // When includeModleApp returns true, the DeviceView step is skipped entirely and
                  // 0 is returned. The tests trigger this with a second app key under WebAC.
                  if (!CommonFunction.includeModleApp())
                  {
                    UES.m_uninstallManager.ShowLog("Uninstall_DeviceView");

                    if (CommonFunction.Getregistry_errorflag().Equals("1111"))
                    {
                        exitcode = (int)UES.m_uninstallManager.WiseUninstall_DeviceView();
                        UES.exitcode = exitcode;
                        if (exitcode == 0)
                        {
                            UES.m_uninstallManager.ShowLog("Wise DeviceView Uninstall ...");
                            return 0;
                        }
                        else
                        {
                            UES.m_uninstallManager.ShowLog("Wise DeviceView Uninstall Fail ...");
                            UES.PackageLog(exitcode);
                            return 1;
                        }
                    }
                    else
                    {
                        exitcode = (int)UES.m_uninstallManager.Uninstall_DeviceView();
                        if (exitcode != 0)
                        {
                            UES.exitcode = exitcode;
                            exitcode = (int)UES.m_uninstallManager.WiseUninstall_DeviceView();
                            UES.exitcode = exitcode;

                            if (exitcode == 0)
                            {
                                UES.m_uninstallManager.ShowLog("Wise DeviceView Uninstall ...");
                                CommonFunction.writeregistry_errorflag(0);
                                return 0;
                            }
                            else
                            {
                                UES.m_uninstallManager.ShowLog("Wise DeviceView Uninstall Fail ...");
                                UES.PackageLog(exitcode);
                                return 1;
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                  }
                  else
                   {
                      UES.m_uninstallManager.ShowLog("SKip -Uninstall_DeviceView");
                      return 0;
                   }
            }

            if (args[0] == "-Uninstall_Hal")
            {
                if (CommonFunction.Getregistry_errorflag().Equals("1111"))
                {
                    exitcode = (int)UES.m_uninstallManager.WiseUninstall_DeviceHal();
                    UES.exitcode = exitcode;
                    if (exitcode == 0)
                    {
                        UES.m_uninstallManager.ShowLog("Wise Hal Uninstall ...");
                        return 0;
                    }
                    else
                    {
                        UES.m_uninstallManager.ShowLog("Wise Hal Uninstall Fail ...");
                        UES.PackageLog(exitcode);
                        return 1;
                    }
                }
                else
                {

                    exitcode = (int)UES.m_uninstallManager.Uninstall_DeviceHal();

                    // 3010 is accepted only on the normal path. The Wise path reports only success
                    // or failure.
                    if (exitcode == 0 || exitcode == 3010)
                    {
                        return 0;
                    }
                    else
                    {
                        UES.exitcode = exitcode;
                        exitcode = (int)UES.m_uninstallManager.WiseUninstall_DeviceHal();
                        UES.exitcode = exitcode;
                        if (exitcode == 0)
                        {
                            UES.m_uninstallManager.ShowLog("Wise Hal Uninstall ...");
                            CommonFunction.writeregistry_errorflag(0);
                            return 0;
                        }
                        else
                        {
                            UES.m_uninstallManager.ShowLog("Skip Wise Hal Uninstall ...");
                            UES.PackageLog(exitcode);
                            return 1;
                        }
                    }
                }
            }

            if (args[0] == "-Uninstall_UWP")
            {
                // The UWP result is kept while the diagnosis key and end marker are written
                // regardless of outcome.
                exitcode = (int)UES.m_uninstallManager.Uninstall_UWP();

                // Check Omaha reg
                if (CommonFunction.GetOmahaClient().Equals("0"))
                {
                    UES.m_uninstallManager.ShowLog($"Omaha reg does not exist");
                }
                else
                {
                    UES.m_uninstallManager.ShowLog($"Omaha reg exist");
                }

                UES.m_uninstallManager.ShowLog("set Diagnosis Enable key to 4");
                // The key becomes 4 even when package removal failed.
                CommonFunction.setDiagnosisEnablekey("4");
                UES.m_uninstallManager.ShowLog("===== Uninstall End =====");
                if (exitcode == 0)
                {
                    System.Threading.Thread.Sleep(100);
                    // The flag is reset to 0 only after a successful removal and only when it is
                    // not "1111".
                    if (!CommonFunction.Getregistry_errorflag().Equals("1111"))
                    {
                        CommonFunction.writeregistry_errorflag(0);
                    }
                }
                else
                {
                    UES.exitcode = exitcode;
                }
                // Unlike the other options, the log is packaged on success too. The raw ACExitCode
                // value is returned rather than 1.
                UES.PackageLog(exitcode);
                return exitcode;
            }

            return 0;
        }

        /// <summary>
        /// This logs the result, then blocks until packaging finishes so Main cannot return before
        /// the encrypted package is written.
        /// </summary>
        private void PackageLog(int result)
        {
            m_uninstallManager.ShowLog($"Uninstall Result : {result.ToString()}");
            m_uninstallManager.ShowLog($"===== PackageLog =====");
            Task.Run(async () =>
            {
                await PackageLog();
            }).Wait();
        }
        static async Task PackageLog()
        {
            try
            {
                #region PackageLog
                //Create Log folder
                {
                    // The zip is built from a temp copy. If ACUTLog is missing, the temp folder is
                    // never created, CreateFromDirectory throws, and the catch below cleans up.
                    if (Directory.Exists(ospath + @"ProgramData\BRIVERIA\ACUTLog\"))
                    {
                        Directory.CreateDirectory(ospath + @"ProgramData\BRIVERIA\ACUTLogtemp\");
                        CommonFunction.DirectoryCopy(ospath + @"ProgramData\BRIVERIA\ACUTLog\", ospath + @"ProgramData\BRIVERIA\ACUTLogtemp\", true);
                    }
                    // ZipFile.CreateFromDirectory throws when the destination exists, so any
                    // earlier zip is removed first.
                    if (File.Exists(ospath + @"ProgramData\BRIVERIA\ACUTLog.zip"))
                    {
                        File.Delete(ospath + @"ProgramData\BRIVERIA\ACUTLog.zip");
                    }

                    ZipFile.CreateFromDirectory(ospath + @"ProgramData\BRIVERIA\ACUTLogtemp\", ospath + @"ProgramData\BRIVERIA\ACUTLog.zip");
                    // Both folders are removed after zipping. Later ShowLog calls recreate the log
                    // folder from scratch.
                    Directory.Delete(ospath + @"ProgramData\BRIVERIA\ACUTLog\", true);
                    Directory.Delete(ospath + @"ProgramData\BRIVERIA\ACUTLogtemp\", true);
                }

                #region Encryption
                // Key and IV come from the app config and must match whatever decrypts the
                // package. The tests read the same pair as Base64.
                string decryptokey = System.Configuration.ConfigurationManager.AppSettings["LogEncryptionKey"];
                string decryptoIV = System.Configuration.ConfigurationManager.AppSettings["LogEncryptionIV"];
                SecureAES aES = new SecureAES();
                StorageFile PackageLog = await GetFileAsync(await StorageFolder.GetFolderFromPathAsync(ospath + @"ProgramData\BRIVERIA\"), "ACUTLog.zip");
                // The tests expect the output as ACUTLog_*.logE under the Temp folder of
                // LocalApplicationData, not beside the zip.
                await aES.EncryptAesFileAsync(PackageLog, decryptokey, decryptoIV);
                #endregion
                // The plain zip is deleted so only the encrypted package remains.
                File.Delete(ospath + @"ProgramData\BRIVERIA\ACUTLog.zip");

                #endregion
            }
            catch (Exception)
            {
                // On any failure, the plain zip and both folders are removed so no unencrypted
                // copy is left. File.Delete does not throw for a missing file.
                File.Delete(ospath + @"ProgramData\BRIVERIA\ACUTLog.zip");
                if (Directory.Exists(ospath + @"ProgramData\BRIVERIA\ACUTLog\"))
                    Directory.Delete(ospath + @"ProgramData\BRIVERIA\ACUTLog\", true);
                if (Directory.Exists(ospath + @"ProgramData\BRIVERIA\ACUTLogtemp\"))
                    Directory.Delete(ospath + @"ProgramData\BRIVERIA\ACUTLogtemp\", true);
            }
        }

        /// <summary>
        /// A null folder gives a null file. StorageFolder.GetFileAsync throws when the file is
        /// missing.
        /// </summary>
        public static async Task<StorageFile> GetFileAsync(StorageFolder folder, string filename)
        {
            StorageFile sf = null;
            if (folder != null)
                sf = await folder.GetFileAsync(filename);
            return sf;
        }
    }
}
