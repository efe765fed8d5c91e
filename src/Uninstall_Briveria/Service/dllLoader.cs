/*
 * Declares cdecl P/Invoke bindings into native uninstall helper libraries plus one kernel32 call.
 * Four of the libraries export the same UninstallCount and UninstallResult entry points, so the
 * managed names add a library prefix to tell them apart. Each library loads on its first call, so
 * a missing DLL shows up as DllNotFoundException only when one of its methods is invoked.
 */
using System.Runtime.InteropServices;

namespace Uninstaller
{
    class dllLoader
    {
        /// <summary>
        /// These counts and results are passed through as raw native integers; nothing here
        /// interprets them.
        /// </summary>
        [DllImport("ServiceUninstall.dll", EntryPoint = "UninstallCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ServiceCount();
        [DllImport("ServiceUninstall.dll", EntryPoint = "UninstallResult", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ServiceResult();
        [DllImport("ServiceUninstall.dll", EntryPoint = "WiseUninstall", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool WiseUninstall();

        [DllImport("HalUninstall.dll", EntryPoint = "UninstallCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HalCount();
        [DllImport("HalUninstall.dll", EntryPoint = "UninstallResult", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HalResult();
        [DllImport("HalUninstall.dll", EntryPoint = "WiseHalUninstall", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool WiseHalUninstall();

        [DllImport("DeviceUninstall.dll", EntryPoint = "UninstallCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DeviceCount();
        [DllImport("DeviceUninstall.dll", EntryPoint = "UninstallResult", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DeviceResult();
        [DllImport("DeviceUninstall.dll", EntryPoint = "WiseDevicesUninstall", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool WiseDevicesUninstall();

        [DllImport("KillProcess.dll", EntryPoint = "UninstallCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern int KillProcessCount();
        [DllImport("KillProcess.dll", EntryPoint = "UninstallResult", CallingConvention = CallingConvention.Cdecl)]
        public static extern int KillProcessResult();

        /// <summary>
        /// The fan-control library exposes only this single uninstall entry and no count or result
        /// pair.
        /// </summary>
        [DllImport("UninstallFanCtrlSvcLib.dll", EntryPoint = "uninstallFanControlService", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool UninstallFanControlService();

        /// <summary>
        /// No calling convention is given, so the platform default applies; the call returns the
        /// session attached to the physical console, or 0xFFFFFFFF when none is attached.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint WTSGetActiveConsoleSessionId();
    }
}
