/*
 * Process helpers behind IProcessEx that exit the application with code 0 or launch a file through
 * the operating-system shell, either with the open verb or with caller-chosen arguments and verb.
 */
using System.Diagnostics;

namespace Speckle.Desktop.Services.Utils;

/// <inheritdoc />
public class ProcessEx : IProcessEx
{
  /// <inheritdoc />
  public void Exit() => Environment.Exit(0);

  /// <inheritdoc />
  public void Open(string path) =>
    Process.Start(
      new ProcessStartInfo()
      {
        FileName = path,
        UseShellExecute = true,
        Verb = "open",
      }
    )?.Dispose();

  /// <inheritdoc />
  public void Open(string path, string arguments, string verb)
  {
    // Disposing the Process object on return only releases its handle; the started process keeps
    // running.
    using var p = new Process();
    p.StartInfo = new ProcessStartInfo()
    {
      FileName = path,
      Arguments = arguments,
      CreateNoWindow = true,
      UseShellExecute = true,
      Verb = verb,
    };
    p.Start();
  }
}
