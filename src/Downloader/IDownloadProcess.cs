/*
 * Declares a hosted, disposable service that downloads an object by id with an authorization
 * token, returns its JSON and ids, serves cached results, and maps root ids to projects.
 */
using Microsoft.Extensions.Hosting;
using Speckle.Sdk.Serialisation;

namespace Speckle.Desktop.Services.Downloader;

public interface IDownloadProcess : IHostedService, IDisposable
{
  Task<(Json Root, IReadOnlyCollection<Id> Ids)> Download(
    Uri url,
    string projectId,
    string objectId,
    string authorizationToken
  );

  Task<(Json Root, IReadOnlyCollection<Id> Ids)> GetCachedData(string objectId);

  string GetProjectIdByRootObjectId(string objectId);
}
