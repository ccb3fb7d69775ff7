/*
 * Declares, inside one stateless static class, the managed shapes of user32 constants, structures
 * and callback signatures, together with the P/Invoke entry points that take them. Callers fill a
 * structure such as INPUT or DEV_BROADCAST_DEVICEINTERFACE and pass it to the matching extern
 * method. Handles come back as IntPtr and are released through the paired call: SetWindowsHookEx
 * with UnhookWindowsHookEx, SetWinEventHook with UnhookWinEvent, RegisterDeviceNotification with
 * UnregisterDeviceNotification, and OpenInputDesktop with CloseDesktop. Delegates passed as
 * callbacks are marshaled to native function pointers, so the caller must keep each delegate
 * object reachable for as long as its hook is installed.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WinApi
{
    public static class User32
    {
        [Flags]
        public enum ButtonStyles : int
        {
            /// <summary>
            /// The two values differ only in bit 0 (0x0E against 0x0F), and the button type is a
            /// small number rather than a set of bits, so a button takes one of them, not both ORed
            /// together.
            /// </summary>
            BS_COMMANDLINK = 0x0000000E,
            BS_DEFCOMMANDLINK = 0x0000000F,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            /// <summary>
            /// Size must hold the marshaled size of the whole structure: 4+4+4 bytes, plus 16 for
            /// the Guid gives 28, plus 255 UTF-16 characters (510 bytes) gives 538, padded to 540
            /// for 4-byte alignment.
            /// </summary>
            public UInt32 Size;
            public DeviceType DeviceType;
            public UInt32 Reserved;
            public Guid ClassGuid;

            /// <summary>
            /// The name is stored inline as a fixed buffer, not as a pointer, so the structure has
            /// to be copied to unmanaged memory before its address is given to
            /// RegisterDeviceNotification.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public String Name;
        }

        /// <summary>
        /// Its three fields match the start of DEV_BROADCAST_DEVICEINTERFACE, so the lParam of
        /// WM_DEVICECHANGE can be read as this header first, and DeviceType then decides whether to
        /// read it again as the larger structure.
        /// </summary>
        public struct DEV_BROADCAST_HDR
        {
            public UInt32 Size;
            public DeviceType DeviceType;
            public UInt32 Reserved;
        }

        [Flags]
        public enum DesktopSecurityAccessRights : uint
        {
            DESKTOP_READOBJECTS = 0x00000001,
            DESKTOP_CREATEWINDOW = 0x00000002,
            DESKTOP_CREATEMENU = 0x00000004,
            DESKTOP_HOOKCONTROL = 0x00000008,
            DESKTOP_JOURNALRECORD = 0x00000010,
            DESKTOP_JOURNALPLAYBACK = 0x00000020,
            DESKTOP_ENUMERATE = 0x00000040,
            DESKTOP_WRITEOBJECTS = 0x00000080,
            DESKTOP_SWITCHDESKTOP = 0x00000100,
            /// <summary>
            /// The GENERIC values are unions of the specific bits: 0x41 is READOBJECTS|ENUMERATE,
            /// 0xBE is the six create, hook, journal and write bits, 0x100 equals SWITCHDESKTOP,
            /// and 0x1FF is all nine.
            /// </summary>
            GENERIC_READ = 0x00000041,
            GENERIC_WRITE = 0x000000BE,
            GENERIC_EXECUTE = 0x00000100,
            GENERIC_ALL = 0x000001FF,
        }

        public enum DeviceChangeEvent : uint
        {
            /// <summary>
            /// Each of these arrives as the wParam of WM_DEVICECHANGE; the arrival and removal
            /// codes carry a DEV_BROADCAST_HDR pointer in lParam.
            /// </summary>
            DBT_DEVNODES_CHANGED = 0x0007,
            DBT_DEVICEARRIVAL = 0x8000,
            DBT_DEVICEQUERYREMOVE = 0x8001,
            DBT_DEVICEQUERYREMOVEFAILED = 0x8002,
            DBT_DEVICEREMOVEPENDING = 0x8003,
            DBT_DEVICEREMOVECOMPLETE = 0x8004,
            DBT_DEVICETYPESPECIFIC = 0x8005,
        }

        public enum DeviceType : uint
        {
            DBT_DEVTYP_OEM = 0x00000000,
            DBT_DEVTYP_VOLUME = 0x00000002,
            DBT_DEVTYP_PORT = 0x00000003,
            DBT_DEVTYP_DEVICEINTERFACE = 0x00000005,
            DBT_DEVTYP_HANDLE = 0x00000006,
        }

        /// <summary>
        /// Returning true continues the enumeration and false stops it early.
        /// </summary>
        public delegate bool EnumThreadWndProc(IntPtr hwnd, IntPtr lParam);

        public enum EventConstant : uint
        {
            EVENT_SYSTEM_DESKTOPSWITCH = 0x0020,
        }

        [Flags]
        public enum ExtendedWindowStyles : int
        {
            WS_EX_NOACTIVATE = 0x08000000,
            WS_EX_TOPMOST = 0x00000008,
        }

        public struct HARDWAREINPUT
        {
            public UInt32 Msg;
            /// <summary>
            /// The low and high words of the message's lParam.
            /// </summary>
            public UInt16 ParamL;
            public UInt16 ParamH;
        }

        /// <summary>
        /// Explicit layout overlays the three input kinds at offset 8, where the native union lies
        /// in a 64-bit process (it is 8-aligned there). A 32-bit process would need offset 4.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct INPUT
        { 
            /// <summary>
            /// Type tells the receiver which overlaid member to read, and writing one member
            /// overwrites the others. For a key press, set Type to INPUT_KEYBOARD and fill only
            /// Keyboard.
            /// </summary>
            [FieldOffset(0)] public InputType Type;
            [FieldOffset(8)] public HARDWAREINPUT Hardware;
            [FieldOffset(8)] public KEYBDINPUT Keyboard;
            [FieldOffset(8)] public MOUSEINPUT Mouse;
        }

        public enum InputType : uint
        {
            INPUT_MOUSE = 0x00000000,
            INPUT_KEYBOARD = 0x00000001,
            INPUT_HARDWARE = 0x00000002,
        }

        /// <summary>
        /// A WH_KEYBOARD_LL callback receives a pointer to this structure in its lParam and reads
        /// it with Marshal.PtrToStructure.
        /// </summary>
        public struct KBDLLHOOKSTRUCT
        {
            public uint VkCode;
            public uint ScanCode;

            public KbdllHookFlags Flags;

            public uint time;
            public UIntPtr ExtraInfo;
        }

        public struct KEYBDINPUT
        {
            public UInt16 Vk;
            public UInt16 Scan;

            public KeyboardInputFlags Flags;

            public UInt32 Time;
            public UIntPtr ExtraInfo;
        }

        [Flags]
        public enum KbdllHookFlags : uint
        {
            /// <summary>
            /// An event injected by a lower-integrity process has both bits set, so testing
            /// LLKHF_INJECTED alone is enough to catch every injected event.
            /// </summary>
            LLKHF_LOWER_IL_INJECTED = 0x00000002,
            LLKHF_INJECTED = 0x00000010,
        }

        [Flags]
        public enum KeyboardInputFlags : uint
        {
            KEYEVENTF_EXTENDEDKEY = 0x00000001,
            KEYEVENTF_KEYUP = 0x00000002,
            /// <summary>
            /// With KEYEVENTF_UNICODE, Vk is 0 and Scan carries a UTF-16 code unit; with
            /// KEYEVENTF_SCANCODE, Scan is used and Vk is ignored.
            /// </summary>
            KEYEVENTF_UNICODE = 0x00000004,
            KEYEVENTF_SCANCODE = 0x00000008,
        }

        public struct MOUSEINPUT
        {
            public Int32 X;
            public Int32 Y;
            public UInt32 MouseData;
            public UInt32 Flags;
            public UInt32 Time;
            public UIntPtr ExtraInfo;
        }

        public struct MSG
        {
            public IntPtr hwnd;
            public UInt32 Message;
            public UIntPtr WParam;
            public IntPtr LParam;
            public UInt32 Time;
            public POINT pt;
        }

        public enum MapVirtualKeyMapType : uint
        {
            /// <summary>
            /// Passed to MapVirtualKeyEx together with a layout from GetKeyboardLayout; the call
            /// returns 0 when no translation exists.
            /// </summary>
            MAPVK_VK_TO_VSC = 0x00000000,
            MAPVK_VSC_TO_VK = 0x00000001,
            MAPVK_VK_TO_CHAR = 0x00000002,
            MAPVK_VSC_TO_VK_EX = 0x00000003,
            MAPVK_VK_TO_VSC_EX = 0x00000004,
        }

        [Flags]
        public enum MenuFlags : uint
        {
            /// <summary>
            /// MF_ENABLED, MF_STRING and MF_UNCHECKED are all 0. They describe the state an item
            /// has when the matching bit is absent, and Enum.HasFlag returns true for any of them
            /// whatever the value.
            /// </summary>
            MF_ENABLED = 0x00000000,
            MF_GRAYED = 0x00000001,
            MF_DISABLED = 0x00000002,
            MF_STRING = 0x00000000,
            MF_BITMAP = 0x00000004,
            MF_UNCHECKED = 0x00000000,
            MF_CHECKED = 0x00000008,
            MF_SEPARATOR = 0x00000800,
        }

        [Flags]
        public enum OpenInputDesktopFlags : uint
        {
            DF_ALLOWOTHERACCOUNTHOOK = 0x0001,
        }

        public struct POINT
        {
            public Int32 X;
            public Int32 Y;
        }

        [Flags]
        public enum QueueStatus : uint
        {
            QS_KEY = 0x0001,
            QS_MOUSEMOVE = 0x0002,
            QS_MOUSEBUTTON = 0x0004,
            QS_POSTMESSAGE = 0x0008,
            QS_TIMER = 0x0010,
            QS_PAINT = 0x0020,
            QS_SENDMESSAGE = 0x0040,
            QS_HOTKEY = 0x0080,
            QS_ALLPOSTMESSAGE = 0x0100,
            QS_RAWINPUT = 0x0400,
            QS_TOUCH = 0x0800,
            QS_POINTER = 0x1000,
            /// <summary>
            /// Worked out: QS_INPUT is 0x1C07, QS_ALLEVENTS is 0x1CBF, and QS_ALLINPUT is 0x1CFF,
            /// which differs from QS_ALLEVENTS only by QS_SENDMESSAGE.
            /// </summary>
            QS_MOUSE = (QS_MOUSEMOVE | QS_MOUSEBUTTON),
            QS_INPUT = (QS_MOUSE | QS_KEY | QS_RAWINPUT | QS_TOUCH | QS_POINTER),
            QS_ALLEVENTS = (QS_INPUT | QS_POSTMESSAGE | QS_TIMER | QS_PAINT | QS_HOTKEY),
            QS_ALLINPUT = (QS_INPUT | QS_POSTMESSAGE | QS_TIMER | QS_PAINT | QS_HOTKEY | QS_SENDMESSAGE),
        }

        [Flags]
        public enum SetWinEventHookFlags : uint
        {
            /// <summary>
            /// The value 0 is the default. Out-of-context callbacks run on the thread that called
            /// SetWinEventHook, and that thread must pump messages for them to be delivered.
            /// </summary>
            WINEVENT_OUTOFCONTEXT = 0x0000,
            WINEVENT_SKIPOWNTHREAD = 0x0001,
            WINEVENT_SKIPOWNPROCESS = 0x0002,
            WINEVENT_INCONTEXT = 0x0004,
        }

        // WINEVENTPROC
        public delegate void WinEventProc(IntPtr hWinEventHook, EventConstant iEvent, IntPtr hWnd, int idObject,
            int idChild, uint idEventThread, uint dwmsEventTime);

        /// <summary>
        /// When code is negative the procedure must pass the call on through CallNextHookEx and
        /// return its result; for low-level hooks a nonzero return discards the event.
        /// </summary>
        public delegate IntPtr WinHookProc(int code, UIntPtr wParam, IntPtr lParam);

        public enum WindowMessage : uint
        {
            WM_CLOSE = 0x0010,
            WM_SYSCOMMAND = 0x0112,
            WM_DEVICECHANGE = 0x0219,
            /// <summary>
            /// Private thread messages are WM_USER plus an offset, sent through PostThreadMessage.
            /// </summary>
            WM_USER = 0x0400,
            /// <summary>
            /// Sent through the string overload of SendMessage; a nonzero wParam keeps the cue text
            /// visible while the edit box has focus.
            /// </summary>
            EM_SETCUEBANNER = 0x1501,
            EM_GETCUEBANNER = 0x1502,
            /// <summary>
            /// These apply to command-link buttons. BCM_SETNOTE uses the string overload, and
            /// BCM_GETNOTE uses the ref-int overload, where wParam is the buffer length in
            /// characters.
            /// </summary>
            BCM_SETNOTE = 0x1609,
            BCM_GETNOTE = 0x160A,
            BCM_GETNOTELENGTH = 0x160B,
            BCM_SETSHIELD = 0x160C,
        }

        public enum WindowsHook : int
        {
            WH_KEYBOARD = 2,
            WH_MOUSE = 7,
            WH_KEYBOARD_LL = 13,
            WH_MOUSE_LL = 14,
        }

        /// <summary>
        /// Usually applied to the handle from GetSystemMenu; choosing such an item delivers
        /// WM_SYSCOMMAND with the item's ID in wParam.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "AppendMenu",
            SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool AppendMenu(IntPtr hMenu, MenuFlags uFlags,
            UIntPtr uIDNewItem, // not marshaled because of possibility to pass into lpNewItem without doing some crazy stuff
            [MarshalAs(UnmanagedType.LPWStr)] string lpNewItem);

        [DllImport("user32.dll", EntryPoint = "CallNextHookEx", SetLastError = true)]
        public static extern IntPtr CallNextHookEx(IntPtr hook, int code, UIntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "CloseDesktop", SetLastError = true)]
        public static extern bool CloseDesktop(IntPtr hDesktop);

        [DllImport("user32.dll", EntryPoint = "DestroyIcon", SetLastError = true)]
        public static extern Boolean DestroyIcon(
            IntPtr handle);

        [DllImport("user32.dll", EntryPoint = "DestroyWindow", SetLastError = true)]
        public static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "EnumThreadWindows")]
        public static extern bool EnumThreadWindows(UInt32 dwThreadId, EnumThreadWndProc lpfn, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "GetKeyboardLayout")]
        public static extern IntPtr GetKeyboardLayout(uint idThread);

        /// <summary>
        /// Passing false returns the window's menu copy for editing; passing true restores the
        /// default menu.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetSystemMenu")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, Boolean bRevert);

        /// <summary>
        /// This overload allows IntPtr.Zero when only the thread ID is wanted. Both overloads
        /// return 0 on failure.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", EntryPoint = "IsWindow")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "LockWorkStation", SetLastError = true)]
        public static extern bool LockWorkStation();

        [DllImport("user32.dll", EntryPoint = "MapVirtualKeyEx",
            CharSet = CharSet.Unicode)]
        public static extern UInt32 MapVirtualKeyEx(UInt32 uCode, MapVirtualKeyMapType uMapType, IntPtr dwhkl);

        /// <summary>
        /// Handles points to an unmanaged array of nCount handles, and may be IntPtr.Zero when
        /// nCount is 0. A return of WAIT_OBJECT_0 plus nCount means queue input matching dwWakeMask
        /// arrived, and PeekMessage then drains it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MsgWaitForMultipleObjects", SetLastError = true)]
        public static extern UInt32 MsgWaitForMultipleObjects(UInt32 nCount, IntPtr Handles, bool fWaitAll,
            UInt32 dwMilliseconds, QueueStatus dwWakeMask);

        /// <summary>
        /// The returned handle is given to SetThreadDesktop and later released with CloseDesktop.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "OpenInputDesktop", SetLastError = true)]
        public static extern IntPtr OpenInputDesktop(OpenInputDesktopFlags Flags, bool bInherit,
            DesktopSecurityAccessRights dwDesiredAccess);

        [DllImport("user32.dll", EntryPoint = "PeekMessage",
            CharSet = CharSet.Unicode)]
        public static extern bool PeekMessage(out MSG msg, IntPtr hwnd, UInt32 wMsgFilterMin, UInt32 wMsgFilterMax,
            UInt32 wRemoveMsg);

        [DllImport("user32.dll", EntryPoint = "PostThreadMessage",
            SetLastError = true,
            CharSet = CharSet.Unicode)]
        public static extern bool PostThreadMessage(uint threadId, uint msg, UIntPtr wParam, IntPtr lParam);
        
        /// <summary>
        /// NotificationFilter must point to unmanaged memory holding the filter structure, and a
        /// Flags value of 0 means hRecipient is a window handle.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotification",
            SetLastError = true,
            CharSet = CharSet.Unicode)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter,
            UInt32 Flags);

        /// <summary>
        /// cbSize must equal Marshal.SizeOf of INPUT. The result is the number of events inserted,
        /// and 0 means the input was blocked; Marshal.GetLastWin32Error gives the reason.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendInput", SetLastError = true)]
        public static extern UInt32 SendInput(uint cInputs, INPUT[] pInputs, Int32 cbSize);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, WindowMessage Msg, Int32 wParam, Int32 lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, WindowMessage Msg, Int32 wParam,
            [MarshalAs(UnmanagedType.LPWStr)] string lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, WindowMessage Msg, ref Int32 wParam,
            StringBuilder lParam);

        // returns whether the window was brought to the foreground
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// This call fails if the calling thread already owns windows or hooks on its current
        /// desktop.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetThreadDesktop", SetLastError = true)]
        public static extern bool SetThreadDesktop(IntPtr hDesktop);

        /// <summary>
        /// For WH_KEYBOARD_LL and WH_MOUSE_LL, dwThreadId is 0 and the callback runs on the
        /// installing thread, which must keep a message loop running or input stalls until the
        /// system times the hook out.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowsHookEx",
            SetLastError = true,
            CharSet = CharSet.Unicode)]
        public static extern IntPtr SetWindowsHookEx(WindowsHook idHook, WinHookProc lpfnWinHookProc, IntPtr hmod, uint dwThreadId);
        
        /// <summary>
        /// Passing EVENT_SYSTEM_DESKTOPSWITCH as both eventMin and eventMax limits the hook to that
        /// single event; the result is zero on failure.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWinEventHook")]
        public static extern IntPtr SetWinEventHook(EventConstant eventMin, EventConstant eventMax,
            IntPtr hmodWinEventProc, WinEventProc lpfnWinEventProc, uint idProcess, uint idThread,
            SetWinEventHookFlags dwflags);

        [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx", SetLastError = true)]
        public static extern bool UnhookWindowsHookEx(IntPtr hWinHook);
        
        [DllImport("user32.dll", EntryPoint = "UnhookWinEvent")]
        public static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        [DllImport("user32.dll", EntryPoint = "UnregisterDeviceNotification", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(IntPtr handle);
    }
}
