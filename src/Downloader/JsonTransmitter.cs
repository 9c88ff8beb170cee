/*
 * Streams a root object's JSON and its children's JSON, which it reads from a SQLite cache by id,
 * to a response stream. The output is either a single JSON array or one value per line.
 * TransmitMultiple flattens several roots and their children into one array in the order given.
 * Every object written goes through IncrementCount, whose counter belongs to the instance and
 * keeps growing across calls. A child missing from the cache throws partway through, so objects
 * written before it stay in the stream.
 */
using Microsoft.Extensions.Logging;
using Speckle.Newtonsoft.Json;
using Speckle.Sdk.Serialisation;
using Speckle.Sdk.SQLite;

namespace Speckle.Desktop.Services.Downloader;

/// <summary>
/// Transmits Json as a list or as separate lines
/// </summary>
public class JsonTransmitter(ISqLiteJsonCacheManager sqLiteJsonCacheManager, ILogger<JsonTransmitter> logger)
{
  private readonly SpeckleObjectSerializerPool _pool = SpeckleObjectSerializerPool.Instance;
  /// <summary>
  /// Running total of objects written by this instance; it is shared by all calls and drives the
  /// progress log.
  /// </summary>
  private long _count;

  public async Task Transmit(
    bool asArray,
    Json rootJson,
    IReadOnlyCollection<Id> children,
    Stream responseStream
  )
  {
    // leaveOpen keeps the caller's stream usable after the writer is disposed at the end of the
    // method.
    await using var writer = new StreamWriter(responseStream, leaveOpen: true);

    if (asArray)
    {
      var jsonWriter = _pool.GetJsonTextWriter(writer);
      await jsonWriter.WriteStartArrayAsync();
      // Root and child strings are inserted raw without re-serialising, so each must already be
      // valid JSON.
      await WriteJson(jsonWriter, rootJson.Value);
      await WriteChildrenAsArray(jsonWriter, children);
      await jsonWriter.WriteEndArrayAsync();
    }
    else
    {
      // The newline path writes the root directly, so it is counted here rather than in WriteJson.
      IncrementCount();
      await writer.WriteAsync(rootJson.Value);
      await WriteChildrenAsNewLines(writer, children);
    }
  }

  public async Task TransmitMultiple(
    List<(Json json, IReadOnlyCollection<Id> children)> results,
    Stream responseStream
  )
  {
    await using var writer = new StreamWriter(responseStream, leaveOpen: true);
    var jsonWriter = _pool.GetJsonTextWriter(writer);
    await jsonWriter.WriteStartArrayAsync();
    foreach (var (json, children) in results)
    {
      await WriteJson(jsonWriter, json.Value);
      await WriteChildrenAsArray(jsonWriter, children);
    }
    await jsonWriter.WriteEndArrayAsync();
  }

  public async Task WriteChildrenAsArray(JsonWriter jsonWriter, IReadOnlyCollection<Id> children)
  {
    foreach (var childId in children)
    {
      var childJson = sqLiteJsonCacheManager.GetObject(childId.Value);
      if (childJson == null)
      {
        throw new InvalidOperationException($"Object {childId} not found in cache");
      }
      await WriteJson(jsonWriter, childJson);
    }
  }

  public async Task WriteJson(JsonWriter jsonWriter, string json)
  {
    IncrementCount();
    await jsonWriter.WriteRawValueAsync(json);
  }

  public async Task WriteChildrenAsNewLines(StreamWriter writer, IReadOnlyCollection<Id> children)
  {
    foreach (var id in children)
    {
      // The line break goes before each child, so the output has no trailing newline and nothing
      // follows a lone root.
      await writer.WriteLineAsync();
      var jsonString = sqLiteJsonCacheManager.GetObject(id.Value);
      if (jsonString == null)
      {
        throw new InvalidOperationException($"Object {id} not found in cache");
      }
      IncrementCount();
      await writer.WriteAsync(jsonString);
    }
  }

  private void IncrementCount()
  {
    Interlocked.Increment(ref _count);
    // Logs on the 100th, 200th and later objects.
    if (_count % 100 == 0)
    {
      logger.LogInformation("Sending {count}", _count);
    }
  }
}
