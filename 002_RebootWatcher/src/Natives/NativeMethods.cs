/*
 * Starts a program inside the interactive user's session from a process running as SYSTEM, and
 * tells whether anyone is logged on there. Both methods begin from the active console session id.
 * Run turns that session's user token into a primary token, builds the user's environment from it
 * and calls CreateProcessAsUser on the default desktop, optionally waiting for the exit code.
 * Every handle and block Run obtains is released in its finally, and failures are logged and
 * reported as -1 rather than thrown.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using RebootWatcher.Common;

namespace RebootWatcher.Natives
{
    /// <summary>
    /// Reaches the user's session from the SYSTEM instance; Run needs the rights of SYSTEM.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// The value WTSGetActiveConsoleSessionId returns when no session is attached to the
        /// console.
        /// </summary>
        private const uint InvalidSessionId = 0xFFFFFFFF;
        /// <summary>
        /// WTSUserName in WTS_INFO_CLASS: the query returns the session's user name.
        /// </summary>
        private const int WtsUserName = 5;
        /// <summary>
        /// Asks for every access right the source token allows on the duplicate.
        /// </summary>
        private const uint MaximumAllowed = 0x02000000;
        private const int SecurityImpersonation = 2;
        /// <summary>
        /// DuplicateTokenEx must produce a primary token, since CreateProcessAsUser takes no
        /// impersonation token.
        /// </summary>
        private const int TokenPrimary = 1;
        /// <summary>
        /// Needed because CreateEnvironmentBlock builds a Unicode block; without it the new process
        /// would read the block as ANSI.
        /// </summary>
        private const uint CreateUnicodeEnvironment = 0x00000400;
        private const uint Infinite = 0xFFFFFFFF;

        /// <summary>
        /// Mirrors the native STARTUPINFOW, so field order and sizes must match it exactly; Unicode
        /// makes the string fields wide. Only cb and lpDesktop get set, and zero elsewhere means
        /// defaults.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartupInfo
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        /// <summary>
        /// Mirrors PROCESS_INFORMATION; CreateProcessAsUser fills both handles, which the caller
        /// must close.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessInformation
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// SetLastError lets the parameterless Win32Exception pick up the native error code after a
        /// failed call.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WTSQuerySessionInformation(IntPtr server, uint sessionId, int infoClass, out IntPtr buffer, out int bytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes,
            int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, StringBuilder commandLine,
            IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags,
            IntPtr environment, string currentDirectory, ref StartupInfo startupInfo, out ProcessInformation processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetExitCodeProcess(IntPtr process, out uint exitCode);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// True when a user is logged on at the active console session: it has a user name.
        /// </summary>
        public static bool IsUserLoggedOn()
        {
            var sessionId = WTSGetActiveConsoleSessionId();
            // Short-circuit: the query is skipped when no session is attached, so buffer is read
            // only after a successful call.
            if (sessionId == InvalidSessionId || !WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsUserName, out var buffer, out _))
            {
                return false;
            }
            // The buffer holds a wide string owned by WTS, so it is copied before WTSFreeMemory; a
            // session without a user gives an empty name and so false.
            var userName = Marshal.PtrToStringUni(buffer);
            WTSFreeMemory(buffer);
            return !string.IsNullOrEmpty(userName);
        }

        /// <summary>
        /// Starts path with args on the active console session's desktop as that session's user;
        /// when wait is set, waits for it and returns its exit code, else returns 0.
        /// </summary>
        public static int Run(string path, string args, bool wait)
        {
            // All four start as zero so the finally can tell which resources were obtained before
            // a failure.
            var userToken = IntPtr.Zero;
            var primaryToken = IntPtr.Zero;
            var environment = IntPtr.Zero;
            var processInformation = new ProcessInformation();
            try
            {
                // Chained with ||, so the first failing step stops the chain and the last error
                // still refers to it; WTSQueryUserToken succeeds only for a caller running as
                // LocalSystem.
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out userToken) ||
                    !DuplicateTokenEx(userToken, MaximumAllowed, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken) ||
                    !CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    throw new Win32Exception();
                }
                // winsta0\default is the interactive window station and desktop, where the user
                // can see the window.
                var startupInfo = new StartupInfo { lpDesktop = @"winsta0\default" };
                // cb must be the marshalled size of the struct.
                startupInfo.cb = Marshal.SizeOf(startupInfo);
                // CreateProcessAsUser may write into the command line, hence a StringBuilder; with
                // applicationName null the program comes from this line, and the quotes keep a
                // path such as C:\Program Files\App\app.exe whole.
                var commandLine = new StringBuilder("\"" + path + "\" " + args);
                // The working directory is the program's own folder.
                if (!CreateProcessAsUser(primaryToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, CreateUnicodeEnvironment,
                    environment, Path.GetDirectoryName(path), ref startupInfo, out processInformation))
                {
                    throw new Win32Exception();
                }
                if (!wait)
                {
                    // Zero here only means the process was started.
                    return 0;
                }
                // Blocks this thread with no timeout until the child exits.
                WaitForSingleObject(processInformation.hProcess, Infinite);
                GetExitCodeProcess(processInformation.hProcess, out var exitCode);
                // The exit code is a DWORD; the unchecked cast keeps its bits, so 0xC0000005 comes
                // back as -1073741819.
                return unchecked((int)exitCode);
            }
            catch (Exception ex)
            {
                Globals.Log.Error("Run", ex.Message);
                // -1 reports any failure; the message carries the Win32 error text.
                return -1;
            }
            finally
            {
                // Thread and process handles are closed before the tokens; handles still zero were
                // never obtained and are skipped.
                foreach (var handle in new[] { processInformation.hThread, processInformation.hProcess, primaryToken, userToken })
                {
                    if (handle != IntPtr.Zero)
                    {
                        CloseHandle(handle);
                    }
                }
                if (environment != IntPtr.Zero)
                {
                    // The environment block is freed with its own API, not CloseHandle.
                    DestroyEnvironmentBlock(environment);
                }
            }
        }
    }
}
