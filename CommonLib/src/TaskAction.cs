using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace CommonLib
{
  /// <summary>
  /// Task action interface abstraction.
  /// </summary>
  public class TaskAction
  {
    /// <summary>
    /// Notify action and update progress.
    /// </summary>
    /// <param name="message">Optional status message.</param>
    /// <param name="progress">Optional progress value.</param>
    protected void NotifyAction( string message = null, int progress = -1 )
    {
      // Always reports Working. A progress of -1 means none; otherwise it is a percentage from 0
      // to 100.
      OnStateChanged( ActionState.Working, message, progress );
    }

    /// <summary>
    /// Notify action cancelation.
    /// </summary>
    /// <param name="message">Optional cancelation message.</param>
    /// <returns>Always false.</returns>
    protected bool NotifyCancel( string message = null )
    {
      // The return values let a bool method end with return NotifyCancel(...): cancel and failure
      // give false, while success, warning and finished give true.
      OnStateChanged( ActionState.Canceled, message );

      return false;
    }

    /// <summary>
    /// Notify no specific state.
    /// </summary>
    /// <param name="message">Optional result message.</param>
    /// <returns>Always true.</returns>
    protected bool NotifyFinished( string message = null )
    {
      OnStateChanged( ActionState.Finished, message );

      return true;
    }

    /// <summary>
    /// Notify success.
    /// </summary>
    /// <param name="message">Optional success message.</param>
    /// <returns>Always true.</returns>
    protected bool NotifySuccess( string message = null )
    {
      OnStateChanged( ActionState.Succeeded, message );

      return true;
    }

    /// <summary>
    /// Notify warning.
    /// </summary>
    /// <param name="message">Optional warning message.</param>
    /// <returns>Always true.</returns>
    protected bool NotifyWarning( string message = null )
    {
      OnStateChanged ( ActionState.Warning, message );

      return true;
    }

    /// <summary>
    /// Notify failure.
    /// </summary>
    /// <param name="message">Optional error message.</param>
    /// <returns>Always false.</returns>
    protected bool NotifyFailure( string message = null )
    {
      OnStateChanged ( ActionState.Failed, message );

      return false;
    }

    /// <summary>
    /// Notify failure for an object result.
    /// </summary>
    /// <typeparam name="T">Object type.</typeparam>
    /// <param name="message">Optional error message.</param>
    /// <returns>Object null.</returns>
    protected T NotifyFailure<T>( string message = null ) where T : class
    {
      // This lets a method that returns a reference end with return NotifyFailure<T>(...).
      OnStateChanged ( ActionState.Failed, message );

      return null;
    }

    /// <summary>
    /// Notify internal error.
    /// </summary>
    /// <param name="caller">Calling function.</param>
    /// <returns>Always false.</returns>
    protected bool NotifyInternalFailure( [ CallerMemberName ] string caller = "" )
    {
      // The compiler fills caller with the calling member's name, e.g. "Internal error in function
      // Load().".
      return NotifyFailure ( $"Internal error in function {caller}()." );
    }

    /// <summary>
    /// Action states.
    /// </summary>
    public enum ActionState
    {
      Reset,        // started or post-run state
      Run,          // pre-run state
      Working,      // always with a new progress percentage
      Canceled,     // application task action
      Succeeded,    // application task action
      Failed,       // application task action
      Warning,      // non-standard actions
      Finished      // non-standard actions
    }

    /// <summary>
    /// Event argument object for action state.
    /// </summary>
    public class StateChangedEventArgs : System.EventArgs
    {
      /// <summary>
      /// Initialize event argument object.
      /// </summary>
      /// <param name="state">Action state.</param>
      /// <param name="message">Optional message.</param>
      /// <param name="progress">Optional progress status information.</param>
      public StateChangedEventArgs( ActionState state, string message = null, int progress = -1 )
      {
        // Progress is stored without a range check; -1 means no progress.
        State = state;

        Message = message;

        Progress = progress;
      }

      /// <summary>
      /// Action state.
      /// </summary>
      public ActionState State { get; }

      /// <summary>
      /// Message.
      /// </summary>
      public string Message { get; }

      /// <summary>
      /// Progress in percent 0 - 100.
      /// </summary>
      public int Progress { get; }
    }

    /// <summary>
    /// Action state changed event.
    /// </summary>
    public event System.EventHandler<StateChangedEventArgs> StateChanged;

    /// <summary>
    /// (Re-) Raise action state changed event.
    /// </summary>
    /// <param name="state">Action state.</param>
    /// <param name="message">Optional message.</param>
    /// <param name="progress">Optional progress status information, must be -1 or 0...100.</param>
    protected virtual void OnStateChanged( ActionState state, string message = null, int progress = -1 )
    {
      // This overload funnels into the event-args one, so overriding that one observes every
      // notification.
      OnStateChanged( new StateChangedEventArgs( state, message, progress ) );
    }

    /// <summary>
    /// (Re-) Raise action state changed event.
    /// </summary>
    /// <param name="e">Status event argument object.</param>
    protected virtual void OnStateChanged( StateChangedEventArgs e)
    {
      // Handlers run synchronously on the notifying thread before the Notify method returns. With
      // no subscriber nothing happens.
      StateChanged?.Invoke( this, e );
    }

    /// <summary>
    /// Log message handler for action states.
    /// </summary>
    public LogMessage LogEvent { get; set; }

    /// <summary>
    /// Log message of action state changed event handler.
    /// </summary>
    /// <remarks>
    /// Successor classes may add handlers, which exploit more event argument information than state and message, such as progress status information.
    /// </remarks>
    /// <param name="sender">Event source, usually the ApplicationTask object.</param>
    /// <param name="e">Event argument object.</param>
    public void LogStateChanged( object sender, StateChangedEventArgs e )
    {
      // A null e matches no case and logs nothing. The signature fits
      // EventHandler<StateChangedEventArgs>, so this method can be subscribed to StateChanged.
      // With no LogEvent set, nothing is written.
      switch ( e?.State )
      {
        // Reset is never logged.
        case ActionState.Reset:
          break;

        // Cancellation is logged at Information level, not at Warning level.
        case ActionState.Run:
        case ActionState.Working:
        case ActionState.Canceled:
        case ActionState.Succeeded:
          // Progress is appended only when it is set, i.e. not negative.
          if ( e.Progress >= 0 )
            LogEvent?.Invoke( $"Silent action in state {e.State}: {e.Message} [{e.Progress}% progress]", EventLogEntryType.Information );
          else
            LogEvent?.Invoke( $"Silent action in state {e.State}: {e.Message}", EventLogEntryType.Information );
          break;

        // Finished is logged at Warning level, the same as Warning.
        case ActionState.Warning:
        case ActionState.Finished:
          if ( e.Progress >= 0 )
            LogEvent?.Invoke ( $"Silent action in state {e.State}: {e.Message} [{e.Progress}% progress]", EventLogEntryType.Warning );
          else
            LogEvent?.Invoke ( $"Silent action in state {e.State}: {e.Message}", EventLogEntryType.Warning );
          break;

        case ActionState.Failed:
          // Failures are logged at Error level and never show progress.
          LogEvent?.Invoke( $"Silent action in state {e.State}: {e.Message}", EventLogEntryType.Error );
          break;
      }
    }

    /// <summary>
    /// Message type for event handler and subscriber methods.
    /// </summary>
    /// <param name="message">Log message.</param>
    /// <param name="level">Event log entry level.</param>
    public delegate void LogMessage( string message, EventLogEntryType level );
  }
}
