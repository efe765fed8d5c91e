using System;
using System.IO;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace Uninstaller
{
    class UninstallManager
    {
        // The app packages whose folders GlobalVariables names
        static string[] UWPPackageFamilyNames = { "B9ECED6F.ArmouryCrate_qmba6cd70vzyy", "B9ECED6F.AURACreator_qmba6cd70vzyy" };

        public void ShowLog(string message)
        {
            // Each line is timestamped and goes to the console and to UninstallLog.log. The folder
            // is recreated here because PackageLog deletes it.
            string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}";
            Console.WriteLine(line);
            if (!Directory.Exists(GlobalVariables.Logpath))
            {
                Directory.CreateDirectory(GlobalVariables.Logpath);
            }
            File.AppendAllText(GlobalVariables.Logpath + "UninstallLog.log", line + Environment.NewLine);
        }

        #region Uninstall

        public ACExitCode Uninstall_Service()
        {
            // A kill-process failure stops here, so the service uninstall never runs. Any nonzero
            // result becomes UninstalkillPocessFail.
            ACExitCode exitCode = Uninstall("KillProcess", dllLoader.KillProcessCount, dllLoader.KillProcessResult, ACExitCode.UninstalkillPocessFail);
            if (exitCode.Id != 0)
            {
                return exitCode;
            }
            // No failure code is given, so the library's own result, including 3010, is returned
            // unchanged.
            return Uninstall("ServiceUninstall", dllLoader.ServiceCount, dllLoader.ServiceResult);
        }

        public ACExitCode Uninstall_DeviceView()
        {
            return Uninstall("DeviceUninstall", dllLoader.DeviceCount, dllLoader.DeviceResult);
        }

        public ACExitCode Uninstall_DeviceHal()
        {
            return Uninstall("HalUninstall", dllLoader.HalCount, dllLoader.HalResult);
        }

        public ACExitCode Uninstall_FanControlService()
        {
            return Run("UninstallFanCtrlSvcLib", () => dllLoader.UninstallFanControlService() ? ACExitCode.Done : ACExitCode.UninstallServiceFail);
        }

        public ACExitCode Uninstall_UWP()
        {
            ACExitCode exitCode = ACExitCode.Done;
            PackageManager packageManager = new PackageManager();
            foreach (string familyName in UWPPackageFamilyNames)
            {
                // An empty user security id asks for packages of the current user.
                foreach (Package package in packageManager.FindPackagesForUser(string.Empty, familyName))
                {
                    ShowLog($"Remove {package.Id.FullName}");
                    try
                    {
                        // Wait wraps failures in AggregateException, so GetBaseException gives the
                        // real message. One failed removal does not stop the others.
                        Task.Run(async () => await packageManager.RemovePackageAsync(package.Id.FullName)).Wait();
                    }
                    catch (Exception e)
                    {
                        ShowLog($"Remove {package.Id.FullName} fail : {e.GetBaseException().Message}");
                        exitCode = ACExitCode.UninstallUWPFail;
                    }
                }
            }
            return exitCode;
        }

        #endregion

        #region Wise Uninstall

        public ACExitCode WiseUninstall_Service()
        {
            return Run("WiseUninstall", () => dllLoader.WiseUninstall() ? ACExitCode.Done : ACExitCode.UninstallServiceFail);
        }

        public ACExitCode WiseUninstall_DeviceView()
        {
            return Run("WiseDevicesUninstall", () => dllLoader.WiseDevicesUninstall() ? ACExitCode.Done : ACExitCode.UninstallDeviceViewFail);
        }

        public ACExitCode WiseUninstall_DeviceHal()
        {
            return Run("WiseHalUninstall", () => dllLoader.WiseHalUninstall() ? ACExitCode.Done : ACExitCode.UninstallDeviceHalFail);
        }

        #endregion

        // The library's count, then its result as the exit code (0 succeeded, 3010 reboot required, else failed),
        // or the given failure code for any result but 0
        private ACExitCode Uninstall(string library, Func<int> count, Func<int> result, ACExitCode failure = null)
        {
            return Run(library, () =>
            {
                ShowLog($"{library} count : {count()}");
                int id = result();
                // The int overload keeps the raw result without added high bits, so 3010 stays
                // 3010.
                return failure != null && id != 0 ? failure : new ACExitCode(id, 0);
            });
        }

        private ACExitCode Run(string library, Func<ACExitCode> uninstall)
        {
            try
            {
                ACExitCode exitCode = uninstall();
                ShowLog($"{library} result : {exitCode.Id} {exitCode}");
                return exitCode;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                ShowLog($"{library} : {ACExitCode.DLLError} {e.Message}");
                return ACExitCode.DLLError;
            }
            catch (Exception e)
            {
                // Any other exception becomes UnknownError rather than reaching the caller.
                ShowLog($"{library} : {ACExitCode.UnknownError} {e.Message}");
                return ACExitCode.UnknownError;
            }
        }
    }
}
