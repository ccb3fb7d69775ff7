/*
 * Runs a hidden 1x1 native window that registers for device-interface notifications of one
 * interface class GUID and turns the matching WM_DEVICECHANGE messages into Attached and Detached
 * events. Monitor creates the window handle and registers it with RegisterDeviceNotification; if
 * registration fails it returns null. The notification handle it stores is what IsActive tests.
 * WndProc reads the device name from the broadcast structure, and Cancel unregisters. Dispose, or
 * the finalizer, runs Cancel and then destroys the window, and does so only once.
 */
namespace CommonLib;

using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WinApi;

/// <summary>
/// Detects when a Device is attached or detached.
/// </summary>
public class DeviceDetector : NativeWindow, IDeviceMonitor, IDisposable
{
    public static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new("A5DCBF10-6530-11D2-901F-00C04FB951ED");
    public static readonly Guid GUID_DFU = new("3FE809AB-FB91-4CB5-A643-69670D52366E");
    public static readonly Guid GUID_READER = new("50DD5230-BA8A-11D1-BF5D-0000F805F530");

    /// <summary>
    /// Zero means not registered; Cancel sets it back to zero, so a second Cancel returns early.
    /// </summary>
    private IntPtr _handleNotification = IntPtr.Zero;
    private bool _disposedValue;

    /// <summary>
    /// Event to be issued when a Device is attached.
    /// </summary>
    public event EventHandler<MonitorDeviceEventArgs>? Attached;

    /// <summary>
    /// Event to be issued when a Device is detached.
    /// </summary>
    public event EventHandler<MonitorDeviceEventArgs>? Detached;

    public bool IsActive => _handleNotification != IntPtr.Zero;

    /// <summary>
    /// Private, so every instance comes from Monitor, which creates the window and the registration
    /// together.
    /// </summary>
    private DeviceDetector()
    {
    }

    ~DeviceDetector()
    {
        Dispose(false);
    }

    /// <summary>
    /// Monitors the attachment and detachment of USB devices
    /// </summary>
    /// <returns>Instances of DeviceDetector</returns>
    public static DeviceDetector? Monitor()
    {
        return Monitor(GUID_DEVINTERFACE_USB_DEVICE);
    }

    /// <summary>
    /// Specify the device interface in guid to start monitoring
    /// </summary>
    /// <param name="guid">GUID to monitor</param>
    /// <returns>Instances of DeviceDetector</returns>
    public static DeviceDetector? Monitor(Guid guid)
    {
        var deviceDetector = new DeviceDetector();

        try
        {
            // The window handle has to exist first, because it is the target passed to
            // RegisterDeviceNotification.
            deviceDetector.CreateHandle(new CreateParams { Height = 1, Width = 1 });
            User32.DEV_BROADCAST_DEVICEINTERFACE dbcc = new()
            {
                Size = (uint)Marshal.SizeOf(typeof(User32.DEV_BROADCAST_DEVICEINTERFACE)),
                DeviceType = User32.DeviceType.DBT_DEVTYP_DEVICEINTERFACE,
                ClassGuid = guid
            };
            // The buffer is sized from the same struct whose Size field was set, so the two match;
            // the finally frees it whether or not registration succeeds.
            var buffer = Marshal.AllocHGlobal((int)dbcc.Size);
            Marshal.StructureToPtr(dbcc, buffer, false);
            try
            {
                deviceDetector._handleNotification = User32.RegisterDeviceNotification(deviceDetector.Handle, buffer, 0);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            if (!deviceDetector.IsActive)
            {
                // Win32Exception with no arguments takes the last Win32 error; the catch below
                // swallows it, so callers only see null.
                throw new System.ComponentModel.Win32Exception();
            }

            return deviceDetector;
        }
        catch (Exception)
        {
            // Disposing here destroys the window handle that was already created; Cancel does
            // nothing because no registration is held.
            deviceDetector?.Dispose();
        }
        return null;
    }

    /// <summary>
    /// Windows Proc
    /// </summary>
    /// <param name="m">Message</param>
    protected override void WndProc(ref Message m)
    {
        if (m.Msg == (int)User32.WindowMessage.WM_DEVICECHANGE)
        {
            try
            {
                // Any other WParam value passes through without raising an event.
                switch ((uint)m.WParam)
                {
                    case (uint)User32.DeviceChangeEvent.DBT_DEVICEARRIVAL:
                        Attached?.Invoke(this, GetEventArgs(m.LParam));
                        break;
                    case (uint)User32.DeviceChangeEvent.DBT_DEVICEREMOVECOMPLETE:
                        Detached?.Invoke(this, GetEventArgs(m.LParam));
                        break;
                }
            }
            catch (Exception)
            {
                // 監視対象と異なるデバイスがアタッチ/デタッチされた場合でもイベントが発生するので、吐かずに無視する
            }
        }
        // Every message, including WM_DEVICECHANGE, still goes on to the base handler.
        base.WndProc(ref m);
    }

    /// <summary>
    /// LParamで渡されたDEV_BROADCAST_DEVICEINTERFACEを元にMonitorDeviceEventArgsに詰めて返す
    /// </summary>
    /// <param name="lParam">LPARAMで飛んでくるポインタ</param>
    /// <returns></returns>
    protected static MonitorDeviceEventArgs GetEventArgs(IntPtr lParam)
    {
        // Only the common header is read first, because LParam may point at a broadcast of another
        // device type; the larger interface struct is read only after the type check.
        var hdr = (User32.DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(User32.DEV_BROADCAST_HDR))!;

        if (hdr.DeviceType != User32.DeviceType.DBT_DEVTYP_DEVICEINTERFACE)
        {
            // WndProc's catch swallows this, so broadcasts of other device types raise no event.
            throw new System.IO.InvalidDataException();
        }

        // LPARAMで飛んでくるDEV_BROADCAST_DEVICEINTERFACE
        var devInf = (User32.DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(User32.DEV_BROADCAST_DEVICEINTERFACE))!;
        return new MonitorDeviceEventArgs(devInf.Name);
    }

    /// <summary>
    /// Cancel the monitoring of the device
    /// </summary>
    public void Cancel()
    {
        if (!IsActive)
        {
            return;
        }

        // 監視をキャンセル
        User32.UnregisterDeviceNotification(_handleNotification);
        _handleNotification = IntPtr.Zero;
    }

    #region Dispose

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            Cancel();
            // Unregistering comes before destroying the window that the notifications are sent to.
            DestroyHandle();

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    #endregion Dispose
}
