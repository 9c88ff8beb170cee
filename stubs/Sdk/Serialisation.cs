// Stand-in for the SDK's serialisation types: object JSON, object ids and the JSON writer pool.
using Speckle.Newtonsoft.Json;

namespace Speckle.Sdk.Serialisation;

public readonly record struct Json(string Value)
{
  public override string ToString() => Value;
}

public readonly record struct Id(string Value)
{
  public override string ToString() => Value;
}

public sealed class SpeckleObjectSerializerPool
{
  public static SpeckleObjectSerializerPool Instance { get; } = new();

  public JsonWriter GetJsonTextWriter(TextWriter writer) => new(writer);
}
