/*
 * Runs an update package as a silent Inno Setup install into the destination folder, waits for it
 * to exit, and reports full progress only when it succeeds.
 */
using System.Diagnostics;

namespace Speckle.Desktop.Services.Updates;

/// <summary>
/// Runs the package, an Inno Setup installer, silently into the folder and waits for it.
/// </summary>
public sealed class InnoSetupExecutor : IInnoSetupExecutor
{
  public async Task ExtractPackageAsync(
    string slug,
    string sourceFilePath,
    string destDirPath,
    IProgress<double>? progress = null,
    CancellationToken cancellationToken = default
  )
  {
    // The folder is quoted so a path with spaces stays one argument, and no message box or restart
    // prompt waits for input.
    var arguments = $"/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /DIR=\"{destDirPath}\"";
    var startInfo = new ProcessStartInfo(sourceFilePath, arguments) { CreateNoWindow = true };

    using var process = Process.Start(startInfo)!;
    await process.WaitForExitAsync(cancellationToken);
    if (process.ExitCode != 0)
    {
      throw new InvalidOperationException($"The {slug} package {sourceFilePath} failed with exit code {process.ExitCode}.");
    }
    progress?.Report(1);
  }
}
