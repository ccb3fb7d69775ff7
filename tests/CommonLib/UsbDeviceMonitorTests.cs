using System;
using System.Collections.Generic;
using System.Reflection;
using CommonLib;
using Xunit;

namespace Tests.Common
{
    public class UsbDeviceMonitorTests
    {
        /// <summary>
        /// Exposes the protected handlers so tests raise attach and detach without real device
        /// notifications.
        /// </summary>
        private class Monitor : UsbDeviceMonitor
        {
            public void Attach(string path) => _deviceDetector_Attached(this, new MonitorDeviceEventArgs(path));
            public void Detach(string path) => _deviceDetector_Detached(this, new MonitorDeviceEventArgs(path));
        }

        // RegisterDeviceNotification is missing under Mono, so Start gets no detector. A detector
        // whose registration handle is set stands for one that registered; no message reaches it.
        private static DeviceDetector Registered(UsbDeviceMonitor monitor, IntPtr handle)
        {
            var detector = (DeviceDetector)Activator.CreateInstance(typeof(DeviceDetector), true);
            typeof(DeviceDetector).GetField("_handleNotification", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(detector, handle);
            typeof(UsbDeviceMonitor).GetField("_deviceDetector", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(monitor, detector);
            return detector;
        }

        [Fact]
        public void ReportsOnlyDevicesMatchingTheFilterFromTheirPath()
        {
            using var monitor = new Monitor();
            monitor.Start(0x046A, 0x00B4);
            Assert.False(monitor.IsMonitoring);
            var detector = Registered(monitor, (IntPtr)1);
            var seen = new List<string>();
            monitor.DeviceAttached += (s, e) => seen.Add($"+{e.VendorID:X4}:{e.ProductID:X4} {e.Name}");
            monitor.DeviceDetached += (s, e) => seen.Add($"-{e.VendorID:X4}:{e.ProductID:X4}");
            // The lowercase VID still matches 0x046A: the hex digits are compared without regard
            // to case.
            const string keyboard = @"\\?\USB#VID_046a&PID_00B4#5&1a2b#{a5dcbf10-6530-11d2-901f-00c04fb951ed}";
            monitor.Attach(keyboard);
            // PID 00B5 does not match the filter and is not reported.
            monitor.Attach(@"\\?\USB#VID_046A&PID_00B5#1#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
            // A HID path is not reported even with matching IDs.
            monitor.Attach(@"\\?\HID#VID_046A&PID_00B4#1#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
            // VID_1046A has five digits and does not match 0x046A.
            monitor.Attach(@"\\?\USB#VID_1046A&PID_00B4#1#");
            // Without a product ID every product of the vendor passes, so PID 1234 is reported on
            // detach.
            monitor.Start(0x046A);
            monitor.Detach(@"\\?\USB#VID_046A&PID_1234#1#");
            Assert.Equal(new[] { "+046A:00B4 " + keyboard, "-046A:1234" }, seen);
            // A zero handle stands for an unregistered detector; the attach below is then dropped.
            typeof(DeviceDetector).GetField("_handleNotification", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(detector, IntPtr.Zero);
            monitor.Attach(keyboard);
            Assert.Equal(2, seen.Count);
        }
    }
}
