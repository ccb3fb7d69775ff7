namespace CommonLib
{
  /// <summary>
  /// Name-value pair of file property information.
  /// </summary>
  public class FileProperty
  {
    /// <summary>
    /// Initialize member variables.
    /// </summary>
    /// <param name="name">Property name.</param>
    /// <param name="value">Property value.</param>
    protected FileProperty( string name = null, string value = null )
    {
      // The constructor is protected, so instances come from the factory methods or from
      // subclasses. Both values may be null.
      Name = name;
      Value = value;
    }

    /// <summary>
    /// Property name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Property value.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// String object with property name and value.
    /// </summary>
    /// <returns>String object with property name and value.</returns>
    public override string ToString()
    {
      // Without a name only the value is shown, e.g. "1.0"; with one the result is "Version: 1.0".
      return string.IsNullOrWhiteSpace( Name ) ? Value : $"{Name}: {Value}";
    }

    /// <summary>
    /// String object with property name suffixed by a colon.
    /// </summary>
    public string Title => !string.IsNullOrWhiteSpace( Name ) ? $"{Name}:" : string.Empty;

    /// <summary>
    /// Property is valid.
    /// </summary>
    public bool Valid => !string.IsNullOrWhiteSpace( Name );

    /// <summary>
    /// Create a file property information object, if name is not null.
    /// </summary>
    /// <param name="name">Value name.</param>
    /// <param name="value">String value, may be null.</param>
    /// <returns></returns>
    public static FileProperty MakeFilePropertyInformation( string name, string value )
    {
      // Only a null name is rejected. A blank name still creates a property, but its Valid is
      // false.
      return name != null ? new FileProperty( name, value ) : null;
    }

    /// <summary>
    /// Create a file property information object, if the value is not 0xffff.
    /// </summary>
    /// <param name="name">Value name.</param>
    /// <param name="value">Word integer value formatted as hexadecimal.</param>
    /// <returns></returns>
    public static FileProperty MakeHexWordFilePropertyInformation( string name, ushort value = ushort.MaxValue )
    {
      // 0xffff, which is also the default, means absent; e.g. 0x1a gives "001a".
      return value != ushort.MaxValue ? MakeFilePropertyInformation( name, $"{value:x4}" ) : null;
    }

    /// <summary>
    /// Create a file property information object, if the value is not 0xffff.
    /// </summary>
    /// <param name="name">Value name.</param>
    /// <param name="value">Word integer value.</param>
    /// <returns></returns>
    public static FileProperty MakeWordFilePropertyInformation( string name, ushort value = ushort.MaxValue )
    {
      // The same sentinel applies here, and 42 gives "42".
      return value != ushort.MaxValue ? MakeFilePropertyInformation( name, $"{value}" ) : null;
    }

    /// <summary>
    /// Create a file property information object, if value is not null.
    /// </summary>
    /// <param name="name">Value name.</param>
    /// <param name="value">Object value, may be null.</param>
    /// <returns></returns>
    public static FileProperty MakeFilePropertyInformation( string name, object value = null )
    {
      // A null object yields no property, whereas a null string passed to the string overload
      // yields one with a null Value. Objects are formatted through their ToString.
      return value != null ? MakeFilePropertyInformation( name, $"{value}" ) : null;
    }
  }
}
