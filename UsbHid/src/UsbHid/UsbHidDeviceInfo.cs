/*
 * Lists present HID device interfaces through SetupAPI and opens each one by its path. It reads
 * the manufacturer, product and serial strings and the vendor and product IDs, then returns the
 * devices matching the optional filters. Devices that cannot be opened or whose attributes cannot
 * be read are skipped. The SetupAPI device list is destroyed in finally even when an exception
 * ends the loop. GetDevicePath turns each enumerated interface into the path used for opening.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using WinApi;
using static WinApi.SetupApi;

namespace UsbHid
{
    public class UsbHidDeviceInfo
    {
        #region Properties

        /// <summary>
        /// String properties default to "" so a failed string query leaves an empty value rather
        /// than null.
        /// </summary>
        public string Manufacturer { get; private set; } = "";
        public string Path { get; private set; }
        public uint ProductID { get; private set; }
        public string Product { get; private set; } = "";
        public string SerialNumber { get; private set; } = "";
        public uint VendorID { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// A zero ID or a null product string disables that filter, and the product match is exact
        /// and case-sensitive. For example, Enumerate(0x1234) returns every device with that vendor
        /// ID.
        /// </summary>
        public static List<UsbHidDeviceInfo> Enumerate(uint vendorId = 0, uint productId = 0, string productSring = null)
        {
            var results = new List<UsbHidDeviceInfo>();
            Hid.HidD_GetHidGuid(out var guid);

            // DigcfPresent limits the list to currently connected devices exposing the HID
            // interface class.
            var devInfoSet = SetupApi.SetupDiGetClassDevs(ref guid, null, IntPtr.Zero, DiGetClassFlags.DigcfDeviceinterface | DiGetClassFlags.DigcfPresent);
            // Size must hold the marshalled struct size before SetupAPI will fill the struct.
            var iface = new DeviceInterfaceData
            {
                Size = Marshal.SizeOf(typeof(DeviceInterfaceData))
            };

            try
            {
                // The index climbs until SetupDiEnumDeviceInterfaces returns false, which ends the
                // list.
                for (uint c = 0; SetupApi.SetupDiEnumDeviceInterfaces(devInfoSet, IntPtr.Zero, ref guid, c, ref iface); c++)
                {
                    var device = new UsbHidDeviceInfo();
                    device.Path = GetDevicePath(devInfoSet, ref iface);

                    // A device already opened elsewhere without sharing, as UsbHidDevice opens it,
                    // fails here and is skipped.
                    var deviceHandle = Kernel32.CreateFile(device.Path, Kernel32.DesiredAccess.GenericRead | Kernel32.DesiredAccess.GenericWrite, Kernel32.ShareMode.Read | Kernel32.ShareMode.Write, IntPtr.Zero, Kernel32.CreationDisposition.OpenExisting, Kernel32.FlagsAndAttributes.Overlapped, IntPtr.Zero);

                    if (deviceHandle == Kernel32.INVALID_HANDLE_VALUE)
                    {
                        continue;
                    }

                    // One 256-character builder is reused; each successful query overwrites its
                    // contents before being copied out.
                    var sb = new StringBuilder(256);
                    if (Hid.HidD_GetManufacturerString(deviceHandle, sb, sb.Capacity))
                    {
                        device.Manufacturer = sb.ToString();
                    }

                    if (Hid.HidD_GetProductString(deviceHandle, sb, sb.Capacity))
                    {
                        device.Product = sb.ToString();
                    }

                    if (Hid.HidD_GetSerialNumberString(deviceHandle, sb, sb.Capacity))
                    {
                        device.SerialNumber = sb.ToString();
                    }

                    var attr = new Hid.HidDAttributtes
                    {
                        Size = Marshal.SizeOf(typeof(Hid.HidDAttributtes))
                    };

                    // Devices whose attributes cannot be read are dropped, closing their handle
                    // first.
                    if (!Hid.HidD_GetAttributes(deviceHandle, ref attr))
                    {
                        Kernel32.CloseHandle(deviceHandle);
                        continue;
                    }

                    device.VendorID = attr.VendorID;
                    device.ProductID = attr.ProductID;

                    // A failed close throws and aborts the whole enumeration, though finally still
                    // frees the list.
                    if (!Kernel32.CloseHandle(deviceHandle))
                    {
                        throw new Win32Exception();
                    }

                    // Filters are applied only after querying, so every present device is opened
                    // even if it will not match.
                    if (vendorId != 0 && device.VendorID != vendorId)
                    {
                        continue;
                    }

                    if (productId != 0 && device.ProductID != productId)
                    {
                        continue;
                    }

                    if (productSring != null && !productSring.Equals(device.Product))
                    {
                        continue;
                    }

                    results.Add(device);
                }
            }
            finally
            {
                SetupApi.SetupDiDestroyDeviceInfoList(devInfoSet);
            }

            return results;
        }

        private static string GetDevicePath(IntPtr deviceInfoSet, ref DeviceInterfaceData iface)
        {
            // Size is set by pointer width (8 for a 64-bit process, 5 otherwise), not by the full
            // struct size.
            var interfaceDetail = new DeviceInterfaceDetailData
            {
                Size = Marshal.SizeOf(typeof(IntPtr)) == 8 ? 8 : 5 // Opps. Magic number. This is how the WinDDK says to do it.
            };
            uint size = 0;
            // Makes a single call with the marshalled struct size as the buffer size and no prior
            // size query; any failure throws Win32Exception out of Enumerate.
            if (!SetupApi.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref iface, ref interfaceDetail, (uint)Marshal.SizeOf(interfaceDetail), ref size, IntPtr.Zero))
            {
                throw new Win32Exception();
            }

            return interfaceDetail.DevicePath;
        }
        #endregion
    }
}
