// Stand-in for the SDK's bundled JSON library (Speckle.Newtonsoft.Json): hands on to Newtonsoft.Json.
namespace Speckle.Newtonsoft.Json;

public static class JsonConvert
{
  public static string ToString(string? value) => global::Newtonsoft.Json.JsonConvert.ToString(value);

  public static string SerializeObject(object? value) => global::Newtonsoft.Json.JsonConvert.SerializeObject(value);

  public static T? DeserializeObject<T>(string value) => global::Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
}

/// <summary>
/// A JSON writer over a text writer. It holds a plain JsonTextWriter: Newtonsoft.Json writes
/// asynchronously only for that exact type, and a subclass would write synchronously.
/// </summary>
public sealed class JsonWriter(TextWriter textWriter)
{
  private readonly global::Newtonsoft.Json.JsonTextWriter _writer = new(textWriter);

  public Task WriteStartArrayAsync() => _writer.WriteStartArrayAsync();

  public Task WriteRawValueAsync(string? json) => _writer.WriteRawValueAsync(json);

  public Task WriteEndArrayAsync() => _writer.WriteEndArrayAsync();
}
