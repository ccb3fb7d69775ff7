/*
 * Carries the device name together with the vendor and product IDs parsed from it for attach and
 * detach events.
 */
namespace CommonLib
{
   public class UsbDeviceMonitorEventArgs : MonitorDeviceEventArgs
   {
      public UsbDeviceMonitorEventArgs(string deviceName, ushort vendor, ushort product) : base(deviceName)
      {
         VendorID = vendor;
         ProductID = product;
      }

      public ushort VendorID { get; }
      public ushort ProductID { get; }
   }
}
