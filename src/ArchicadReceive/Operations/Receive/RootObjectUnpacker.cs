using System.Collections;
using Speckle.Objects.Other;
using Speckle.Sdk.Models;
using Speckle.Sdk.Models.Collections;
using Speckle.Sdk.Models.GraphTraversal;
using Speckle.Sdk.Models.Instances;

namespace Speckle.Desktop.Services.ArchicadReceive.Operations.Receive;

public record RootObjectUnpackerResult(
  IEnumerable<TraversalContext> ObjectsToConvert,
  IReadOnlyCollection<InstanceDefinitionProxy> DefinitionProxies,
  IReadOnlyCollection<RenderMaterialProxy> RenderMaterialProxies
);

/// <summary>
/// Splits a received root object into the objects to convert (all but the collections) and the
/// proxies kept on the root.
/// </summary>
public sealed class RootObjectUnpacker(GraphTraversal traverseFunction)
{
  public RootObjectUnpackerResult Unpack(Base root) =>
    new(
      traverseFunction.Traverse(root).Where(context => context.Current is not Collection).ToList(),
      GetProxies<InstanceDefinitionProxy>(root, ProxyKeys.INSTANCE_DEFINITION),
      GetProxies<RenderMaterialProxy>(root, ProxyKeys.RENDER_MATERIAL)
    );

  private static List<T> GetProxies<T>(Base root, string key) =>
    root[key] is IEnumerable proxies ? proxies.OfType<T>().ToList() : [];
}
