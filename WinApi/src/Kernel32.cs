using System;
using System.Runtime.InteropServices;

namespace WinApi
{
    public static class Kernel32
    {
        /// <summary>
        /// CreateFile reports failure with this value, not with IntPtr.Zero, so compare returned
        /// handles against it.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// GetStdHandle and SetStdHandle take these negative codes, not stream numbers such as 0, 1
        /// or 2.
        /// </summary>
        public enum StdHandle : int
        {
            STD_INPUT_HANDLE = -10,
            STD_OUTPUT_HANDLE = -11,
            STD_ERROR_HANDLE = -12,
        }

        /// <summary>
        /// The two bits combine with | for read-write access, giving 0xC0000000.
        /// </summary>
        [Flags]
        public enum DesiredAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
        }

        /// <summary>
        /// None refuses every other open of the file while this handle stays open.
        /// </summary>
        [Flags]
        public enum ShareMode : uint
        {
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002,
        }

        public enum CreationDisposition : uint
        {
            OpenExisting = 3,
        }

        [Flags]
        public enum FlagsAndAttributes : uint
        {
            /// <summary>
            /// ReadFile and WriteFile on a handle opened with this flag need an OVERLAPPED
            /// structure.
            /// </summary>
            Overlapped = 0x40000000,
        }

        [DllImport("kernel32.dll", EntryPoint = "AttachConsole", SetLastError = true)]
        public static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// The W entry point with CharSet.Unicode passes the path as UTF-16.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFileW", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateFile(string lpFileName, DesiredAccess dwDesiredAccess, ShareMode dwShareMode,
            IntPtr lpSecurityAttributes, CreationDisposition dwCreationDisposition, FlagsAndAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", EntryPoint = "FreeConsole", SetLastError = true)]
        public static extern bool FreeConsole();

        [DllImport("kernel32.dll", EntryPoint = "GetStdHandle", SetLastError = true)]
        public static extern IntPtr GetStdHandle(StdHandle nStdHandle);

        [DllImport("kernel32.dll", EntryPoint = "SetStdHandle", SetLastError = true)]
        public static extern bool SetStdHandle(StdHandle nStdHandle, IntPtr hHandle);
    }
}
