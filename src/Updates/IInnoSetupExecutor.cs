/*
 * Extracts a package file for a slug into a destination directory, with optional progress and
 * cancellation.
 */
namespace Speckle.Desktop.Services.Updates;

public interface IInnoSetupExecutor
{
  Task ExtractPackageAsync(
    string slug,
    string sourceFilePath,
    string destDirPath,
    IProgress<double>? progress = null,
    CancellationToken cancellationToken = default
  );
}
