namespace CommonLib
{
  /// <summary>
  ///  Window system menu.
  /// </summary>
  public class SystemMenu
  {
    /// <summary>
    /// Window message of a system menu command.
    /// </summary>
    private const int WM_SYSCOMMAND = 0x0112;

    /// <summary>
    /// Window system menu.
    /// </summary>
    private readonly System.IntPtr _hSysMenu;

    /// <summary>
    /// Window system menu event handler.
    /// </summary>
    private readonly System.Action<int> _handleSysCommand;

    /// <summary>
    /// Initialize member and event handler.
    /// </summary>
    /// <param name="form">Windows form.</param>
    /// <param name="handler">Window message handler.</param>
    public SystemMenu( System.Windows.Forms.Form form, System.Action<int> handler )
    {
      // The window handle must already exist; otherwise the menu stays zero and every Add call
      // returns false. Passing false gets the menu for changing rather than resetting it.
      _hSysMenu = form.IsHandleCreated ? WinApi.User32.GetSystemMenu ( form.Handle, false ) : System.IntPtr.Zero;

      // The handler must not be null. It receives every system command, built-in ones included,
      // and the message still goes on to the form.
      _handleSysCommand = handler;
    }

    /// <summary>
    /// Add menu item separator.
    /// </summary>
    /// <returns></returns>
    public bool AddSeparator()
    {
      return _hSysMenu != System.IntPtr.Zero && WinApi.User32.AppendMenu ( _hSysMenu, WinApi.User32.MenuFlags.MF_SEPARATOR, System.UIntPtr.Zero, string.Empty );
    }

    /// <summary>
    /// Add menu item.
    /// </summary>
    /// <param name="caption">Item caption.</param>
    /// <param name="id">Item ID.</param>
    /// <returns></returns>
    public bool AddCommand( string caption, int id )
    {
      // The id comes back in WParam of WM_SYSCOMMAND when the item is chosen.
      return _hSysMenu != System.IntPtr.Zero && WinApi.User32.AppendMenu( _hSysMenu, WinApi.User32.MenuFlags.MF_STRING, (System.UIntPtr) id, caption );
    }

    /// <summary>
    /// Handler for window messages.
    /// </summary>
    /// <param name="m">Windows message.</param>
    public void HandleMsg( ref System.Windows.Forms.Message m )
    {
      // separate handling for system commands
      if ( m.Msg == WM_SYSCOMMAND )
        _handleSysCommand ( m.WParam.ToInt32() );
    }
  }
}
