/*
 * Collects process and machine facts once, in the constructor. These are the executable's folder,
 * whether the process runs as an administrator, and whether that folder lies under Program Files.
 * They also include the user profile and system root folders, a log folder, 32/64-bit flags, and
 * processor, core and logical core counts from WMI. The steps run in order because later ones read
 * earlier fields: the Program Files check needs _currentPath, and the log path needs the privilege
 * and Program Files results. Any exception outside the per-item WMI handlers is logged and
 * rethrown.
 */
using System;
using System.Linq;
using System.Security;
using System.Security.Principal;
using sdk;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace solnevo
{
    public class Environment_ : SharedSection<Environment_>
    {
        private bool _privileged;
        private bool _isProgramFilesPath;
        private bool _cannotWriteToCurrentPath;
        private int
            _platform,
            _platformOS;

        private string _currentPath = "";
        private string _secondaryLogPath = "";
        private string _userProfilePath = "";
        private string _systemRoot = "";
        private string _logPath = "";


        /// <summary>
        /// The counts start at 1 and keep that value when WMI yields no positive total.
        /// </summary>
        private int _processorCount = 1;
        private int _coreCount = 1;
        private int _logicalCoreCount = 1;


        public Environment_()
        {


            try
            {
                #region CURRENT PATH
                string processMainModulePath = Process.GetCurrentProcess().MainModule.FileName;
                _currentPath = Path.GetDirectoryName(processMainModulePath);
                #endregion


                #region PRIVILEGED
                _privileged = isPrivilegedProcess();
                #endregion


                #region PROGRAM FILES
                _isProgramFilesPath = isProgramFilesPath();
                #endregion

                #region USERPROFILE PATH
                _userProfilePath = userProfilePath();
                #endregion

                #region SYSTEM ROOT
                _systemRoot = systemRootPath();
                #endregion


                #region LOG PATH

                // A non-administrator usually cannot write under Program Files, so logs then go to
                // the user profile. A program in C:\Program Files\App run without admin rights
                // logs to the profile folder, while the same program run as admin, or run from
                // D:\Tools, logs beside the executable.
                _cannotWriteToCurrentPath = (_isProgramFilesPath && !_privileged);
                _secondaryLogPath = _userProfilePath;
                _logPath = _cannotWriteToCurrentPath ? _secondaryLogPath : _currentPath;

                #endregion





                #region PLATFORM
                // A value of 1 means 64-bit and 0 means 32-bit, for the process and the OS
                // respectively.
                _platform = Environment.Is64BitProcess ? 1 : 0;
                _platformOS = Environment.Is64BitOperatingSystem ? 1 : 0;
                #endregion



                #region CPU core COUNT
                using (
                    var searcher = new ManagementObjectSearcher(@"Select * from Win32_Processor")
                    )
                {
                    ManagementObjectCollection result = searcher.Get();

                    int coreCount = 0;
                    // Cores are summed over every processor instance, so two sockets reporting 8
                    // each give 16. An entry that throws is logged and skipped, and one that does
                    // not parse adds nothing.
                    foreach (ManagementObject item in result)
                    {
                        try
                        {
                            string value = item["NumberOfCores"].ToString();
                            if (value != null)
                            {
                                int coreCountForSingleProcessor = 0;
                                if (int.TryParse(value, out coreCountForSingleProcessor))
                                {
                                    coreCount += coreCountForSingleProcessor;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Profile.printGeneral(-1, e.ToString());
                        }
                    }

                    if (coreCount > 0)
                    {
                        _coreCount = coreCount;
                    }
                }




                using (
                    var searcher = new ManagementObjectSearcher(@"Select * from Win32_ComputerSystem")
                    )
                {
                    ManagementObjectCollection result = searcher.Get();

                    int processorCount = 0;
                    // Only the first entry that parses is used, because the loop breaks there.
                    foreach (ManagementObject item in result)
                    {
                        try
                        {
                            string value = item["NumberOfProcessors"].ToString();
                            if (value != null)
                            {
                                int thePC = 0;
                                if (int.TryParse(value, out thePC))
                                {
                                    processorCount = thePC;
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Profile.printGeneral(-1, e.ToString());
                        }
                    }

                    if (processorCount > 0)
                    {
                        _processorCount = processorCount;
                    }
                }



                // The logical processor count comes from the runtime, not from WMI.
                _logicalCoreCount = System.Environment.ProcessorCount;

                #endregion
            }
            catch (Exception e)
            {
                Profile.printGeneral(3, "solnevo.Environment - {0}", e);
                throw e;
            }
        }


        bool isPrivilegedProcess()
        {
            bool result = false;

            // Checks the Administrator role on the current Windows identity; under UAC a
            // non-elevated token reports false even for an admin account.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                if (identity != null)
                {
                    WindowsPrincipal principal = new WindowsPrincipal(identity);

                    if (principal != null)
                    {
                        result = principal.IsInRole(WindowsBuiltInRole.Administrator);
                    }
                }
            }

            return result;
        }



        bool isProgramFilesPath()
        {
            bool result = false;

            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

            // A 32-bit process may get the x86 folder for ProgramFiles too, so the plain folder is
            // rebuilt. In C:\Program Files (x86), " (x86)" starts at index 16, which gives
            // C:\Program Files.
            int indexX86 = programFilesX86.IndexOf(" (x86)");

            // derive the Program Files path from the X86 path
            if (indexX86 > 0)
            {
                programFiles = programFilesX86.Substring(0, indexX86);
            }

            if (!string.IsNullOrEmpty(_currentPath))
            {
                // The prefix match uses IndexOf at 0, which is case-sensitive, so a path that
                // differs only in letter case does not count. An empty _currentPath yields false.
                if (_currentPath.IndexOf(programFiles) == 0 ||
                    _currentPath.IndexOf(programFilesX86) == 0)
                {
                    result = true;
                }
            }

            return result;
        }

        string userProfilePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }


        string systemRootPath()
        {
            // Keeps everything before the last separator, so C:\Windows\System32 becomes
            // C:\Windows.
            string SYSTEM32_PATH = Environment.GetFolderPath(Environment.SpecialFolder.System);

            // cut \system32
            return SYSTEM32_PATH.Substring(0, SYSTEM32_PATH.LastIndexOf(Path.DirectorySeparatorChar));
        }



        public bool Priviliged
        {
            get
            {
                return _privileged;
            }
        }

        public string CurrentPath
        {
            get
            {
                return _currentPath;
            }
        }

        public string LogPath
        {
            get
            {
                return _logPath;
            }
        }

        /// <summary>
        /// Recomputed from the same two fields as _cannotWriteToCurrentPath, so it gives the same
        /// answer.
        /// </summary>
        public bool CannotWriteToCurrentPath
        {
            get
            {
                return ((!_privileged) && (_isProgramFilesPath));
            }
        }


        public int CoreCount
        {
            get
            {
                return _coreCount;
            }
        }

        public int ProcessorCount
        {
            get
            {
                return _processorCount;
            }
        }

        public int LogicalCoreCount
        {
            get
            {
                return _logicalCoreCount;
            }
        }   

        public int ProcessPlatform
        {
            get
            {
                return _platform;
            }
        }

        public int OSPlatform
        {
            get
            {
                return _platformOS;
            }
        }
    }
}
