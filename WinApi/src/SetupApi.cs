using System;
using System.Runtime.InteropServices;

namespace WinApi
{
    public static class SetupApi
    {
        /// <summary>
        /// Flags combine with |. With DigcfDeviceinterface the class GUID names an interface class,
        /// and DigcfPresent keeps only devices attached now.
        /// </summary>
        [Flags]
        public enum DiGetClassFlags : uint
        {
            DigcfDefault = 0x00000001,
            DigcfPresent = 0x00000002,
            DigcfAllclasses = 0x00000004,
            DigcfProfile = 0x00000008,
            DigcfDeviceinterface = 0x00000010,
        }

        /// <summary>
        /// SP_DEVICE_INTERFACE_DATA. Size must be set to the struct's size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DeviceInterfaceData
        {
            public int Size;
            public Guid InterfaceClassGuid;
            public int Flags;
            /// <summary>
            /// Reserved is pointer-sized, so the struct size differs between 32- and 64-bit
            /// processes; take Size from Marshal.SizeOf, not from a constant.
            /// </summary>
            public IntPtr Reserved;
        }

        /// <summary>
        /// SP_DEVICE_INTERFACE_DETAIL_DATA with an inline path buffer. Size is the size of the fixed
        /// part (cbSize plus the first character), not of the whole struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DeviceInterfaceDetailData
        {
            /// <summary>
            /// For example, 4 bytes of cbSize plus one 2-byte character give 6 in a 32-bit process;
            /// 64-bit alignment makes it 8.
            /// </summary>
            public int Size;
            /// <summary>
            /// 256 UTF-16 characters including the terminator, so the whole struct is 4 + 512
            /// bytes; pass that as deviceInterfaceDetailDataSize. A longer path does not fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }

        [DllImport("setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList", SetLastError = true)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        /// <summary>
        /// Enumerate with memberIndex 0, 1, 2 and so on until this returns false; the last Win32
        /// error then tells the end of the list from a failure.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInterfaces", SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid,
            uint memberIndex, ref DeviceInterfaceData deviceInterfaceData);

        /// <summary>
        /// Returns INVALID_HANDLE_VALUE on failure; a set it returns must be released with
        /// SetupDiDestroyDeviceInfoList.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevsW", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, DiGetClassFlags flags);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInterfaceDetailW", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref DeviceInterfaceData deviceInterfaceData,
            ref DeviceInterfaceDetailData deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, ref uint requiredSize, IntPtr deviceInfoData);
    }
}
