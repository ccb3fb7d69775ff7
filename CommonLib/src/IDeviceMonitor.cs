/*
 * Disposable monitor contract raising Attached and Detached device events, reporting activity,
 * cancellable.
 */
using System;

namespace CommonLib
{
    public interface IDeviceMonitor : IDisposable
    {
        bool IsActive { get; }

        void Cancel();

        event EventHandler<MonitorDeviceEventArgs> Attached;

        event EventHandler<MonitorDeviceEventArgs> Detached;
    }
}
