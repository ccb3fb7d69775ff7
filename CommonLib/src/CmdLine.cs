namespace CommonLib
{
  /// <summary>
  /// Command line arguments abstraction.
  /// </summary>
  public class CmdLine
  {
    /// <summary>
    /// Command line arguments.
    /// </summary>
    private readonly string[] _args;

    /// <summary>
    /// Exception to be thrown if argument at given index is not an option.
    /// </summary>
    public class NoOptionException : System.Exception
    {
      /// <summary>
      /// Initialize exception.
      /// </summary>
      public NoOptionException( )
      : base( "The command line argument is not an option.")
      {
      }

      /// <summary>
      /// Initialize exception.
      /// </summary>
      /// <param name="argument">The command line argument.</param>
      public NoOptionException( string argument )
      : this()
      {
        Argument = argument;
      }

      /// <summary>
      /// Initialize exception.
      /// </summary>
      /// <param name="message">Exception message.</param>
      /// <param name="argument">The command line argument.</param>
      public NoOptionException( string message, string argument )
      : base( message )
      {
        Argument = argument;
      }

      /// <summary>
      /// Argument stays null with this constructor; only the message and the inner exception are
      /// kept. The same holds for the matching constructors of the other exceptions here.
      /// </summary>
      public NoOptionException( string message, System.Exception inner )
      : base( message, inner )
      {
      }

      /// <summary>
      /// The command line argument.
      /// </summary>
      public string Argument { get; }
    }

    /// <summary>
    /// Exception to be thrown if an argument for an option is missing.
    /// </summary>
    public class MissingArgumentException : System.Exception
    {
      /// <summary>
      /// Initialize exception.
      /// </summary>
      public MissingArgumentException( )
      : base( "A required command line argument is missing." )
      {
      }

      /// <summary>
      /// Initialize exception.
      /// </summary>
      /// <param name="message">Exception message.</param>
      public MissingArgumentException( string message )
      : base( message )
      {
      }

      public MissingArgumentException( string message, System.Exception inner )
      : base( message, inner )
      {
      }
    }

    /// <summary>
    /// Exception to be thrown if argument at given index is no value.
    /// </summary>
    public class NoValueException : System.Exception
    {
      /// <summary>
      /// Initialize exception.
      /// </summary>
      public NoValueException( )
      : base("The command line argument is not a value.")
      {
      }

      /// <summary>
      /// Initialize exception.
      /// </summary>
      /// <param name="argument">The command line argument.</param>
      public NoValueException( string argument )
      : this()
      {
        Argument = argument;
      }

      /// <summary>
      /// Initialize exception.
      /// </summary>
      /// <param name="message">Exception message.</param>
      /// <param name="argument">The command line argument.</param>
      public NoValueException( string message, string argument )
      : base( message )
      {
        Argument = argument;
      }

      public NoValueException( string message, System.Exception inner )
      : base( message, inner )
      {
      }

      /// <summary>
      /// The command line argument.
      /// </summary>
      public string Argument { get; }
    }

    /// <summary>
    /// Exception to be thrown if argument at given index is no task.
    /// </summary>
    public class NoTaskException : System.Exception
    {
      /// <summary>
      /// Initialize exception.
      /// </summary>
      public NoTaskException( )
      : base( "The command line argument is not a valid task.")
      {
      }

      /// <summary>
      /// Initialize exception.
      /// </summary>
      /// <param name="argument">The command line argument.</param>
      public NoTaskException( string argument )
      : this()
      {
        Argument = argument;
      }

      /// <summary>
      /// Initialize exception.
      /// </summary>
      /// <param name="message">Exception message.</param>
      /// <param name="argument">The command line argument.</param>
      public NoTaskException( string message, string argument )
      : base( message )
      {
        Argument = argument;
      }

      public NoTaskException( string message, System.Exception inner )
      : base( message, inner )
      {
      }

      /// <summary>
      /// The command line argument.
      /// </summary>
      public string Argument { get; }
    }

    /// <summary>
    /// Exception to be thrown if argument at given index is no number.
    /// </summary>
    public class NoNumberException : System.Exception
    {
      /// <summary>
      /// Initialize exception.
      /// </summary>
      public NoNumberException()
      : base("The command line argument is not a number.")
      {
      }

      /// <summary>
      /// Initialize exception.
      /// </summary>
      /// <param name="argument">The command line argument.</param>
      public NoNumberException( string argument )
      : this()
      {
        Argument = argument;
      }

      /// <summary>
      /// Initialize exception.
      /// </summary>
      /// <param name="message">Exception message.</param>
      /// <param name="argument">The command line argument.</param>
      public NoNumberException( string message, string argument )
      : base( message )
      {
        Argument = argument;
      }

      public NoNumberException( string message, System.Exception inner )
      : base( message, inner )
      {
      }

      /// <summary>
      /// The command line argument.
      /// </summary>
      public string Argument { get; }
    }

    /// <summary>
    /// Initialize cmd line object's member.
    /// </summary>
    /// <param name="cmdLineArgs">Command line arguments.</param>
    public CmdLine( string[] cmdLineArgs )
    {
      // The array is stored by reference and may be null; a null array acts like an empty command
      // line because Arguments then reports 0.
      _args = cmdLineArgs;
    }

    /// <summary>
    /// The number of arguments.
    /// </summary>
    public int Arguments => _args?.Length ?? 0;

    /// <summary>
    /// A summary string of the command line arguments.
    /// </summary>
    public override string ToString()
    {
      // base.ToString() yields the full type name, e.g. "CommonLib.CmdLine (3 arguments)"; a
      // subclass shows its own type name instead.
      return string.Format( "{0} ({1} arguments)", base.ToString(), Arguments );
    }

    /// <summary>
    /// Check whether an option name is valid.
    /// </summary>
    /// <param name="name">An option name.</param>
    /// <returns>The name is valid.</returns>
    /// <exception cref="System.ArgumentException">The option name must not contain a space or dash character.</exception>
    protected static bool IsValidOptionName( string name )
    {
      // empty name needs no option
      if ( string.IsNullOrWhiteSpace( name ) )
        return false;

      // Whitespace or a quote would split or break the argument, and '-' or '/' are option
      // prefixes, so such names throw instead of being dropped silently like blank ones.
      if ( name.IndexOfAny( new char[] { ' ', '\t', '\n', '\r', '"', '-', '/' } ) >= 0 )
        throw new System.ArgumentException("Invalid option name", "name");

      return true;
    }

    /// <summary>
    /// Create a command line argument for an option with a boolean value.
    /// </summary>
    /// <param name="name">Option name.</param>
    /// <param name="value">Boolean value.</param>
    /// <returns></returns>
    public static string CreateArgument( string name, bool value )
    {
      // empty name needs no option
      if ( IsValidOptionName( name ) )
      {
        // only add a boolean option if it is true
        if ( value )
          return " /" + name;
      }

      // an inactive option is an empty string
      return string.Empty;
    }

    /// <summary>
    /// Create a command line argument for an option with a string value.
    /// </summary>
    /// <param name="name">Option name.</param>
    /// <param name="value">String value.</param>
    /// <returns></returns>
    public static string CreateArgument( string name, string value )
    {
      // empty name or value needs no option
      if ( IsValidOptionName( name ) && !string.IsNullOrEmpty( value ) )
      {
        // The leading space lets results be concatenated directly, e.g. name "o" and value "a b"
        // give  /o "a b"; an empty value adds nothing.
        return $" /{name} {QuoteArgument( value )}";
      }

      // an invalid option is an empty string
      return string.Empty;
    }

    /// <summary>
    /// Create a command line argument for an option with an integer value.
    /// </summary>
    /// <param name="name">Option name.</param>
    /// <param name="value">Long integer value.</param>
    /// <returns></returns>
    public static string CreateArgument( string name, long value )
    {
      // empty name or value needs no option
      if ( IsValidOptionName( name ) && value != 0L )
      {
        // Zero is omitted, so on reading it only comes back as the default(T) of a missing number.
        // A negative value such as -3 gives " /n -3", which reads back through GetNextNumber but
        // not GetNextValue, because IsValue rejects a leading '-'.
        return string.Format( " /{0} {1}", name, value );
      }

      // an invalid option is an empty string
      return string.Empty;
    }

    /// <summary>
    /// Enclose a command line argument in quotation marks, if it consists of several words.
    /// </summary>
    /// <param name="value">Command line argument.</param>
    /// <returns>Command line argument within quotation marks.</returns>
    public static string QuoteArgument( string value )
    {
      // Null becomes empty, and an empty value stays empty rather than becoming a pair of quotes.
      if ( value == null )
        return string.Empty;

      // The first whitespace character or quotation mark decides, e.g. "C:\My Files" is quoted
      // while "C:\Data" is returned unchanged. Within the quotes a quotation mark becomes \" and the
      // backslashes before it or before the closing quote are doubled, e.g. "C:\My Files\\".
      foreach ( var chr in value )
      {
        // only enclose an argument in quotation marks, when it consists of several words or holds one
        if ( char.IsWhiteSpace( chr ) || chr == '"' )
          return "\"" + System.Text.RegularExpressions.Regex.Replace(
            System.Text.RegularExpressions.Regex.Replace( value, @"(\\*)""", @"$1$1\""" ), @"(\\+)\z", "$1$1" ) + "\"";
      }

      // return a potentially empty argument
      return value;
    }

    /// <summary>
    /// Check whether argument at given index is option.
    /// </summary>
    /// <param name="index">Argument's index.</param>
    /// <returns></returns>
    public bool IsOption( int index )
    {
      // The index is checked first, so out-of-range indexes and a null array give false instead of
      // throwing.
      return IsValidIndex( index ) && IsOption( _args[ index ] );
    }

    /// <summary>
    /// Check whether argument at given index is value.
    /// </summary>
    /// <param name="index">Argument's index.</param>
    /// <returns></returns>
    public bool IsValue( int index )
    {
      return IsValidIndex( index ) && IsValue( _args[ index ] );
    }

    /// <summary>
    /// Check whether argument at given index is a number.
    /// </summary>
    /// <param name="index">Argument's index.</param>
    /// <returns></returns>
    public bool IsNumber( int index )
    {
      return IsValidIndex( index ) && IsNumber( _args[index] );
    }

    /// <summary>
    /// Get argument at given index.
    /// </summary>
    /// <param name="index">Argument's index.</param>
    /// <returns>An empty string for an invalid index.</returns>
    public string GetArgument( int index )
    {
      // An out-of-range index yields an empty string, which looks the same as an argument that is
      // genuinely empty.
      return IsValidIndex( index ) ? _args[ index ] : string.Empty;
    }

    /// <summary>
    /// Get option name at given index.
    /// </summary>
    /// <param name="index">Argument's index.</param>
    /// <returns>An empty string for an invalid index.</returns>
    public string GetOption( int index )
    {
      // Only the index check is lenient; an in-range argument that is not an option still throws
      // NoOptionException.
      return IsValidIndex( index ) ? GetOption( _args[ index ] ) : string.Empty;
    }

    /// <summary>
    /// Get value at given index.
    /// </summary>
    /// <param name="index">Argument's index.</param>
    /// <returns>An empty string for an invalid index.</returns>
    public string GetValue( int index )
    {
      // An in-range argument that looks like an option still throws NoValueException.
      return IsValidIndex( index ) ? GetValue( _args[ index ] ) : string.Empty;
    }

    /// <summary>
    /// Get number at given index.
    /// </summary>
    /// <param name="index">Argument's index.</param>
    /// <returns>The default value for an invalid index.</returns>
    public T GetNumber<T>( int index )
    {
      // Out of range yields default(T), e.g. 0 for int.
      return IsValidIndex( index ) ? GetNumber<T>( _args[ index ] ) : default(T);
    }

    /// <summary>
    /// Get next value at given index.
    /// </summary>
    /// <param name="index">Current argument's index.</param>
    /// <param name="optional">The next argument should be a value.</param>
    /// <returns></returns>
    public string GetNextValue( ref int index, bool optional = false )
    {
      // The index advances only when the next argument is a value. On an optional miss it stays
      // unchanged and an empty string is returned.
      if ( IsValue( index + 1 ) )
        return _args[ ++index ];

      if ( optional )
        return string.Empty;

      // Raised when the next argument is absent or looks like an option.
      throw new MissingArgumentException();
    }

    /// <summary>
    /// Get next number at given index.
    /// </summary>
    /// <param name="index">Current argument's index.</param>
    /// <param name="optional">The next argument should be a number.</param>
    /// <returns></returns>
    public T GetNextNumber<T>( ref int index, bool optional = false )
    {
      // IsNumber is also tried because IsValue rejects a leading '-', so "-5" would otherwise
      // count as an option. The index is advanced before conversion, so after a NoNumberException
      // it points at the rejected argument, e.g. "abc".
      if ( IsValue( index + 1 ) || IsNumber( index + 1 ) )
        return GetNumber<T>( _args[ ++index ] );

      if ( optional )
        return default( T );

      throw new MissingArgumentException();
    }

    /// <summary>
    /// Check whether index is within valid range.
    /// </summary>
    /// <param name="index">Argument's index.</param>
    /// <returns></returns>
    protected bool IsValidIndex( int index )
    {
      // Arguments is 0 for a null array, so every index is invalid then.
      return index >= 0 && index < Arguments;
    }

    /// <summary>
    /// Get option name of argument, if it is an option.
    /// </summary>
    /// <param name="arg">Command line argument.</param>
    /// <returns></returns>
    protected static string GetOption( string arg )
    {
      // Guards the Substring calls below, which throw for fewer than two characters; "--" alone
      // would otherwise yield an empty option name.
      if ( arg == null || arg.Length < 2 || arg == "--" )
        throw new NoOptionException( arg );

      // "--name" gives "name". This is tested before the single-character prefix so that both
      // dashes are stripped.
      if ( arg.Substring( 0, 2 ) == "--" )
        return arg.Substring( 2 );

      // "-n" and "/n" both give "n".
      if ( "-/".Contains( arg.Substring( 0, 1 ) ) )
        return arg.Substring( 1 );

      throw new NoOptionException( arg );
    }

    /// <summary>
    /// Get value of argument, if it is a value.
    /// </summary>
    /// <param name="arg">Command line argument.</param>
    /// <returns></returns>
    protected static string GetValue( string arg )
    {
      if ( IsValue( arg ) )
        return arg;

      throw new NoValueException( arg );
    }

    /// <summary>
    /// Get number of argument, if it is a number.
    /// </summary>
    /// <param name="arg">Command line argument.</param>
    /// <returns></returns>
    protected static T GetNumber<T>( string arg )
    {
      try
      {
        // Conversion uses the current culture and the target type's range, e.g.
        // GetNumber<byte>("300") overflows. Every failure, whether format, overflow or cast,
        // becomes NoNumberException, and the inner exception is not kept.
        return (T) System.Convert.ChangeType( arg, typeof(T) );
      }
      catch ( System.Exception )
      {
        throw new NoNumberException( arg );
      }
    }

    /// <summary>
    /// Check whether argument contains an option.
    /// </summary>
    /// <param name="arg">Command line argument.</param>
    /// <returns></returns>
    protected static bool IsOption( string arg )
    {
      // Length is checked first so Substring cannot throw. "-" and "--" are not options but "-5"
      // is, which is why numbers also need IsNumber.
      return arg?.Length >= 2 && "-/".Contains( arg.Substring( 0, 1 ) ) && arg != "--";
    }

    /// <summary>
    /// Check whether argument contains a value.
    /// </summary>
    /// <param name="arg">Command line argument.</param>
    /// <returns></returns>
    protected static bool IsValue( string arg )
    {
      // consider a null argument empty, a value must not start with option prefixes but may be empty or consist of a single character
      return arg != null && (arg.Length < 2 || arg.Substring( 0, 2 ) != "--") && (arg.Length < 1 || !"-/".Contains( arg.Substring( 0, 1 ) ));
    }

    /// <summary>
    /// Check whether argument contains an integer number.
    /// </summary>
    /// <param name="arg">Command line argument.</param>
    /// <returns></returns>
    protected static bool IsNumber( string arg )
    {
      // a number cannot have less than one character
      if ( arg == null || arg.Length < 1 )
        return false;

      // Surrounding whitespace and one leading '-' are allowed, e.g. " -42 " is a number, while
      // "+5", "1.5" and "1 2" are not.
      int i = 0;

      // ignore any leading space
      while ( char.IsWhiteSpace( arg[ i ] ) )
      {
        // An argument made only of whitespace is no number.
        if ( ++i >= arg.Length )
          return false;
      }

      // a negative number must start with a minus sign
      if ( arg[ i ] == '-' )
      {
        // A minus sign alone is no number.
        if ( ++i >= arg.Length )
          return false;
      }

      // a number needs a digit here, so a sign followed by whitespace, as in "- ", is none
      if ( !char.IsDigit( arg[ i ] ) )
        return false;

      // skip the digits up to the end of the argument
      while ( char.IsDigit( arg[ i ] ) )
      {
        // Reaching the end inside the digits means success.
        if ( ++i >= arg.Length )
          return true;
      }

      // ignore any trailing space
      while ( char.IsWhiteSpace( arg[ i ] ) )
      {
        // Trailing whitespace may end the argument, but nothing may follow it, so "1 2" fails.
        if ( ++i >= arg.Length )
          return true;
      }

      // any other character makes the argument no number
      return false;
    }
  }
}
