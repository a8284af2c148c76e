/*
 * Brings a running instance of a program to the foreground. DoOnCurrentProcess takes this
 * process's module name and hands it to DoOnProcess. DoOnProcess picks a process with that name,
 * preferring one other than this process, finds a window by that process's main window title, and
 * calls SetForegroundWindow on it, returning whether the call reported success.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using sdk;

namespace solnevo
{
    public class MoveToForeground
    {
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOSIZE = 1;
        private const int SWP_SHOWWINDOW = 0x0040;
        private const int SWP_NOACTIVATE = 0x0010;

        //https://stackoverflow.com/questions/16203857/bring-another-application-to-top-etc-with-setforegroundwindow-in-c-sharp
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern System.IntPtr FindWindow(
            string ClassName,
            string WindowName);

        [DllImport("User32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int SetForegroundWindow(System.IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int SetWindowPos(System.IntPtr hWnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern void SwitchToThisWindow(System.IntPtr hWnd, bool fAltTab);

        /// <summary>
        /// The first matching process other than this one is used. The window is looked up by its title alone, so
        /// another window with the same title can be chosen. An empty title or a missing window
        /// gives a zero handle, and the call then fails.
        /// </summary>
        public static bool DoOnProcess(string processName)
        {
            bool ret = false;
            var allProcesses = Process.GetProcessesByName(processName);
            Profile.printGeneral(-1, "MoveToForeground.DoOnProcess : process count : {0}", allProcesses.count());
            if (allProcesses.Length > 0)
            {
                // When every match is this process, as with a single instance calling
                // DoOnCurrentProcess, allProcesses[0] is used and the target is this process's own
                // window.
                var proc = System.Linq.Enumerable.FirstOrDefault(allProcesses, p => p.Id != System.Environment.ProcessId) ?? allProcesses[0];
                System.IntPtr hWnd = FindWindow(null, proc.MainWindowTitle.ToString());
                int rc = 0;
                rc = SetForegroundWindow(hWnd);
                Profile.printGeneral(-1, "MoveToForeground rc : {0}", rc);
                // SetForegroundWindow returns nonzero on success, so rc 0 gives false.
                ret = rc != 0;
            }
            return ret;
        }


        public static bool DoOnCurrentProcess()
        {
            bool ret = false;
            var ownProcess = Process.GetCurrentProcess();
            // "Player.exe" becomes "Player". Replace is case-sensitive and removes every ".exe",
            // so "PLAYER.EXE" keeps its extension and then matches no process name.
            var name = ownProcess.MainModule.ModuleName.Replace(".exe", "");
            Profile.printGeneral(-1, "MainModule Name : {0}", name);
            if(!name.isNullOrEmpty()) ret = DoOnProcess(name);
            return ret;
        }

    }
}
