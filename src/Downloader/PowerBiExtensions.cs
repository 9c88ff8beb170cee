/*
 * Registers the download services and maps local HTTP endpoints that download Speckle objects and
 * stream them back as JSON. Each download request goes through IDownloadProcess and records
 * tracking details for its root in a static dictionary. It then hands the root and its child ids
 * to a transmitter for the project, which writes them as one JSON array or as newline-delimited
 * JSON. Answer catches errors and sends them back as problem responses with the exception message.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Speckle.Sdk;
using Speckle.Sdk.Serialisation;
using Speckle.Sdk.SQLite;
using Speckle.Sdk.Transports;

namespace Speckle.Desktop.Services.Downloader;

public static class PowerBiExtensions
{
  /// <summary>
  /// Tracking details per root object id, shared by all requests for the life of the process; a
  /// later download of the same root replaces them.
  /// </summary>
  private static readonly ConcurrentDictionary<string, ReceiveTrackInfo> s_trackInfos = new();

  public static IServiceCollection AddPowerBi(this IServiceCollection services)
  {
    services.AddSingleton<IDownloadProcess, DownloadProcess>();
    // The hosted service is the same singleton, so its StopAsync runs at shutdown and waits for
    // any download still in progress.
    services.AddHostedService(sp => sp.GetRequiredService<IDownloadProcess>());
    services.AddSingleton<IJsonTransmitterFactory, JsonTransmitterFactory>();
    return services;
  }

  public static void MapPowerBi(this WebApplication app)
  {
    app.MapPost(
      "/download",
      (DownloadRequest request, IDownloadProcess process, IJsonTransmitterFactory factory, ILogger<DownloadProcess> logger, bool asArray = true) =>
        Answer(async () =>
        {
          var (root, ids) = await Download(request, process, logger);
          var transmitter = factory.Create(request.ProjectId);
          // asArray, true by default, sets both the transmitter's format and the response content
          // type.
          return Stream(asArray, stream => transmitter.Transmit(asArray, root, ids, stream));
        })
    );
    app.MapPost(
      "/download/multiple",
      (List<DownloadRequest> requests, IDownloadProcess process, IJsonTransmitterFactory factory, ILogger<DownloadProcess> logger) =>
        Answer(async () =>
        {
          var results = new List<(Json, IReadOnlyCollection<Id>)>();
          foreach (var request in requests)
          {
            // Requests are downloaded one after another, and each one also waits on the download
            // lock.
            results.Add(await Download(request, process, logger));
          }
          // One transmitter reads all the children, so the roots are of the first request's project.
          var transmitter = factory.Create(requests[0].ProjectId);
          // Several roots are always sent as a JSON array.
          return Stream(true, stream => transmitter.TransmitMultiple(results, stream));
        })
    );
    app.MapGet(
      "/download/{projectId}/{objectId}/check",
      (string projectId, string objectId, ISqLiteJsonCacheManagerFactory cacheFactory) =>
      {
        var root = cacheFactory.CreateFromStream(projectId).GetObject(objectId);
        // Reads the cache directly, so it also sees roots cached in earlier runs; the count is the
        // children plus the root, so 10 child ids give 11.
        return root is null
          ? new PreGetObjects(false, null)
          : new PreGetObjects(true, ServerObjectDownloader.GetChildIds(root).Count + 1);
      }
    );
    app.MapGet(
      "/download/{objectId}/cached",
      (string objectId, IDownloadProcess process, IJsonTransmitterFactory factory, bool asArray = true) =>
        Answer(async () =>
        {
          // Works only for roots downloaded during this run, because the project id comes from the
          // in-memory map; other roots are answered as problems.
          var (root, ids) = await process.GetCachedData(objectId);
          var transmitter = factory.Create(process.GetProjectIdByRootObjectId(objectId));
          return Stream(asArray, stream => transmitter.Transmit(asArray, root, ids, stream));
        })
    );
    app.MapGet(
      "/download/{objectId}/track-info",
      (string objectId) => s_trackInfos.TryGetValue(objectId, out var info) ? Results.Ok(info) : Results.NotFound()
    );
  }

  private static async Task<(Json, IReadOnlyCollection<Id>)> Download(
    DownloadRequest request,
    IDownloadProcess process,
    ILogger logger
  )
  {
    logger.LogInformation("Downloading {objectId} of models {modelIds}", request.RootObjectId, request.ModelIds);
    var result = await process.Download(request.Url, request.ProjectId, request.RootObjectId, request.Token);
    // Only the first 8 hex characters of the token's SHA-256 hash are kept, so the token itself is
    // never stored here.
    s_trackInfos[request.RootObjectId] = new ReceiveTrackInfo(
      request.Server,
      request.ProjectId,
      request.Email,
      request.SourceApplication,
      request.Version,
      request.WorkspaceId,
      request.WorkspaceName,
      request.WorkspaceLogo,
      request.CanHideBranding,
      Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(request.Token)))[..8]
    );
    return result;
  }

  private static async Task<IResult> Answer(Func<Task<IResult>> answer)
  {
    try
    {
      return await answer();
    }
    catch (Exception ex) when (!ex.IsFatal())
    {
      return Results.Problem(ex.Message);
    }
  }

  /// <summary>
  /// Newline-delimited JSON puts one object on each line.
  /// </summary>
  private static IResult Stream(bool asArray, Func<Stream, Task> transmit) =>
    Results.Stream(transmit, asArray ? "application/json" : "application/x-ndjson");
}
