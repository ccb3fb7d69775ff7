namespace CommonLib
{
  /// <summary>
  /// Command line arguments for an application task abstraction.
  /// </summary>
  /// <typeparam name="TTask">Application task's data type.</typeparam>
  public abstract class TaskCmdLine<TTask> : CmdLine where TTask: ApplicationTask
  {
    /// <summary>
    /// Returns an invalid task in a new task object for came argument.
    /// </summary>
    /// <returns>Invalid task.</returns>
    protected abstract TTask GetInvalidTask();

    /// <summary>
    /// Returns a task from a string as a new task object.
    /// </summary>
    /// <param name="arg">Command line argument.</param>
    /// <returns>Task object for came argument.</returns>
    protected abstract TTask GetTaskArgument( string arg );

    /// <summary>
    /// Initialize cmd line object's member.
    /// </summary>
    /// <param name="cmdLineArgs">Command line arguments.</param>
    public TaskCmdLine( string[] cmdLineArgs )
    : base(cmdLineArgs)
    {
    }

    /// <summary>
    /// Create a command line argument for a task option.
    /// </summary>
    /// <param name="name">Option name.</param>
    /// <param name="value">Option task.</param>
    /// <returns></returns>
    public static string CreateArgument( string name, TTask value )
    {
      // empty name or value needs no option
      if ( IsValidOptionName( name ) && value?.IsValid == true )
      {
        // Null or invalid tasks are omitted. value.Argument supplies the task's own command-line
        // text after the option name.
        return $" /{name} {value.Argument}";
      }

      // an invalid option is an empty string
      return string.Empty;
    }

    /// <summary>
    /// Get action at given index.
    /// </summary>
    /// <param name="index">Argument's index.</param>
    /// <returns>An invalid action for an invalid index.</returns>
    public TTask GetTask( int index )
    {
      // An out-of-range index yields the invalid task rather than throwing, but an in-range
      // argument that matches no task still throws NoTaskException.
      return IsValidIndex( index ) ? GetTaskArgument(index) : GetInvalidTask();
    }

    /// <summary>
    /// Get next action at given index.
    /// </summary>
    /// <param name="index">Current argument's index.</param>
    /// <param name="optional">The next argument should be an action.</param>
    /// <returns></returns>
    public TTask GetNextTask( ref int index, bool optional = false )
    {
      // Only a value-shaped argument is parsed. The index advances before parsing, so after a
      // NoTaskException it points at the rejected argument.
      if ( IsValue( index + 1 ) )
        return GetTaskArgument( ++index );

      if ( optional )
        return GetInvalidTask();

      throw new MissingArgumentException();
    }

    /// <summary>
    /// Get action from a string as a new task object.
    /// </summary>
    /// <param name="index">Command line index.</param>
    /// <returns>Task for came argument.</returns>
    private TTask GetTaskArgument( int index )
    {
      string arg = GetArgument( index );

      TTask task = GetTaskArgument( arg );

      // A null result from the subclass means the argument matched no task.
      if ( task == null )
        throw new NoTaskException( arg );

      return task;
    }
  }
}
