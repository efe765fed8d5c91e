using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Linq;
using Xunit;

namespace Uninstaller.Tests
{
    // Each test runs Uninstall.exe under mono as the installer does, on its own copy of the build,
    // its own registry and LocalApplicationData, and its own /ProgramData/BRIVERIA and /Windows/Temp.
    public class UninstallTests
    {
        /// <summary>
        /// The build folder under test comes from the assembly's UninstallFolder metadata.
        /// </summary>
        static string build = typeof(UninstallTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "UninstallFolder").Value;
        static string home = Path.Combine(Path.GetTempPath(), "UninstallTests");
        static string program = Path.Combine(home, "program");
        static string registry = Path.Combine(home, "registry");
        static string data = Path.Combine(home, "data");
        /// <summary>
        /// These absolute paths work because the tool appends Windows paths to "/". MONO_IOMAP lets
        /// mono resolve their backslashes and letter case.
        /// </summary>
        static string briveria = "/ProgramData/BRIVERIA/";
        static string log = briveria + "ACUTLog/LOG/";
        /// <summary>
        /// The tests expect the encrypted packages in this folder.
        /// </summary>
        static string packages = Path.Combine(data, "Temp", "{EA96AA9C-93AD-4BB9-A539-41D62F18EDB7}");
        const string ToolKey = @"SOFTWARE\BRIVERIA\ACUninstallTool";
        const string DiagnosisKey = @"SOFTWARE\BRIVERIA\ARMOURY CRATE Diagnosis";
        string output;

        public UninstallTests()
        {
            // These absolute folders are shared by every test. xUnit runs tests of one class one
            // at a time, which these tests rely on.
            foreach (string folder in new[] { home, briveria, "/Windows/Temp" })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            Directory.CreateDirectory(program);
            foreach (string file in Directory.GetFiles(build))
            {
                File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
            }
        }

        int Run(string option, params string[] settings)
        {
            // Output can only be redirected with UseShellExecute off.
            ProcessStartInfo start = new ProcessStartInfo("mono", $"\"{program}/Uninstall.exe\" {option}") { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The tool's registry reads and writes go to a folder private to the tests.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            // On mono, LocalApplicationData follows XDG_DATA_HOME.
            start.EnvironmentVariables["XDG_DATA_HOME"] = data;
            foreach (string setting in settings)
            {
                // Each setting is NAME=VALUE and becomes an environment variable of the run. Any
                // text after a second '=' is dropped.
                start.EnvironmentVariables[setting.Split('=')[0]] = setting.Split('=')[1];
            }
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child
                // process.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // Mono keeps a key as a folder of lower-case names, its values in values.xml
        static string KeyFolder(string key)
        {
            return Path.Combine(registry, "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));
        }

        static void SetValue(string key, string name, string value, string type = "string")
        {
            Directory.CreateDirectory(KeyFolder(key));
            // This rewrites the whole values.xml, so a key holds only the last value set.
            File.WriteAllText(Path.Combine(KeyFolder(key), "values.xml"), $"<values><value name=\"{name}\" type=\"{type}\">{value}</value></values>");
        }

        static string GetValue(string key, string name)
        {
            string file = Path.Combine(KeyFolder(key), "values.xml");
            // Returns null when the key has no values file or no value of that name.
            return File.Exists(file) ? XDocument.Load(file).Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault() : null;
        }

        static void Write(string file, string text = "log")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        static string[] Packages()
        {
            return Directory.Exists(packages) ? Directory.GetFiles(packages, "ACUTLog_*.logE") : new string[0];
        }

        // Decrypts a log package with the pair from the built Uninstall.exe.config
        static ZipArchive OpenPackage(string file)
        {
            XElement settings = XDocument.Load(Path.Combine(program, "Uninstall.exe.config")).Root.Element("appSettings");
            // The config stores the key and IV as Base64.
            Func<string, byte[]> setting = key => Convert.FromBase64String(settings.Elements("add").First(a => (string)a.Attribute("key") == key).Attribute("value").Value);
            // Aes.Create defaults to CBC with PKCS7 padding, and the whole file is decrypted in
            // one block.
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(setting("LogEncryptionKey"), setting("LogEncryptionIV")))
            {
                byte[] encrypted = File.ReadAllBytes(file);
                return new ZipArchive(new MemoryStream(decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length)));
            }
        }

        [Fact]
        public void NoOption_DoesNothing()
        {
            Assert.Equal(0, Run(""));
            // With no option, the tool must not even create the BRIVERIA folder.
            Assert.False(Directory.Exists(briveria));
        }

        [Fact]
        public void LogPackaging_CopiesTheSuitesLogs_AndNamesMissingFolders()
        {
            Write(briveria + "ARMOURY CRATE Diagnosis/Daily/diagnosis.log");
            Write(briveria + "ROG Live Service/rls.log");
            Write("/Windows/Temp/AURA_setup.log");
            Write("/Windows/Temp/other.log");
            Write(Path.Combine(data, "AcSdkInsLog", "install.txt"));
            Write(Path.Combine(data, "AcSdkInsLog", "install.dat"));

            Assert.Equal(0, Run("-LogPackaging"));

            Assert.True(File.Exists(log + "ACDiagnosis/Daily/diagnosis.log"));
            Assert.True(File.Exists(log + "RLS/rls.log"));
            Assert.True(File.Exists(log + "WindowsTemp/AURA_setup.log"));
            // A .log file in Windows Temp is not enough to be copied.
            Assert.False(File.Exists(log + "WindowsTemp/other.log"));
            Assert.True(File.Exists(log + "AcSdkInsLog/install.txt"));
            Assert.False(File.Exists(log + "AcSdkInsLog/install.dat"));
            Assert.Contains("UpdateLog folder doesn't exist.", output);
            // Each line must appear both on the console and in the log file.
            Assert.Contains("UpdateLog folder doesn't exist.", File.ReadAllText(log + "UninstallLog.log"));
        }

        #region -Uninstall_Service

        [Fact]
        public void Uninstall_Service_NormalPath_SetsEnableLogTo0()
        {
            SetValue(DiagnosisKey, "EnableLog", "1", "int");

            Assert.Equal(0, Run("-Uninstall_Service"));

            Assert.Contains("Uninstall_Service result = 0", output);
            Assert.Equal("0", GetValue(DiagnosisKey, "EnableLog"));
            // A normal-path success must not package the log.
            Assert.Empty(Packages());
        }

        [Fact]
        public void Uninstall_Service_FailingNormalPath_FallsBackToWise_AndSetsFlagTo0()
        {
            SetValue(ToolKey, "Flag", "1");

            Assert.Equal(0, Run("-Uninstall_Service", "ServiceUninstall_RESULT=2"));

            Assert.Contains("Wise Uninstall ...", output);
            Assert.Equal("0", GetValue(ToolKey, "Flag"));
        }

        [Fact]
        public void Uninstall_Service_KillProcessFailure_SkipsTheServiceUninstall()
        {
            // ServiceUninstall_FAIL would make a reached service uninstall fail. Its count being
            // absent shows the step was skipped.
            Assert.Equal(1, Run("-Uninstall_Service", "KillProcess_RESULT=5", "ServiceUninstall_FAIL=1"));

            Assert.Contains("Uninstall Kill Process Fail.", output);
            Assert.DoesNotContain("ServiceUninstall count", output);
        }

        [Fact]
        public void Uninstall_Service_Flag1111_RunsWiseAlone_AndDeletesTheFontsKey()
        {
            SetValue(ToolKey, "Flag", "1111");
            SetValue(@"SOFTWARE\BRIVERIA\ROG Fonts", "Version", "1");

            Assert.Equal(0, Run("-Uninstall_Service"));

            Assert.DoesNotContain("ServiceUninstall count", output);
            Assert.False(Directory.Exists(KeyFolder(@"SOFTWARE\BRIVERIA\ROG Fonts")));
            // The "1111" path must leave the flag unchanged.
            Assert.Equal("1111", GetValue(ToolKey, "Flag"));
        }

        [Fact]
        public void Uninstall_Service_FailingBothPaths_LeavesOneEncryptedLogPackage()
        {
            Write(log + "placed.txt", "placed by the test");

            // With both paths failing, the exit code is 1 and exactly one package is written,
            // holding files already in the log folder.
            Assert.Equal(1, Run("-Uninstall_Service", "ServiceUninstall_RESULT=2", "ServiceUninstall_FAIL=1"));

            string package = Assert.Single(Packages());
            using (ZipArchive zip = OpenPackage(package))
            {
                Assert.Equal("placed by the test", new StreamReader(zip.GetEntry("LOG/placed.txt").Open()).ReadToEnd());
                Assert.Contains("Wise Uninstall Fail ...", new StreamReader(zip.GetEntry("LOG/UninstallLog.log").Open()).ReadToEnd());
            }
            Assert.False(Directory.Exists(briveria + "ACUTLog"));
            Assert.False(File.Exists(briveria + "ACUTLog.zip"));
        }

        #endregion

        [Fact]
        public void UninstallFanControlService_Failing_Exits1()
        {
            Assert.Equal(1, Run("-UninstallFanControlService", "UninstallFanCtrlSvcLib_FAIL=1"));
            Assert.Contains("UninstallFanControlService Fail", output);
        }

        [Fact]
        public void MissingLibrary_GivesDllError_AndExits1()
        {
            // Without the library, the first call into it throws, and the run reports DLLError.
            File.Delete(Path.Combine(program, "UninstallFanCtrlSvcLib.dll"));

            Assert.Equal(1, Run("-UninstallFanControlService"));
            Assert.Contains("UninstallFanCtrlSvcLib : Dll Error.", output);
        }

        [Fact]
        public void Uninstall_DeviceView_SkippedWhenWebACHasAnotherApp()
        {
            Directory.CreateDirectory(KeyFolder(@"SOFTWARE\BRIVERIA\WebAC\GameVisual"));

            Assert.Equal(0, Run("-Uninstall_DeviceView", "DeviceUninstall_RESULT=2", "DeviceUninstall_FAIL=1"));
            Assert.Contains("SKip -Uninstall_DeviceView", output);
        }

        [Fact]
        public void Uninstall_Hal_RebootRequired_CountsAsSuccess()
        {
            // HalUninstall_FAIL would fail the Wise step. Exit 0 shows 3010 returns before Wise
            // runs.
            Assert.Equal(0, Run("-Uninstall_Hal", "HalUninstall_RESULT=3010", "HalUninstall_FAIL=1"));
            Assert.Contains("HalUninstall result : 3010", output);
        }

        [Fact]
        public void Uninstall_UWP_RemovesThePackages_SetsEnableLogTo4_AndPacksTheLog()
        {
            string app = Path.Combine(data, "Packages", "B9ECED6F.ArmouryCrate_qmba6cd70vzyy");
            Write(Path.Combine(app, "LocalState", "settings.dat"));
            SetValue(DiagnosisKey, "EnableLog", "1", "int");

            Assert.Equal(0, Run("-Uninstall_UWP"));

            Assert.False(Directory.Exists(app));
            Assert.Equal("4", GetValue(DiagnosisKey, "EnableLog"));
            // The flag is written as 0 even though the test never set it.
            Assert.Equal("0", GetValue(ToolKey, "Flag"));
            Assert.Single(Packages());
        }
    }
}
