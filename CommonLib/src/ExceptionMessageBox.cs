namespace CommonLib
{
  /// <summary>
  /// Exception message box.
  /// </summary>
  public static class ExceptionMessageBox
  {
    /// <summary>
    /// Displays a window with an error message titled by the exception type.
    /// </summary>
    /// <param name="ex">The exception object.</param>
    /// <param name="msg">An optional error message.</param>
    public static System.Windows.Forms.DialogResult Show( System.Exception ex, string msg = null )
    {
      // ex must not be null because its type names the caption, e.g. "IOException". When msg is
      // given, it replaces ex.Message.
      return System.Windows.Forms.MessageBox.Show( msg ?? ex.Message, ex.GetType().Name, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error );
    }
  }
}
