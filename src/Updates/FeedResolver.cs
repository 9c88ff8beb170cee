/*
 * Looks up the release versions of a slug and downloads the package for one of them.
 * GetPackageVersionsAsync must run before DownloadPackageAsync for a version, because a package
 * address is known only from a feed listing and is kept in memory in this instance. The download
 * streams through a pooled buffer into the target file and reports the fraction done when the
 * server sends a length.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Speckle.Desktop.Services.Updates.Framework;
using Speckle.Desktop.Services.Updates.Framework.Utils;
using Speckle.Desktop.Services.Utils;

namespace Speckle.Desktop.Services.Updates;

/// <summary>
/// Reads a slug's versions from the release feed at the setting Updates:FeedUrl (GET {FeedUrl}{slug}) and
/// keeps each listed version's package address for its download.
/// </summary>
public sealed class FeedResolver : IFeedResolver
{
  private readonly HttpClient _httpClient = new();
  private readonly ConcurrentDictionary<SpeckleVersion, Uri> _packageUrls = new();
  private readonly IConfiguration _configuration;
  private readonly IFileEx _fileEx;

  public FeedResolver(IConfiguration configuration, IFileEx fileEx)
  {
    _configuration = configuration;
    _fileEx = fileEx;
  }

  public async Task<IReadOnlyList<SpeckleVersion>> GetPackageVersionsAsync(string slug, CancellationToken cancellationToken)
  {
    var feedUrl = new Uri(_configuration["Updates:FeedUrl"]!);
    var connectorVersions =
      await _httpClient.GetFromJsonAsync<ConnectorVersion[]>(new Uri(feedUrl, Uri.EscapeDataString(slug)), cancellationToken) ?? [];
    var versions = new List<SpeckleVersion>();
    foreach (var connectorVersion in connectorVersions)
    {
      // Parse throws on a malformed number, which fails the whole listing.
      var version = SpeckleVersion.Parse(connectorVersion.Number);
      // A relative package url resolves against the feed address, and an absolute one is used as
      // it is; a version listed again replaces its earlier address.
      _packageUrls[version] = new Uri(feedUrl, connectorVersion.Url);
      versions.Add(version);
    }
    return versions;
  }

  public async Task DownloadPackageAsync(
    SpeckleVersion version,
    string destFilePath,
    IProgress<double>? progress = null,
    CancellationToken cancellationToken = default
  )
  {
    if (!_packageUrls.TryGetValue(version, out var packageUrl))
    {
      throw new PackageNotFoundException();
    }

    // The call returns as soon as the headers arrive, so the body is streamed instead of being
    // buffered whole.
    using var response = await _httpClient.GetAsync(packageUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
    response.EnsureSuccessStatusCode();
    var length = response.Content.Headers.ContentLength;
    await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
    // FileMode.Create overwrites any existing file.
    await using var destination = _fileEx.Open(destFilePath, FileMode.Create, FileAccess.Write);

    using var buffer = new PooledBuffer<byte>(81920);
    long copied = 0;
    int read;
    while ((read = await source.ReadAsync(buffer.Array, cancellationToken)) > 0)
    {
      await destination.WriteAsync(buffer.Array.AsMemory(0, read), cancellationToken);
      copied += read;
      // With no Content-Length or a length of zero, no progress is reported; 40960 of 81920 bytes
      // reports 0.5.
      if (length > 0)
      {
        progress?.Report((double)copied / length.Value);
      }
    }
  }
}
