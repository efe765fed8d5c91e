/*
 * Helpers for stopping services and processes before an uninstall, reading and writing HKLM
 * registry values, and copying directory contents. StopAllService drives the shutdown through
 * killProcess, ProcessExist, StopService and ServiceStatus, and returns the number of the first
 * step that failed. The registry getters share one pattern: open a base view, walk down subkeys,
 * and return the value, or "0" (0 for the count) when a key or value is missing or anything
 * throws, so a stored zero looks the same as a missing value. The error flag and retry count are
 * written under the same subkey that their getters read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.IO;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;

namespace Uninstaller
{
    class CommonFunction
    {
        /// <summary>
        /// Runs the shutdown in fixed order: the update process, then three services, each only
        /// after the previous step succeeded. Returns 0 on success, 1 if the update process
        /// survives the kill, and 2, 3 or 4 if the first, second or third service is still not
        /// stopped. A service that is not installed reads as "Stopped" through ServiceStatus, so it
        /// passes its step.
        /// </summary>
        public static int StopAllService()
        {
            int iReturn = 0;
            int i = 0;
            i = 0;
            // The process is killed first and given two seconds to exit; if any instance is still
            // listed, the method returns 1 without touching the services.
            killProcess("BriveriaUpdate");
            System.Threading.Thread.Sleep(2000);
            if (ProcessExist("BriveriaUpdate"))
            {
                iReturn = 0x01;
                return iReturn;
            }


            
            i = 0;
            StopService("ArmouryCrateService");

            // Polls every two seconds until the service reports Stopped or i passes 5; i grows by
            // one per sleep, so at most six polls and about twelve seconds. StopService already
            // blocked while the service was Running, so this loop mainly covers StopPending.
            do
            {
                System.Threading.Thread.Sleep(2000);
                i = i + 1;
            } while (!(ServiceStatus("ArmouryCrateService") == "Stopped") && !(i > 5));
            // i > 5 means six sleeps ran; this also holds when the service reached Stopped on the
            // sixth poll, and the kills then run against processes that may already have exited.
            if (i > 5)
            {

                killProcess("ArmouryCrate.Service");
                killProcess("ArmouryCrate.UserSessionHelper");
                System.Threading.Thread.Sleep(2000);
            }
            // Re-checked after the optional kills; a service still running or pending ends the
            // sequence with 2, and the later services are not stopped.
            if (ServiceStatus("ArmouryCrateService") != "Stopped")
            {
                iReturn = 0x02;
                return iReturn;
            }
            i = 0;
            StopService("LightingService");
            do
            {
                System.Threading.Thread.Sleep(2000);
                i = i + 1;

            } while (!(ServiceStatus("LightingService") == "Stopped") && !(i > 5));

            if (i > 5)
            {

                killProcess("LightingService");
                System.Threading.Thread.Sleep(2000);
            }
            if (ServiceStatus("LightingService") != "Stopped")
            {
                iReturn = 0x03;
                return iReturn;
            }
            // i must be reset here because the previous loop leaves it at its final count, which
            // would end the next loop early.
            i = 0;
            StopService("ROG Live Service");
            do
            {
                System.Threading.Thread.Sleep(2000);
                i = i + 1;
            } while (!(ServiceStatus("ROG Live Service") == "Stopped") && !(i > 5));
            if (i > 5)
            {

                killProcess("ROGLiveService");
                System.Threading.Thread.Sleep(2000);
            }
            if (ServiceStatus("ROG Live Service") != "Stopped")
            {
                iReturn = 0x04;
                return iReturn;
            }
            return iReturn;
            
        }

        /// <summary>
        /// Finds the service by exact, case-sensitive ServiceName, not display name; if none
        /// matches, nothing happens. Only a Running service is stopped; StartPending, Paused and
        /// other states are left as they are.
        /// </summary>
        public static void StopService(string target)
        {
            foreach (ServiceController sc in ServiceController.GetServices())
            {
                if (sc.ServiceName == target)
                {
                    ServiceController selectService = new ServiceController(target);
                    if (selectService.Status == ServiceControllerStatus.Running)
                    {

                        selectService.Stop();
                        // Status is cached until Refresh, so the refresh is what lets this loop
                        // end. The wait has no upper bound and ends once the status leaves
                        // Running, which may be StopPending rather than Stopped.
                        while (selectService.Status == ServiceControllerStatus.Running)
                        {
                            System.Threading.Thread.Sleep(500);
                            selectService.Refresh();
                        }
                        Console.WriteLine("Stop" + target);

                    }


                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors StopService: only a Stopped service is started, and the wait ends as soon as the
        /// status leaves Stopped, which can be StartPending, so the service may not be Running yet
        /// on return.
        /// </summary>
        public static void StartService(string target)
        {
            foreach (ServiceController sc in ServiceController.GetServices())
            {
                if (sc.ServiceName == target)
                {
                    ServiceController selectService = new ServiceController(target);
                    if (selectService.Status == ServiceControllerStatus.Stopped)
                    {

                        selectService.Start();
                        while (selectService.Status == ServiceControllerStatus.Stopped)
                        {
                            System.Threading.Thread.Sleep(500);
                            selectService.Refresh();

                        }
                        Console.WriteLine("Start" + target);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Maps the service status to its enum name as a string. The default is "Stopped", so a
        /// service that is not installed also reports "Stopped", and callers cannot tell the two
        /// apart.
        /// </summary>
        public static string ServiceStatus(string target)
        {
            string rtValue = "Stopped";
            foreach (ServiceController sc in ServiceController.GetServices())
            {

                if (sc.ServiceName == target)
                {
                    ServiceController selectService = new ServiceController(target);
                    // The controller fetches Status once and caches it, so every branch below
                    // compares against the same snapshot.
                    if (selectService.Status == ServiceControllerStatus.Running)
                    {

                        rtValue = "Running";
                    }
                    else if (selectService.Status == ServiceControllerStatus.ContinuePending)
                    {

                        rtValue = "ContinuePending";
                    }
                    else if (selectService.Status == ServiceControllerStatus.Paused)
                    {

                        rtValue = "Paused";
                    }
                    else if (selectService.Status == ServiceControllerStatus.PausePending)
                    {

                        rtValue = "PausePending";
                    }
                    else if (selectService.Status == ServiceControllerStatus.StartPending)
                    {

                        rtValue = "StartPending";
                    }
                    else if (selectService.Status == ServiceControllerStatus.Stopped)
                    {

                        rtValue = "Stopped";
                    }
                    else if (selectService.Status == ServiceControllerStatus.StopPending)
                    {

                        rtValue = "StopPending";
                    }

                    break;

                }
            }
            return rtValue;
        }

        /// <summary>
        /// Kills every process whose name, without extension, matches exactly. An exception from
        /// Kill, for example when access is denied or the process has just exited, is not caught
        /// and propagates through StopAllService.
        /// </summary>
        static private void killProcess(string processname)
        {
            foreach (Process pro in Process.GetProcesses())
            {
                if (pro.ProcessName == processname)
                {
                    pro.Kill();
                }
            }
        }

        /// <summary>
        /// Returns true at the first process whose name matches exactly, using case-sensitive
        /// string equality.
        /// </summary>
        static private bool ProcessExist(string processname)
        {
            foreach (Process pro in Process.GetProcesses())
            {
                if (pro.ProcessName == processname)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes Flag as a string value under the 64-bit HKLM view, creating the key path if it is
        /// missing, which needs administrator rights.
        /// </summary>
        public static void writeregistry_errorflag(int flag)
        {
            // Registry64 targets the native branch on 64-bit Windows even from a 32-bit process,
            // which matches the getters that also open Registry64.
            RegistryKey registry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey("SOFTWARE\\BRIVERIA\\");
            registry.CreateSubKey("ACUninstallTool");
            RegistryKey ArmouryCratereg = registry.OpenSubKey("ACUninstallTool", true);
            ArmouryCratereg.SetValue("Flag", flag.ToString());
            ArmouryCratereg.Close();


        }
        /// <summary>
        /// Returns the stored Flag text, or "0" when the key or value is missing or anything
        /// throws.
        /// </summary>
        public static string Getregistry_errorflag()
        {
            try
            {
                RegistryKey registry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
                // OpenSubKey returns null for a missing key; the next OpenSubKey call then throws
                // NullReferenceException, which the catch turns into "0".
                registry = registry.OpenSubKey("SOFTWARE\\BRIVERIA\\");
                
                // Opened writable although it is only read; if write access is denied, the call
                // throws SecurityException and the method returns "0".
                registry = registry.OpenSubKey("ACUninstallTool", true);
                if (registry != null)
                {
                    if (registry.GetValue("Flag") != null)
                    {
                        string name = registry.GetValue("Flag").ToString();
                        registry.Close();
                        return name;
                    }
                    else
                    {
                        registry.Close();
                        return "0";
                    }

                }
                else
                {
                    return "0";
                }
            }
            catch (Exception E)
            {
                return "0";

            }
        }

        /// <summary>
        /// Stores TryCount as a decimal string under the same key as Flag, so 3 becomes "3";
        /// Getregistry_retrycount parses it back.
        /// </summary>
        public static void writeregistry_retrycount(int count)
        {
            RegistryKey registry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey("SOFTWARE\\BRIVERIA\\");
            registry.CreateSubKey("ACUninstallTool");
            RegistryKey ArmouryCratereg = registry.OpenSubKey("ACUninstallTool", true);
            ArmouryCratereg.SetValue("TryCount", count.ToString());
            ArmouryCratereg.Close();


        }
        public static int Getregistry_retrycount()
        {
            try
            {
                RegistryKey registry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
                registry = registry.OpenSubKey("SOFTWARE\\BRIVERIA\\");
                registry = registry.OpenSubKey("ACUninstallTool", true);
                if (registry != null)
                {
                    if (registry.GetValue("TryCount") != null)
                    {
                        string count = registry.GetValue("TryCount").ToString();
                        registry.Close();
                        // int.Parse throws on non-numeric text such as "abc", and the catch maps
                        // that to 0 as well.
                        return int.Parse(count);
                    }
                    else
                    {

                        return 0;
                    }

                }
                else
                {
                    return 0;
                }
            }
            catch (Exception E)
            {
                return 0;

            }
        }

        /// <summary>
        /// Reads the version value from the Update key in the 32-bit view, which on 64-bit Windows
        /// is the WOW6432Node branch; "0" means missing or failed.
        /// </summary>
        public static string GetOmahaClient()
        {
            try
            {
                RegistryKey registry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32);
                registry = registry.OpenSubKey("SOFTWARE\\BRIVERIA\\");

                registry = registry.OpenSubKey("Update", true);
                if (registry != null)
                {
                    if (registry.GetValue("version") != null)
                    {
                        string name = registry.GetValue("version").ToString();
                        registry.Close();
                        return name;
                    }
                    else
                    {
                        registry.Close();
                        return "0";
                    }

                }
                else
                {
                    return "0";
                }
            }
            catch (Exception E)
            {
                return "0";

            }
        }

        /// <summary>
        /// Deletes the named subkey and everything below it under the 64-bit HKLM software key,
        /// creating the parent first if it is absent. A missing subkey makes DeleteSubKeyTree throw
        /// ArgumentException; that and every other failure are swallowed, so callers get no signal.
        /// </summary>
        public static void Delete_ASUSregpath_viaSubKeyName(string SubKeyName)
        {

            try
            {
                RegistryKey HKLM_LocalM = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey registrypathReg = HKLM_LocalM.CreateSubKey("SOFTWARE\\BRIVERIA\\");
                registrypathReg.DeleteSubKeyTree(SubKeyName);
                HKLM_LocalM.Close();
                registrypathReg.Close();


            }
            catch (Exception E)
            {


            }
        }

        /// <summary>
        /// Reads value keyname from HKLM\keypath\subkey in the 64-bit view; keypath and subkey are
        /// opened in two steps, and either may span several levels. Returns "0" when anything is
        /// missing or throws.
        /// </summary>
        public static string GetHKLM_registrvianame(string keypath, string subkey, string keyname)
        {
            try
            {
                RegistryKey registry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64); //因檢查的registry已經指向x64的位置，此處也要依此去抓
                registry = registry.OpenSubKey(keypath);

                registry = registry.OpenSubKey(subkey, true);
                if (registry != null)
                {
                    if (registry.GetValue(keyname) != null)
                    {
                        string name = registry.GetValue(keyname).ToString();
                        registry.Close();
                        return name;
                    }
                    else
                    {
                        registry.Close();
                        return "0";
                    }

                }
                else
                {
                    return "0";
                }
            }
            catch (Exception E)
            {
                return "0";

            }
        }

        /// <summary>
        /// Same lookup as GetHKLM_registrvianame but in the 32-bit view, so on 64-bit Windows it
        /// reads the WOW6432Node copy.
        /// </summary>
        public static string GetHKLMx86_registrvianame(string keypath, string subkey, string keyname)
        {
            try
            {
                RegistryKey registry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32);
                registry = registry.OpenSubKey(keypath);
                registry = registry.OpenSubKey(subkey, true);
                if (registry != null)
                {
                    if (registry.GetValue(keyname) != null)
                    {
                        string name = registry.GetValue(keyname).ToString();
                        registry.Close();
                        return name;
                    }
                    else
                    {
                        registry.Close();
                        return "0";
                    }

                }
                else
                {
                    return "0";
                }
            }
            catch (Exception E)
            {
                return "0";

            }
        }

        /// <summary>
        /// Sets EnableLog in both the 64-bit and 32-bit views. With the DWord kind, SetValue
        /// converts the string to an integer, so keyvalue must be numeric such as "1"; otherwise
        /// ArgumentException is thrown and swallowed, and if that happens in the first view the
        /// second is skipped.
        /// </summary>
        public static void setDiagnosisEnablekey(string keyvalue)
        {
            try
            {

                RegistryKey registryKey64 = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey registry = registryKey64.CreateSubKey("SOFTWARE\\BRIVERIA\\");
                // Only the parent is created; if the diagnosis subkey is absent in a view, that
                // view is left untouched.
                RegistryKey registrypathReg = registry.OpenSubKey("ARMOURY CRATE Diagnosis", true);

                if (registrypathReg!=null)
                {
                    registrypathReg.SetValue("EnableLog", keyvalue, RegistryValueKind.DWord);
                    
                }

                RegistryKey registryKey32 = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32);
                registry = registryKey32.CreateSubKey("SOFTWARE\\BRIVERIA\\");
                registrypathReg = registry.OpenSubKey("ARMOURY CRATE Diagnosis", true);

                if (registrypathReg != null)
                {
                    registrypathReg.SetValue("EnableLog", keyvalue, RegistryValueKind.DWord);

                }
             
                if (registrypathReg != null)
                {
                    registrypathReg.Close();
                }
                if(registryKey32 != null)
                {
                    registryKey32.Close();
                }
                

            }
            catch (Exception E)
            {


            }
        }
        /// <summary>
        /// Returns true when the 32-bit WebAC key has any subkey whose name is not exactly
        /// "Fiirmware" (case-sensitive). Subkeys {"Fiirmware"} give false, {"Fiirmware", "X"} give
        /// true, and a missing key gives false.
        /// </summary>
        public static bool includeModleApp()
        {
            bool IsInclude = false;
            string keyPath = "SOFTWARE\\BRIVERIA\\WebAC";
            using (RegistryKey keySubKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(keyPath))
            {
                if (keySubKey != null)
                {
                    foreach (string subkeyName in keySubKey.GetSubKeyNames())
                    {

                        if (!subkeyName.Equals("Fiirmware"))
                        {
                            IsInclude = true;
                        }

                    }
                }
            }

            return IsInclude;
        }              

        /// <summary>
        /// Copies every file of sourceDirName into destDirName, overwriting existing files, and
        /// recurses into subdirectories only when copySubDirs is true. A missing source throws
        /// DirectoryNotFoundException; copy errors also propagate.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subdirectories are listed before the destination is created, so a destination inside
            // the source is not in this list at this level and is not copied into itself there.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            // Get the file contents of the directory to copy.
            FileInfo[] files = dir.GetFiles();
                       


            foreach (FileInfo file in files)
            {
                // Create the path to the new copy of the file.
                
                string temppath = Path.Combine(destDirName, file.Name);
                   
                    file.CopyTo(temppath, true);
                
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Copies top-level files of one extension, without recursion. FileInfo.Extension includes
        /// the dot and the comparison is case-sensitive, so ".log" matches "a.log" but not "a.LOG".
        /// </summary>
        public static void fileCopybyExtensionName(string sourceDirName, string destDirName, string ExtensionName)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            // Get the file contents of the directory to copy.
            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
         
                // Create the path to the new copy of the file.

                string temppath = Path.Combine(destDirName, file.Name);
                
                if(file.Extension == ExtensionName)
                {
                    file.CopyTo(temppath, true);
                }
                
                // An empty ExtensionName copies every file. A file with no extension also matches
                // the test above, because its Extension is "", so it is copied twice and the
                // second copy overwrites the first.
                if(ExtensionName == "")
                {
                    file.CopyTo(temppath, true);
                }
                

            }

            
        }
        /// <summary>
        /// Copies top-level files whose extension equals ExtensionName, dot included, and whose
        /// name contains one of the four case-sensitive substrings below; an empty ExtensionName
        /// matches only files without an extension.
        /// </summary>
        public static void fileCopybyFileName(string sourceDirName, string destDirName, string ExtensionName)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            // Get the file contents of the directory to copy.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {

                // Create the path to the new copy of the file.

                string temppath = Path.Combine(destDirName, file.Name);

                if (file.Extension == ExtensionName)
                {
                    if(file.Name.Contains("BRIVERIA")|| file.Name.Contains("AURA") || file.Name.Contains("HAL") || file.Name.Contains("Armoury"))
                    {
                        file.CopyTo(temppath, true);
                    }                   

                }


            }


        }
    }
}
