/*
 * Carries the inputs for one download and derives the model ids from the last segment of the URL
 * path.
 */
namespace Speckle.Desktop.Services.Downloader;

public record DownloadRequest(
    Uri Url,
    string Server,
    string ProjectId,
    string RootObjectId,
    string Token,
    string Email,
    string SourceApplication,
    string Version,
    string VersionId,
    string WorkspaceId,
    string WorkspaceName,
    string WorkspaceLogo,
    bool CanHideBranding
)
{
    /// <summary>
    /// Recomputed on each read, so every access splits the URL again.
    /// </summary>
    public IReadOnlyList<string> ModelIds => GetModelIdsFromUrl();

    private IReadOnlyList<string> GetModelIdsFromUrl()
    {
        var parts = Url.Segments;
        if (parts.Length >= 2)
        {
            var lastPart = parts[^1];
            // A last segment "a,b" yields ["a", "b"]; a segment without a comma, or a URL with one
            // segment, yields that segment whole.
            if (lastPart.Contains(','))
            {
                return lastPart.Split(',').ToList();
            }
        }
        return new List<string> { parts[^1] };
    }
}
