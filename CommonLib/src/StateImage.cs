/*
 * Maps task action states and message box icons to bundled images in four sizes. The state
 * overload sends Canceled and Warning to the warning images and Failed to the error images through
 * the icon overload, and picks the succeeded images itself. Each size chain tests Small, Toolbar
 * and Medium for equality, so any other value, such as a cast (Size)20, gets the 48 image.
 */
namespace CommonLib
{
  /// <summary>
  /// Get image for state or message box icon.
  /// </summary>
  public static class StateImage
  {
    /// <summary>
    /// Size of image.
    /// </summary>
    public enum Size
    {
      /// <summary>
      /// Each value equals the pixel size in the matching resource name, e.g. Toolbar = 24 selects
      /// the _24 images.
      /// </summary>
      Small = 16,
      Toolbar = 24,
      Medium = 32,
      Large = 48
    }

    /// <summary>
    /// Returns a state image.
    /// </summary>
    /// <param name="state">Action state.</param>
    /// <param name="size">Image size.</param>
    /// <returns></returns>
    public static System.Drawing.Image GetImage( TaskAction.ActionState state, Size size = Size.Medium )
    {
      // Reset, Run, Working and Finished have no case and fall through to the null return.
      switch ( state )
      {
        case TaskAction.ActionState.Canceled:
        case TaskAction.ActionState.Warning:
          return GetImage( System.Windows.Forms.MessageBoxIcon.Warning, size );

        case TaskAction.ActionState.Succeeded:
          // Succeeded has no message box icon counterpart, so its images are chosen here directly.
          return size == Size.Small ? Properties.Resources.Succeeded_16
               : size == Size.Toolbar ? Properties.Resources.Succeeded_24
               : size == Size.Medium ? Properties.Resources.Succeeded_32
               : Properties.Resources.Succeeded_48;

        case TaskAction.ActionState.Failed:
          return GetImage( System.Windows.Forms.MessageBoxIcon.Error, size );
      }

      return null;
    }

    /// <summary>
    /// Returns a message box icon image.
    /// </summary>
    /// <param name="icon">Message box icon value.</param>
    /// <param name="size">Image size.</param>
    /// <returns></returns>
    public static System.Drawing.Image GetImage( System.Windows.Forms.MessageBoxIcon icon, Size size = Size.Medium )
    {
      // Exclamation, Hand, Stop and Asterisk share values with Warning, Error and Information, so
      // they match those cases too.
      switch ( icon )
      {
        case System.Windows.Forms.MessageBoxIcon.Question:
          return size == Size.Small ? Properties.Resources.Question_16
               : size == Size.Toolbar ? Properties.Resources.Question_24
               : size == Size.Medium ? Properties.Resources.Question_32
               : Properties.Resources.Question_48;

        case System.Windows.Forms.MessageBoxIcon.Information:
          return size == Size.Small ? Properties.Resources.Info_16
               : size == Size.Toolbar ? Properties.Resources.Info_24
               : size == Size.Medium ? Properties.Resources.Info_32
               : Properties.Resources.Info_48;

        case System.Windows.Forms.MessageBoxIcon.Warning:
          return size == Size.Small ? Properties.Resources.Warning_16
               : size == Size.Toolbar ? Properties.Resources.Warning_24
               : size == Size.Medium ? Properties.Resources.Warning_32
               : Properties.Resources.Warning_48;

        case System.Windows.Forms.MessageBoxIcon.Error:
          return size == Size.Small ? Properties.Resources.Failed_16
               : size == Size.Toolbar ? Properties.Resources.Failed_24
               : size == Size.Medium ? Properties.Resources.Failed_32
               : Properties.Resources.Failed_48;
      }

      // Reached for None or any other unlisted icon value, so callers must accept a null image.
      return null;
    }
  }
}
