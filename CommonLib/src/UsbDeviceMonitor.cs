/*
 * Reports USB devices being attached or detached, optionally only those with a given vendor and
 * product ID. Start stores the filters and creates and subscribes one DeviceDetector. Each
 * detector event has the hex VID and PID parsed from the device name, and events that match are
 * raised again with those IDs. Cancel stops the detector and drops it, so a later Start creates a
 * new one. Disposing or finalizing cancels it.
 */
using System;
using System.Text.RegularExpressions;

namespace CommonLib
{
   public class UsbDeviceMonitor : IDisposable
   {
      private bool disposedValue;
      private DeviceDetector _deviceDetector;

      ~UsbDeviceMonitor()
      {
         Dispose(false);
      }

      public ushort? VendorID { get; private set; }
      public ushort? ProductID { get; private set; }

      /// <summary>
      /// True only while a detector exists and reports itself active.
      /// </summary>
      public bool IsMonitoring => _deviceDetector?.IsActive ?? false;

      /// <summary>
      /// If a detector already exists, calling again only replaces the filters.
      /// </summary>
      public virtual void Start(ushort? vendor = null, ushort? product = null)
      {
         VendorID = vendor;
         ProductID = product;

         if (_deviceDetector == null)
         {
            _deviceDetector = DeviceDetector.Monitor();
            try
            {
               _deviceDetector.Attached += _deviceDetector_Attached;
               _deviceDetector.Detached += _deviceDetector_Detached;
            }
            catch (Exception ex)
            {
            }
         }
      }

      public virtual void Cancel()
      {
         _deviceDetector?.Cancel();
         _deviceDetector?.Dispose();
         _deviceDetector = null;
      }

      /// <summary>
      /// A null filter matches any ID.
      /// </summary>
      public virtual bool IsMatchingVendorID(ushort idVendor) => VendorID == idVendor || VendorID == null;
      public virtual bool IsMatchingProductID(ushort idProduct) => ProductID == idProduct || ProductID == null;
      public virtual bool IsMonitoredDevice(ushort idVendor, ushort idProduct) => IsMonitoring && IsMatchingVendorID(idVendor) && IsMatchingProductID(idProduct);

      protected static void ParseDevicePath(string path, out ushort vendor, out ushort product)
      {
         // Example: a name containing "\USB#VID_1A2B&PID_0003#" gives vendor 0x1A2B and product 3.
         // If there is no match, the groups are empty and ushort.Parse throws.
         var m = Regex.Match(path, @"\\USB#VID_([0-9a-fA-F]+)&PID_([0-9a-fA-F]+)#");
         vendor = ushort.Parse(m.Groups[1].Value, System.Globalization.NumberStyles.HexNumber);
         product = ushort.Parse(m.Groups[2].Value, System.Globalization.NumberStyles.HexNumber);
      }

      protected virtual void _deviceDetector_Attached(object sender, MonitorDeviceEventArgs e)
      {
         try
         {
            // Names that cannot be parsed throw here and are ignored, as are devices that do not
            // match.
            ParseDevicePath(e.Name, out ushort vendor, out ushort product);
            if (IsMonitoredDevice(vendor, product))
            {
               DeviceAttached?.Invoke(this, new UsbDeviceMonitorEventArgs(e.Name, vendor, product));
            }
         }
         catch (Exception ex)
         {
         }
      }

      protected virtual void _deviceDetector_Detached(object sender, MonitorDeviceEventArgs e)
      {
         try
         {
            ParseDevicePath(e.Name, out ushort vendor, out ushort product);
            if (IsMonitoredDevice(vendor, product))
            {
               DeviceDetached?.Invoke(this, new UsbDeviceMonitorEventArgs(e.Name, vendor, product));
            }
         }
         catch (Exception ex)
         {
         }
      }

      public event EventHandler<UsbDeviceMonitorEventArgs> DeviceAttached;

      public event EventHandler<UsbDeviceMonitorEventArgs> DeviceDetached;

      protected virtual void Dispose(bool disposing)
      {
         // Runs only once. Both Dispose and the finalizer stop monitoring through Cancel.
         if (!disposedValue)
         {
            Cancel();
            if (disposing)
            {
               _deviceDetector?.Dispose();
            }
            disposedValue = true;
         }
      }

      public void Dispose()
      {
         // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
         Dispose(disposing: true);
         GC.SuppressFinalize(this);
      }
   }
}
