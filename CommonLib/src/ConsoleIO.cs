namespace CommonLib;

using System;
using System.Windows.Forms;
using WinApi;

/// <summary>
/// Console IO Class<br />
/// In most cases wrapper of <see cref="Console"/> class.
/// </summary>
public class ConsoleIO : IDisposable
{
    /// <summary>
    /// Created on first access of Console and never reset, so the console is attached at most once
    /// per process.
    /// </summary>
    private static ConsoleIO? _console;

    private bool _disposedValue;

    private ConsoleIO()
    {
        InitConsole();
    }

    /// <summary>
    /// Console(Singleton)
    /// </summary>
    public static ConsoleIO Console => _console ??= new ConsoleIO();

    /// <summary>
    /// Stream is redirected?
    /// </summary>
    public bool IsInputRedirected { get; private set; }
    public bool IsOutputRedirected { get; private set; }
    public bool IsErrorRedirected { get; private set; }

    /// <summary>
    /// Dispose(bool) ignores the flag, so the console is released from the finalizer too.
    /// </summary>
    ~ConsoleIO()
    {
        Dispose(false);
    }

    /// <summary>
    /// Output string to Console.Out
    /// </summary>
    /// <param name="message">Output string</param>
    public void WriteOutput(string message)
    {
        System.Console.Out.WriteLine(message);
    }

    /// <summary>
    /// Output string to Console.Error with an emphasis on error
    /// </summary>
    /// <param name="message">Output string</param>
    public void WriteError(string message)
    {
        System.Console.Error.WriteLine(message);
    }

    /// <summary>
    /// Initialize Console<br />
    /// If a stream exists that can be read/write by default, it means that the standard stream is redirected.
    /// </summary>
    private void InitConsole()
    {
        // Handles are read before attaching: a non-zero handle here means the stream was inherited
        // (e.g. redirected to a file or pipe) rather than supplied by the console.
        var hIn = Kernel32.GetStdHandle(Kernel32.StdHandle.STD_INPUT_HANDLE);
        var hOut = Kernel32.GetStdHandle(Kernel32.StdHandle.STD_OUTPUT_HANDLE);
        var hError = Kernel32.GetStdHandle(Kernel32.StdHandle.STD_ERROR_HANDLE);

        // uint.MaxValue is ATTACH_PARENT_PROCESS (-1), which attaches to the console of the
        // process that started this one.
        Kernel32.AttachConsole(uint.MaxValue);

        if (hIn != IntPtr.Zero)
        {
            // Puts back the handle captured before the attach, so redirected input keeps coming
            // from its original source and not the console.
            Kernel32.SetStdHandle(Kernel32.StdHandle.STD_INPUT_HANDLE, hIn);
            IsInputRedirected = true;
        }

        if (hOut != IntPtr.Zero)
        {
            Kernel32.SetStdHandle(Kernel32.StdHandle.STD_OUTPUT_HANDLE, hOut);
            IsOutputRedirected = true;
        }

        if (hError != IntPtr.Zero)
        {
            Kernel32.SetStdHandle(Kernel32.StdHandle.STD_ERROR_HANDLE, hError);
            IsErrorRedirected = true;
        }

        if (!IsOutputRedirected)
        {
            // リダイレクトされていないstdoutが何も無い所に行くとエラーが出るので追加出力して対処
            System.Console.Out.WriteLine();
        }
        else if (!IsErrorRedirected)
        {
            // リダイレクトされていないstderrが何も無い所に行くとエラーが出るので追加出力して対処
            System.Console.Error.WriteLine();
        }
    }

    /// <summary>
    /// Destroy Console
    /// </summary>
    private void ReleaseConsole()
    {
        // 絶対に追加されてしまう改行を入力して対処
        if (!IsOutputRedirected || !IsErrorRedirected)
        {
            SendKeys.SendWait("{ENTER}");
        }

        // コンソールを解除しプロンプトに帰る
        Kernel32.FreeConsole();
    }

    /// <summary>
    /// Dispose Console
    /// </summary>
    public void Dispose()
    {
        // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose Console
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
        // Keeps the Enter keystroke and FreeConsole to a single run.
        if (!_disposedValue)
        {
            ReleaseConsole();
            _disposedValue = true;
        }
    }
}
