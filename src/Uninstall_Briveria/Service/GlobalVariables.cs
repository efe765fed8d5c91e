/*
 * Static path strings and one flag that the rest of the uninstaller reads; each field is computed
 * once, when the class is first used.
 */
using System;

namespace Uninstaller
{
    class GlobalVariables
    {
        public static string exepath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        /// <summary>
        /// Only the drive root of the common application data folder is kept, so a folder at
        /// "D:\Data" still yields "D:\ProgramData\..." here.
        /// </summary>
        public static string Logpath = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) + @"ProgramData\BRIVERIA\ACUTLog\LOG\";

        public static string UninstallLogpath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"LOG\UninstallLog\";

        /// <summary>
        /// GetFolderPath returns no trailing separator, so these paths add a leading backslash and
        /// end with one, letting callers append a file name directly.
        /// </summary>
        public static string AcSdkInsLog = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + @"\AcSdkInsLog\";
        public static string CreatorFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + @"\Packages\B9ECED6F.AURACreator_qmba6cd70vzyy\LocalState\";
        public static string ACFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + @"\Packages\B9ECED6F.ArmouryCrate_qmba6cd70vzyy\LocalState\";
        public static string ACSUserSessionLogPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + @"\ASUS\ARMOURY CRATE Diagnosis\";
        public static bool removeall = true;


    }
}
