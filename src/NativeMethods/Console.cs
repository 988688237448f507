/*
 * Platform-invoke declarations for Win32 console and window functions in kernel32 and user32.
 */
namespace iPrint.Common.NativeMethods
{
    using System;
    using System.Runtime.InteropServices;

    public static class Console
    {
        /// <summary>
        /// SetLastError lets the caller read the failure code afterwards through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int AllocConsole();


        [DllImport("kernel32", SetLastError = true)]
        public static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int FreeConsole();

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();
        /// <summary>
        /// The return value is the creating thread's id; the owning process id comes back through
        /// the out parameter.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);
    }
}
