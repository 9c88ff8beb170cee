// Stand-in for the SDK's bundled JSON library (Speckle.Newtonsoft.Json): hands on to Newtonsoft.Json.
namespace Speckle.Newtonsoft.Json;

public static class JsonConvert
{
  public static string ToString(string? value) => global::Newtonsoft.Json.JsonConvert.ToString(value);

  public static string SerializeObject(object? value) => global::Newtonsoft.Json.JsonConvert.SerializeObject(value);

  public static T? DeserializeObject<T>(string value) => global::Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
}

/// <summary>A JSON writer over a text writer.</summary>
public class JsonWriter(TextWriter textWriter) : global::Newtonsoft.Json.JsonTextWriter(textWriter);
