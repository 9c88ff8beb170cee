// Stand-in for the SDK's base object model (Speckle.Sdk.Models): objects with dynamic members,
// collections, instances, the traversal of a received tree, and units.
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Speckle.DoubleNumerics;

namespace Speckle.Sdk.Models
{
  public class Base
  {
    private readonly Dictionary<string, object?> _members = [];

    public string? id { get; set; }
    public string? applicationId { get; set; }

    /// <summary>A typed property of that name, else a dynamic member.</summary>
    public object? this[string key]
    {
      get => GetType().GetProperty(key) is { } p ? p.GetValue(this) : _members.GetValueOrDefault(key);
      set
      {
        if (GetType().GetProperty(key) is { CanWrite: true } p)
        {
          p.SetValue(this, value);
        }
        else
        {
          _members[key] = value;
        }
      }
    }

    /// <summary>The id it was received with, else a hash of its typed members.</summary>
    public string GetId() => id ?? Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this))))[..32];
  }
}

namespace Speckle.Sdk.Models.Collections
{
  public class Collection : Base
  {
    public string? name { get; set; }
    public List<Base> elements { get; set; } = [];
  }
}

namespace Speckle.Sdk.Models.Extensions
{
  public static class BaseExtensions
  {
    public static IReadOnlyList<T>? TryGetDisplayValue<T>(this Base obj)
      where T : Base =>
      obj["displayValue"] switch
      {
        T single => [single],
        IEnumerable list => list.OfType<T>().ToList(),
        _ => null,
      };
  }
}

namespace Speckle.Sdk.Models.Instances
{
  /// <summary>An instance definition: the application ids of the objects it holds.</summary>
  public class InstanceDefinitionProxy : Base
  {
    public string? name { get; set; }
    public List<string> objects { get; set; } = [];
  }

  /// <summary>An instance of the definition whose applicationId is definitionId.</summary>
  public class InstanceProxy : Base
  {
    public string definitionId { get; set; } = string.Empty;
    public Matrix4x4 transform { get; set; } = Matrix4x4.Identity;
    public string? units { get; set; }
  }
}

namespace Speckle.Sdk.Models.GraphTraversal
{
  public sealed class TraversalContext(Base current)
  {
    public Base Current { get; } = current;
  }

  /// <summary>Walks an object tree depth first through the members that membersToTraverse names.</summary>
  public sealed class GraphTraversal(Func<Base, IEnumerable<string>> membersToTraverse)
  {
    public IEnumerable<TraversalContext> Traverse(Base root)
    {
      yield return new TraversalContext(root);
      foreach (string member in membersToTraverse(root))
      {
        IEnumerable children = root[member] switch
        {
          Base child => new[] { child },
          IEnumerable list and not string => list,
          _ => Array.Empty<Base>(),
        };
        foreach (Base child in children.OfType<Base>())
        {
          foreach (TraversalContext context in Traverse(child))
          {
            yield return context;
          }
        }
      }
    }
  }

  public static class DefaultTraversal
  {
    /// <summary>Goes into collections' elements and objects' hosted elements.</summary>
    public static GraphTraversal CreateTraversalFunc() => new(_ => ["elements"]);
  }
}

namespace Speckle.Sdk.Common
{
  public static class Units
  {
    public const string Meters = "m";

    private static readonly Dictionary<string, double> s_inMeters = new()
    {
      ["mm"] = 0.001,
      ["cm"] = 0.01,
      [Meters] = 1,
      ["km"] = 1000,
      ["in"] = 0.0254,
      ["ft"] = 0.3048,
      ["yd"] = 0.9144,
      ["mi"] = 1609.344,
    };

    /// <summary>What a length in from is multiplied by to be in to.</summary>
    public static double GetConversionFactor(string? from, string? to) =>
      from == to ? 1 : InMeters(from) / InMeters(to);

    private static double InMeters(string? unit) =>
      unit is not null && s_inMeters.TryGetValue(unit, out double factor) ? factor : throw new SpeckleException($"Unknown units: {unit}");
  }
}
