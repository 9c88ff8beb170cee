/*
 * Lists available versions of a package by slug and downloads a chosen version to a file path,
 * with optional progress and cancellation.
 */
namespace Speckle.Desktop.Services.Updates;

public interface IFeedResolver
{
  Task<IReadOnlyList<SpeckleVersion>> GetPackageVersionsAsync(
    string slug,
    CancellationToken cancellationToken
  );

  Task DownloadPackageAsync(
    SpeckleVersion version,
    string destFilePath,
    IProgress<double>? progress = null,
    CancellationToken cancellationToken = default
  );
}
