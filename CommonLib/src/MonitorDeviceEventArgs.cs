namespace CommonLib
{
  /// <summary>
  /// Event data that carries only the device name passed at construction.
  /// </summary>
  public class MonitorDeviceEventArgs : System.EventArgs
  {
    /// <summary>
    /// Initialize event argument object.
    /// </summary>
    /// <param name="deviceName">Device name.</param>
    public MonitorDeviceEventArgs( string deviceName )
    {
      Name = deviceName;
    }

    /// <summary>
    /// Device name.
    /// </summary>
    public string Name { get; }
  }
}
