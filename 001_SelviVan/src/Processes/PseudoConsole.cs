using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace SelviVan.Processes;

/// <summary>
/// Runs a command behind a Windows pseudo console (ConPTY).
/// </summary>
public sealed class PseudoConsole : IDisposable
{
  [DllImport("kernel32.dll", SetLastError = true)]
  private static extern bool CreatePipe(out SafeFileHandle hReadPipe, out SafeFileHandle hWritePipe, nint lpPipeAttributes, int nSize);

  [DllImport("kernel32.dll")]
  private static extern int CreatePseudoConsole(PseudoConsoleSize size, SafeFileHandle hInput, SafeFileHandle hOutput, uint dwFlags, out nint phPC);

  [DllImport("kernel32.dll")]
  private static extern int ResizePseudoConsole(nint hPC, PseudoConsoleSize size);

  [DllImport("kernel32.dll")]
  private static extern void ClosePseudoConsole(nint hPC);

  [DllImport("kernel32.dll", SetLastError = true)]
  private static extern bool InitializeProcThreadAttributeList(nint attributeList, int attributeCount, int flags, ref nint size);

  [DllImport("kernel32.dll", SetLastError = true)]
  private static extern bool UpdateProcThreadAttribute(nint attributeList, uint flags, nint attribute, nint value, nint size, nint previousValue, nint returnSize);

  [DllImport("kernel32.dll")]
  private static extern void DeleteProcThreadAttributeList(nint attributeList);

  [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
  private static extern bool CreateProcess(string? lpApplicationName, StringBuilder lpCommandLine, nint lpProcessAttributes,
    nint lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, nint lpEnvironment, string? lpCurrentDirectory,
    ref StartupInfoEx lpStartupInfo, out ProcessInformation lpProcessInformation);

  [DllImport("kernel32.dll")]
  private static extern uint ResumeThread(nint hThread);

  [DllImport("kernel32.dll")]
  private static extern bool CloseHandle(nint hObject);

  [DllImport("kernel32.dll")]
  private static extern uint WaitForSingleObject(nint hHandle, uint dwMilliseconds);

  [DllImport("kernel32.dll")]
  private static extern bool GetExitCodeProcess(nint hProcess, out uint lpExitCode);

  [DllImport("kernel32.dll")]
  private static extern bool TerminateProcess(nint hProcess, uint uExitCode);

  [DllImport("kernel32.dll", SetLastError = true)]
  private static extern bool WriteFile(SafeFileHandle hFile, byte[] lpBuffer, int nNumberOfBytesToWrite, out int lpNumberOfBytesWritten, nint lpOverlapped);

  [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
  private static extern nint GetModuleHandle(string lpModuleName);

  [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
  private static extern nint GetProcAddress(nint hModule, string lpProcName);

  private const uint Infinite = 0xFFFFFFFF;
  private const int AttrPseudoConsole = 0x00020016;
  private const int UseStdHandles = 0x00000100;
  private const uint CreateSuspended = 0x00000004;
  private const uint CreateUnicodeEnvironment = 0x00000400;
  private const uint ExtendedStartupInfoPresent = 0x00080000;

  /// <summary>Console size in character cells, laid out as a COORD.</summary>
  private struct PseudoConsoleSize
  {
    /// <summary>Columns.</summary>
    public short Columns;

    /// <summary>Rows.</summary>
    public short Rows;
  }

  /// <summary>The STARTUPINFO block.</summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  private struct StartupInfo
  {
    /// <summary>Struct size in bytes.</summary>
    public int Size;

    /// <summary>Reserved, must be NULL.</summary>
    public string? reserved;

    /// <summary>Desktop name, or NULL.</summary>
    public string? desktop;

    /// <summary>Title of a new console window, or NULL.</summary>
    public string? title;

    /// <summary>If <c>Flags</c> specifies <c>STARTF_USEPOSITION</c>, the x offset of the window, in pixels.</summary>
    public int X;

    /// <summary>If <c>Flags</c> specifies <c>STARTF_USEPOSITION</c>, the y offset of the window, in pixels.</summary>
    public int Y;

    /// <summary>If <c>Flags</c> specifies <c>STARTF_USESIZE</c>, the width of the window, in pixels.</summary>
    public int XSize;

    /// <summary>If <c>Flags</c> specifies <c>STARTF_USESIZE</c>, the height of the window, in pixels.</summary>
    public int YSize;

    /// <summary>If <c>Flags</c> specifies <c>STARTF_USECOUNTCHARS</c>, the number of columns for a new console window.</summary>
    public int XCountChars;

    /// <summary>If <c>Flags</c> specifies <c>STARTF_USECOUNTCHARS</c>, the number of rows for a new console window.</summary>
    public int YCountChars;

    /// <summary>If <c>Flags</c> specifies <c>STARTF_USEFILLATTRIBUTE</c>, the initial text and background colors.</summary>
    public int FillAttribute;

    /// <summary>STARTF_* flags.</summary>
    public int Flags;

    /// <summary>If <c>Flags</c> specifies <c>STARTF_USESHOWWINDOW</c>, how the window is shown.</summary>
    public short ShowWindow;

    /// <summary>Reserved, must be zero.</summary>
    public short cbReserved2;

    /// <summary>Reserved, must be NULL.</summary>
    public nint reserved2;

    /// <summary>If <c>Flags</c> specifies <c>STARTF_USESTDHANDLES</c>, the standard input handle for the process.</summary>
    public nint StdInput;

    /// <summary>If <c>Flags</c> specifies <c>STARTF_USESTDHANDLES</c>, the standard output handle for the process.</summary>
    public nint StdOutput;

    /// <summary>If <c>Flags</c> specifies <c>STARTF_USESTDHANDLES</c>, the standard error handle for the process.</summary>
    public nint StdError;
  }

  /// <summary>STARTUPINFOEX: the startup block plus the attribute list carrying the console handle.</summary>
  private struct StartupInfoEx
  {
    public StartupInfo StartupInfo;
    public nint attributeList;
  }

  /// <summary>PROCESS_INFORMATION filled in by CreateProcess.</summary>
  [StructLayout(LayoutKind.Sequential)]
  private struct ProcessInformation
  {
    public nint ProcessHandle;
    public nint ThreadHandle;
    public int ProcessId;
    public int ThreadId;
  }

  public event Action<string>? Output;

  public event Action<int>? Exited;

  /// <summary>PID of the process running under the console.</summary>
  public int ProcessId { get; private set; }

  /// <summary>Whether the process has been signaled as exited.</summary>
  public bool HasExited { get; private set; }

  /// <summary>Process exit code, or 0 until it has exited.</summary>
  public int ExitCode { get; private set; }

  private nint _handle;
  private SafeFileHandle? _inputWrite;
  private SafeFileHandle? _outputRead;
  private nint _processHandle;
  private readonly object _writeLock = new();
  private bool _disposed;

  private PseudoConsole()
  {
  }

  /// <summary>Whether the OS provides ConPTY, which shipped with Windows 10 1809.</summary>
  public static bool Supported()
  {
    if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 17763))
    {
      return false;
    }

    nint kernel = GetModuleHandle("kernel32.dll");
    return kernel != 0 && GetProcAddress(kernel, "CreatePseudoConsole") != 0;
  }

  /// <summary>Run <paramref name="commandLine"/> under a <paramref name="cols"/> × <paramref name="rows"/> console.</summary>
  public static PseudoConsole Start(string commandLine, string workingDirectory, IReadOnlyDictionary<string, string> environment, short cols, short rows)
  {
    PseudoConsole console = new();
    try
    {
      // Clamped to at least 20 x 5.
      console.Create(commandLine, workingDirectory, environment, Math.Max((short)20, cols), Math.Max((short)5, rows));
      return console;
    }
    catch
    {
      console.Dispose();
      throw;
    }
  }

  private void Create(string commandLine, string workingDirectory, IReadOnlyDictionary<string, string> environment, short cols, short rows)
  {
    // Both pipes are anonymous and non-inheritable; the pseudo console reads input from one and
    // writes rendered output to the other.
    if (!CreatePipe(out SafeFileHandle ptyInputRead, out SafeFileHandle ptyInputWrite, nint.Zero, 0))
    {
      throw new Win32Exception();
    }

    if (!CreatePipe(out SafeFileHandle ptyOutputRead, out SafeFileHandle ptyOutputWrite, nint.Zero, 0))
    {
      throw new Win32Exception();
    }

    // These ends are kept for the lifetime of the console so that Dispose can close them even if a
    // later step throws.
    _inputWrite = ptyInputWrite;
    _outputRead = ptyOutputRead;

    // The console is created before the process, because its handle must be in the attribute list
    // that CreateProcess receives.
    int result = CreatePseudoConsole(new PseudoConsoleSize { Columns = cols, Rows = rows }, ptyInputRead, ptyOutputWrite, 0, out _handle);
    if (result != 0)
    {
      throw new Win32Exception(result, "CreatePseudoConsole");
    }

    // One attribute carries the console; the first call only sizes the list.
    nint attrSize = 0;
    // The first call fails by design and only reports the needed size in attrSize, so its result
    // is discarded.
    _ = InitializeProcThreadAttributeList(0, 1, 0, ref attrSize);
    nint attrList = Marshal.AllocHGlobal(attrSize);
    nint envBlock = 0;
    try
    {
      if (!InitializeProcThreadAttributeList(attrList, 1, 0, ref attrSize))
      {
        throw new Win32Exception();
      }

      // The pseudoconsole handle is passed as the attribute value itself, as
      // ConPTY expects; UpdateProcThreadAttribute copies it into the list.
      if (!UpdateProcThreadAttribute(attrList, 0, AttrPseudoConsole, _handle, IntPtr.Size, IntPtr.Zero, IntPtr.Zero))
      {
        throw new Win32Exception();
      }

      StartupInfoEx startup = default;
      // The size must be that of the extended block, or CreateProcess ignores the attribute list
      // despite ExtendedStartupInfoPresent.
      startup.StartupInfo.Size = Marshal.SizeOf<StartupInfoEx>();
      // With UseStdHandles set and all three handles zero, the child does not inherit this
      // process's console handles and talks only to the pseudo console.
      startup.StartupInfo.Flags = UseStdHandles;
      startup.attributeList = attrList;

      envBlock = Marshal.StringToHGlobalUni(EnvironmentBlock(environment));
      // CreateProcess may modify the command line buffer in place, which is why it is passed as a
      // StringBuilder rather than a string.
      StringBuilder command = new(commandLine);
      // The process starts suspended so it can be added to a job before it runs any code or spawns
      // children of its own.
      if (!CreateProcess(null, command, nint.Zero, nint.Zero, false, ExtendedStartupInfoPresent | CreateUnicodeEnvironment | CreateSuspended, envBlock, workingDirectory,
        ref startup, out ProcessInformation info))
      {
        throw new Win32Exception();
      }

      _processHandle = info.ProcessHandle;
      ProcessId = info.ProcessId;

      try
      {
        using Process child = Process.GetProcessById(info.ProcessId);
        ChildJobs.Adopt(child, false);
      }
      catch (ArgumentException)
      {
        // Exited before we could look; nothing left to adopt.
      }

      // Resuming only after adoption means every descendant is created inside the job.
      _ = ResumeThread(info.ThreadHandle);
      _ = CloseHandle(info.ThreadHandle);
    }
    finally
    {
      // The attribute list is only needed by CreateProcess, so it is freed on both success and
      // failure.
      DeleteProcThreadAttributeList(attrList);
      Marshal.FreeHGlobal(attrList);
      if (envBlock != 0)
      {
        Marshal.FreeHGlobal(envBlock);
      }

      // The pseudoconsole keeps dups of both pipe ends, so our copies are closed.
      ptyInputRead.Dispose();
      ptyOutputWrite.Dispose();
    }

    // The threads start only after Create succeeds; both are background threads so they never keep
    // the app alive.
    new Thread(ReadLoop) { IsBackground = true, Name = "selvivan-conpty-read" }.Start();
    new Thread(WatchExit) { IsBackground = true, Name = "selvivan-conpty-wait" }.Start();
  }

  /// <summary>A Unicode environment block: this process's environment with <paramref name="overrides"/> applied.</summary>
  private static string EnvironmentBlock(IReadOnlyDictionary<string, string> overrides)
  {
    // Windows sorts environment blocks by name, case-insensitively; the same comparer also makes
    // an override replace a variable regardless of case.
    SortedDictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);
    foreach (System.Collections.DictionaryEntry entry in Environment.GetEnvironmentVariables())
    {
      values[(string)entry.Key] = (string?)entry.Value ?? "";
    }

    // A null value removes the variable.
    foreach ((string name, string? value) in overrides)
    {
      if (value == null)
      {
        values.Remove(name);
      }
      else
      {
        values[name] = value;
      }
    }

    StringBuilder block = new();
    foreach ((string name, string value) in values)
    {
      block.Append(name).Append('=').Append(value).Append('\0');
    }

    // The block ends with an extra terminator, giving the double null that closes the list.
    block.Append('\0');
    return block.ToString();
  }

  private void ReadLoop()
  {
    // A stateful decoder carries a multibyte character split across two reads into the next chunk
    // instead of emitting a replacement character.
    Decoder decoder = new UTF8Encoding(false).GetDecoder();
    byte[] buffer = new byte[16 * 1024];
    // The extra slack covers characters the decoder held from the previous read and flushes with
    // this one.
    char[] chars = new char[buffer.Length + 4];
    try
    {
      using FileStream stream = new(_outputRead!, FileAccess.Read, 1, false);
      int read;
      // A zero-byte read means the console closed the output pipe, which ends the loop.
      while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
      {
        int count = decoder.GetChars(buffer, 0, read, chars, 0);
        if (count > 0)
        {
          Output?.Invoke(new string(chars, 0, count));
        }
      }
    }
    catch (IOException)
    {
      // The console closed its output pipe.
    }
    catch (ObjectDisposedException)
    {
      // Disposed while the read was blocked.
    }
  }

  private void WatchExit()
  {
    _ = WaitForSingleObject(_processHandle, Infinite);
    _ = GetExitCodeProcess(_processHandle, out uint code);
    // Codes above int.MaxValue, such as NTSTATUS values, become negative.
    ExitCode = unchecked((int)code);
    HasExited = true;
    // Closing the console after exit lets the output pipe drain and end, which finishes the read
    // loop.
    ClosePseudoConsoleHandle();
    Exited?.Invoke(ExitCode);
  }

  /// <summary>Write text to the pseudo console input.</summary>
  public void Write(string text)
  {
    if (_disposed || _inputWrite == null || text.Length == 0)
    {
      return;
    }

    byte[] bytes = Encoding.UTF8.GetBytes(text);
    lock (_writeLock)
    {
      if (_disposed)
      {
        return;
      }

      // Writes are serialised with resizing and closing so input never reaches a handle being
      // closed.
      _ = WriteFile(_inputWrite, bytes, bytes.Length, out _, nint.Zero);
    }
  }

  /// <summary>Resize the pseudo console (<paramref name="cols"/> × <paramref name="rows"/>).</summary>
  public void Resize(short cols, short rows)
  {
    lock (_writeLock)
    {
      if (_disposed || _handle == 0)
      {
        return;
      }

      // The same 20 x 5 minimum as at start applies.
      _ = ResizePseudoConsole(_handle, new PseudoConsoleSize { Columns = Math.Max((short)20, cols), Rows = Math.Max((short)5, rows) });
    }
  }

  /// <summary>Kill the process running under the console, and its whole tree.</summary>
  public void Kill()
  {
    if (HasExited || _processHandle == 0)
    {
      return;
    }

    try
    {
      using Process process = Process.GetProcessById(ProcessId);
      // Killing the whole tree also stops children the assistant launched.
      process.Kill(true);
    }
    catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or Win32Exception)
    {
      // Fall back to terminating the process through its handle.
      _ = TerminateProcess(_processHandle, 1);
    }
  }

  /// <summary>Close the console handle and the input pipe once; the read loop owns the output pipe, so it is not closed here.</summary>
  private void ClosePseudoConsoleHandle()
  {
    nint handle;
    lock (_writeLock)
    {
      if (_disposed)
      {
        return;
      }

      // The flag is set under the lock so Write and Resize that enter afterwards return without
      // touching closed handles.
      _disposed = true;
      handle = _handle;
      _handle = 0;
    }

    if (handle != 0)
    {
      ClosePseudoConsole(handle);
    }

    _inputWrite?.Dispose();
  }

  public void Dispose()
  {
    if (!HasExited)
    {
      Kill();
    }

    ClosePseudoConsoleHandle();
    _outputRead?.Dispose();

    // The process handle stays open until exit is known, because WatchExit may still be waiting on
    // it.
    if (_processHandle != 0 && HasExited)
    {
      _ = CloseHandle(_processHandle);
      _processHandle = 0;
    }
  }
}
