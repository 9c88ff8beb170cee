/*
 * Fetches a root object and any of its children missing from the project's SQLite cache, then
 * returns the root's JSON together with its child ids. A semaphore lets only one download run at a
 * time, and stopping the host waits for that download. It remembers in memory which project each
 * root came from, so GetCachedData and GetProjectIdByRootObjectId work only for roots downloaded
 * during this run.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Speckle.Sdk;
using Speckle.Sdk.Serialisation;
using Speckle.Sdk.SQLite;
using Speckle.Sdk.Transports;

namespace Speckle.Desktop.Services.Downloader;

/// <summary>
/// Downloads root objects and their children into the project's cache, one download at a time.
/// </summary>
public sealed class DownloadProcess(
  ServerObjectDownloader downloader,
  ISqLiteJsonCacheManagerFactory sqLiteJsonCacheManagerFactory,
  ILogger<DownloadProcess> logger
) : IDownloadProcess
{
  /// <summary>
  /// Maps a root object id to its project id; every successful Download fills it, including cache
  /// hits.
  /// </summary>
  private readonly ConcurrentDictionary<string, string> _projectIds = new();
  private readonly SemaphoreSlim _lock = new(1, 1);

  public async Task<(Json Root, IReadOnlyCollection<Id> Ids)> Download(
    Uri url,
    string projectId,
    string objectId,
    string authorizationToken
  )
  {
    await _lock.WaitAsync();
    try
    {
      var cache = sqLiteJsonCacheManagerFactory.CreateFromStream(projectId);
      // A cached root means its children are cached too, so nothing is fetched.
      var root = cache.GetObject(objectId);
      if (root is null)
      {
        root = await downloader.DownloadRoot(url, projectId, objectId, authorizationToken);
        // Only child ids absent from the cache are requested, so a partly cached tree downloads
        // just the difference.
        var missing = ServerObjectDownloader.GetChildIds(root).Where(id => !cache.HasObject(id)).ToList();
        logger.LogInformation("Downloading {count} objects of {objectId}", missing.Count, objectId);
        cache.SaveObjects(await downloader.DownloadObjects(url, projectId, missing, authorizationToken));
        // The root is saved last, so a cached root always has its children cached.
        cache.SaveObjects([(objectId, root)]);
      }
      _projectIds[objectId] = projectId;
      return ToResult(root);
    }
    finally
    {
      _lock.Release();
    }
  }

  public Task<(Json Root, IReadOnlyCollection<Id> Ids)> GetCachedData(string objectId)
  {
    var root =
      sqLiteJsonCacheManagerFactory.CreateFromStream(GetProjectIdByRootObjectId(objectId)).GetObject(objectId)
      ?? throw new SpeckleException($"Object {objectId} is not in the cache");
    return Task.FromResult(ToResult(root));
  }

  public string GetProjectIdByRootObjectId(string objectId) =>
    _projectIds.TryGetValue(objectId, out var projectId)
      ? projectId
      : throw new SpeckleException($"Object {objectId} was not downloaded");

  /// <summary>
  /// Nothing starts with the host; the service is hosted so that StopAsync runs at shutdown.
  /// </summary>
  public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

  /// <summary>Lets a running download finish writing to the cache.</summary>
  public async Task StopAsync(CancellationToken cancellationToken)
  {
    // Taking the lock and releasing it at once returns only after a running download has finished
    // writing; the token can end the wait early.
    await _lock.WaitAsync(cancellationToken);
    _lock.Release();
  }

  public void Dispose() => _lock.Dispose();

  /// <summary>
  /// Child ids are read again from the root JSON each time rather than kept.
  /// </summary>
  private static (Json Root, IReadOnlyCollection<Id> Ids) ToResult(string root) =>
    (new Json(root), ServerObjectDownloader.GetChildIds(root).Select(id => new Id(id)).ToList());
}
