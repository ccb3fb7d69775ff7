using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WinApi
{
    /// <summary>
    /// Declarations for hid.dll. Calls marked SetLastError leave the Win32 error for
    /// Marshal.GetLastWin32Error when they return false.
    /// </summary>
    public static class Hid
    {
        /// <summary>
        /// HIDD_ATTRIBUTES. Size must be set to the struct's size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HidDAttributtes
        {
            public int Size;
            public ushort VendorID;
            public ushort ProductID;
            /// <summary>
            /// Field order and widths follow the native struct exactly; reordering or widening one
            /// shifts every later field.
            /// </summary>
            public ushort VersionNumber;
        }

        [DllImport("hid.dll", EntryPoint = "HidD_GetAttributes", SetLastError = true)]
        public static extern bool HidD_GetAttributes(IntPtr hidDeviceObject, ref HidDAttributtes attributes);

        [DllImport("hid.dll", EntryPoint = "HidD_GetHidGuid")]
        public static extern void HidD_GetHidGuid(out Guid hidGuid);

        /// <summary>
        /// bufferLength is in bytes; the string comes back as UTF-16.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetManufacturerString", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool HidD_GetManufacturerString(IntPtr hidDeviceObject, StringBuilder buffer, int bufferLength);

        /// <summary>
        /// Same buffer rule as the manufacturer string: bufferLength counts bytes, so a
        /// StringBuilder of capacity 127 takes 254.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetProductString", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool HidD_GetProductString(IntPtr hidDeviceObject, StringBuilder buffer, int bufferLength);

        [DllImport("hid.dll", EntryPoint = "HidD_GetSerialNumberString", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool HidD_GetSerialNumberString(IntPtr hidDeviceObject, StringBuilder buffer, int bufferLength);
    }
}
