// Stand-in for the SDK's API: the receive of an object and its children from a server,
// deserialised into Base objects.
using System.Collections;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Speckle.DoubleNumerics;
using Speckle.Sdk.Models;
using Speckle.Sdk.Transports;

namespace Speckle.Sdk.Api;

public interface IOperations
{
  Task<Base> Receive2(Uri server, string projectId, string objectId, string? token, CancellationToken cancellationToken = default);
}

/// <summary>Object types are found by their type name, among typeAssemblies' Base types.</summary>
public sealed class Operations(ServerObjectDownloader downloader, IEnumerable<Assembly> typeAssemblies) : IOperations
{
  private readonly Dictionary<string, Type> _types = typeAssemblies
    .SelectMany(a => a.GetTypes())
    .Where(t => typeof(Base).IsAssignableFrom(t))
    .ToDictionary(t => t.Name);

  public async Task<Base> Receive2(Uri server, string projectId, string objectId, string? token, CancellationToken cancellationToken = default)
  {
    string root = await downloader.DownloadRoot(server, projectId, objectId, token).ConfigureAwait(false);
    var children = await downloader.DownloadObjects(server, projectId, ServerObjectDownloader.GetChildIds(root), token).ConfigureAwait(false);
    return new Reader(_types, children.ToDictionary(c => c.Id, c => c.Json)).Read(JObject.Parse(root));
  }

  /// <summary>Children are referenced as {"type": "reference", "id": id}.</summary>
  private sealed class Reader(Dictionary<string, Type> types, Dictionary<string, string> children)
  {
    private readonly Dictionary<string, Base> _read = [];

    public Base Read(JObject json)
    {
      // The type name is read from "type" and references from "type": "reference" with "id".
      // Objects serialised by the Speckle SDK carry "speckle_type" instead, and their references
      // hold "referencedId".
      string typeName = (string?)json["type"] ?? string.Empty;
      if (typeName == "reference")
      {
        string id = (string)json["id"]!;
        if (!_read.TryGetValue(id, out Base? child))
        {
          child = _read[id] = Read(JObject.Parse(children.TryGetValue(id, out var childJson) ? childJson : throw new SpeckleException($"Object {id} was not received")));
        }
        return child;
      }

      Type type = types.GetValueOrDefault(typeName, typeof(Base));
      Base result = (Base)Activator.CreateInstance(type)!;
      foreach (var (name, value) in json)
      {
        result[name] = ReadValue(value!, type.GetProperty(name) is { CanWrite: true } p ? p.PropertyType : typeof(object));
      }
      return result;
    }

    private object? ReadValue(JToken token, Type type)
    {
      if (token is JObject obj && obj["type"] is not null)
      {
        return Read(obj);
      }
      if (token is JArray array && type == typeof(Matrix4x4))
      {
        return Matrix4x4.FromArray(array.ToObject<double[]>()!);
      }
      if (token is JArray items && (type == typeof(object) || typeof(IList).IsAssignableFrom(type)))
      {
        IList list = (IList)Activator.CreateInstance(type == typeof(object) ? typeof(List<object?>) : type)!;
        Type itemType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
        foreach (JToken item in items)
        {
          list.Add(ReadValue(item, itemType));
        }
        return list;
      }
      return token.ToObject(type);
    }
  }
}
