namespace CommonLib;

using System;
using System.Diagnostics;
using System.Windows.Forms;

public class Log : IDisposable
{
    private readonly EventLog _eventLog;

    public Log(string source, EventLogEntryType logLevel)
    {
        _eventLog = new EventLog
        {
            Source = source,
        };
        LogLevel = logLevel;
    }

    /// <summary>
    /// Gets or sets the log level
    /// </summary>
    public EventLogEntryType LogLevel { get; set; }

    /// <summary>
    /// Initializes unhandled exception logging to the event log
    /// </summary>
    /// <param name="source">Event Log Source</param>
    public static void InitUnhandledExceptionLogging(string source)
    {
        // Skipped under a debugger so exceptions still break into it.
        if (!Debugger.IsAttached)
        {
            Application.ThreadException += (sender, e) =>
            {
                UnhandledException(source, e.Exception);
            };
            // Routes UI-thread exceptions to ThreadException; this must run before the first form
            // is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                // ExceptionObject may not be an Exception, so ex can be null.
                UnhandledException(source, e.ExceptionObject as Exception);
            };
        }
    }

    /// <summary>
    /// Output error log
    /// </summary>
    /// <param name="message">log text</param>
    public void Error(string message)
    {
        // Error=1, Warning=2, Information=4. With LogLevel=Warning (2), errors and warnings are
        // written, information (4) is skipped.
        if (LogLevel < EventLogEntryType.Error)
        {
            return;
        }

        // Serialises writes from several threads; Dispose takes the same lock, so no write
        // overlaps disposal.
        lock (_eventLog)
        {
            _eventLog.WriteEntry(message, EventLogEntryType.Error);
        }
    }

    /// <summary>
    /// Output error log
    /// </summary>
    /// <param name="ex">log</param>
    public void Error(Exception ex)
    {
        Error(ex.ToString());
    }

    /// <summary>
    /// Output information log
    /// </summary>
    /// <param name="message">log text</param>
    public void Information(string message)
    {
        if (LogLevel < EventLogEntryType.Information)
        {
            return;
        }

        lock (_eventLog)
        {
            _eventLog.WriteEntry(message, EventLogEntryType.Information);
        }
    }

    /// <summary>
    /// Output warning log
    /// </summary>
    /// <param name="message">log text</param>
    public void Warning(string message)
    {
        if (LogLevel < EventLogEntryType.Warning)
        {
            return;
        }

        lock (_eventLog)
        {
            _eventLog.WriteEntry(message, EventLogEntryType.Warning);
        }
    }

    /// <summary>
    /// Unhandled Exception
    /// </summary>
    private static void UnhandledException(string source, Exception? ex)
    {
        try
        {
            using Log log = new(source, EventLogEntryType.Error);
            // A null ex makes ex.ToString() throw, which lands in the FailFast path.
            log.Error(ex!);
        }
        catch (Exception failfastEx)
        {
            // FailFast ends the process at once, so Exit below runs only after a successful write.
            Environment.FailFast("Unhandled Exception", failfastEx);
        }
        Environment.Exit(1);
    }

    /// <summary>
    /// Clean up resources
    /// </summary>
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        lock (_eventLog) _eventLog.Dispose();
    }
}
