/*
 * Flattens instances into plain objects, each with the transforms that place it. Definitions are
 * looked up by application id, and objects by the application id of their traversal context, where
 * the first occurrence wins. Only objects listed in no definition start the walk. Each instance
 * adds its definition's objects recursively and puts its own transform first, so for A containing
 * B containing X, X gets [B, A], innermost first.
 */
using Speckle.DoubleNumerics;
using Speckle.Sdk.Models;
using Speckle.Sdk.Models.GraphTraversal;
using Speckle.Sdk.Models.Instances;

namespace Speckle.Desktop.Services.ArchicadReceive.Instances;

/// <summary>
/// Replaces each instance by the objects of its definition (nested instances too), each with the
/// chain of instance transforms that places it. Objects that belong to a definition are only placed
/// through instances.
/// </summary>
public sealed class LocalToGlobalUnpacker : ILocalToGlobalUnpacker
{
  public IReadOnlyCollection<LocalToGlobalMap> Unpack(
    IReadOnlyCollection<InstanceDefinitionProxy> instanceDefinitionProxies,
    IReadOnlyCollection<TraversalContext> objectsToUnpack
  )
  {
    Dictionary<string, InstanceDefinitionProxy> definitions = instanceDefinitionProxies
      .Where(d => d.applicationId is not null)
      .ToDictionary(d => d.applicationId!);
    HashSet<string> definitionObjectIds = instanceDefinitionProxies.SelectMany(d => d.objects).ToHashSet();
    Dictionary<string, Base> objectsById = [];
    foreach (TraversalContext context in objectsToUnpack)
    {
      if (context.Current.applicationId is { } applicationId)
      {
        objectsById.TryAdd(applicationId, context.Current);
      }
    }

    List<LocalToGlobalMap> result = [];
    foreach (TraversalContext context in objectsToUnpack)
    {
      // An object without an application id cannot be in a definition, so it always starts a walk.
      if (context.Current.applicationId is null || !definitionObjectIds.Contains(context.Current.applicationId))
      {
        Add(context.Current, []);
      }
    }
    return result;

    void Add(Base atomicObject, List<Matrix4x4> matrix)
    {
      if (atomicObject is not InstanceProxy instance)
      {
        result.Add(new LocalToGlobalMap(atomicObject, matrix));
        return;
      }
      // An instance whose definition is unknown produces nothing, and definition entries not found
      // among the traversed objects are skipped.
      if (definitions.TryGetValue(instance.definitionId, out InstanceDefinitionProxy? definition))
      {
        foreach (string objectId in definition.objects)
        {
          if (objectsById.TryGetValue(objectId, out Base? child))
          {
            Add(child, [instance.transform, .. matrix]);
          }
        }
      }
    }
  }
}
