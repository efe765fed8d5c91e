namespace Uninstaller
{
    internal class ACExitCode
    {
        #region Public properties

        /// <summary>
        /// Error code
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Description of error message
        /// </summary>
        public string Description { get; private set; }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Error code</param>
        /// <param name="UninstallerId">Uninstaller id (not used)</param>
        public ACExitCode(int id, int UninstallerId)
        {
            this.Id = id;
            this.Description = "";
        }

        public ACExitCode(int id, string description)
        {
            this.Id = id;
            this.Description = description;
        }
        public ACExitCode(uint id, string description)
        {
            // Setting the top bits makes every code built from a uint negative, so the bool
            // operator turns it false. The listed codes already carry those bits: 0xa0000002 stays
            // 0xA0000002, which is -1610612734.
            this.Id = (int)id | unchecked((int)0xA0000000);
            this.Description = description;
        }

        /// <summary>
        /// Assign uninstaller id
        /// </summary>
        public void SetUninstallerId(int UninstallerId)
        {
            // The uninstaller id is shifted into bit 20 and above, so 3 gives 0x300000. OR only
            // adds bits, so calling this twice merges both ids rather than replacing the first.
            this.Id |= (UninstallerId << 20);
        }

        #region "override operator"

        public override string ToString()
        {
            return this.Description;
        }
        public string ToString(string format)
        {
            return this.Id.ToString(format);
        }
        public static implicit operator int(ACExitCode r)
        {
            return r.Id;
        }
        public static implicit operator bool(ACExitCode r)
        {
            // Zero and any positive result count as success, including 3010.
            return r.Id >= 0;
        }

        #endregion

        #region Error Code

        public static ACExitCode DLLError = new ACExitCode(0xa0000008, "Dll Error.");
        public static ACExitCode RunProcessTimeout = new ACExitCode(0xa0000007, "Run Process Timeout.");
        public static ACExitCode UninstalkillPocessFail = new ACExitCode(0xa0000006, "Uninstall Kill Process Fail.");
        public static ACExitCode UninstallUWPFail = new ACExitCode(0xa0000005, "Uninstall UWP Fail.");
        public static ACExitCode UninstallDeviceHalFail = new ACExitCode(0xa0000004, "Uninstall DeviceHal Fail.");
        public static ACExitCode UninstallDeviceViewFail = new ACExitCode(0xa0000003, "Uninstall DeviceView Fail.");
        public static ACExitCode UninstallServiceFail = new ACExitCode(0xa0000002, "Uninstall Service Fail.");
        public static ACExitCode UnknownError = new ACExitCode(0xa0000001, "An unknown error has occurred.");
        /// <summary>
        /// The literal is an int, so this takes the int overload and Id stays exactly 0, with no
        /// high bits added.
        /// </summary>
        public static ACExitCode Done = new ACExitCode(000000000, "Done.");

        #endregion Error Code
    }



}
