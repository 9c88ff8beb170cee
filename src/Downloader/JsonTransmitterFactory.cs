/*
 * Builds one JsonTransmitter per project, backing it with a cache manager created for that project
 * id and with a logger from the shared logger factory.
 */
using Microsoft.Extensions.Logging;
using Speckle.Sdk.SQLite;

namespace Speckle.Desktop.Services.Downloader;

public class JsonTransmitterFactory : IJsonTransmitterFactory
{
  private readonly ISqLiteJsonCacheManagerFactory _sqLiteJsonCacheManagerFactory;
  private readonly ILoggerFactory _loggerFactory;

  public JsonTransmitterFactory(
    ISqLiteJsonCacheManagerFactory sqLiteJsonCacheManagerFactory,
    ILoggerFactory loggerFactory
  )
  {
    _sqLiteJsonCacheManagerFactory = sqLiteJsonCacheManagerFactory;
    _loggerFactory = loggerFactory;
  }

  public JsonTransmitter Create(string projectId)
  {
    // Each Create call builds a new manager and a new transmitter, so the object counters are not
    // shared between calls.
    var manager = _sqLiteJsonCacheManagerFactory.CreateFromStream(projectId);
    return new(manager, _loggerFactory.CreateLogger<JsonTransmitter>());
  }
}
