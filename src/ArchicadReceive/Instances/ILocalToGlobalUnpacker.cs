/*
 * Declares resolving instance definition proxies and traversal contexts into local-to-global maps
 * for the objects being unpacked.
 */
using Speckle.Sdk.Models.GraphTraversal;
using Speckle.Sdk.Models.Instances;

namespace Speckle.Desktop.Services.ArchicadReceive.Instances;

public interface ILocalToGlobalUnpacker
{
  IReadOnlyCollection<LocalToGlobalMap> Unpack(
    IReadOnlyCollection<InstanceDefinitionProxy> instanceDefinitionProxies,
    IReadOnlyCollection<TraversalContext> objectsToUnpack
  );
}
