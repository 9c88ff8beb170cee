using Speckle.DoubleNumerics;
using Speckle.Sdk.Models;

namespace Speckle.Desktop.Services.ArchicadReceive.Instances;

/// <summary>
/// An atomic object and the transforms of the instances it is placed by, innermost first.
/// </summary>
public sealed class LocalToGlobalMap(Base atomicObject, IReadOnlyCollection<Matrix4x4> matrix)
{
  public Base AtomicObject { get; set; } = atomicObject;
  public IReadOnlyCollection<Matrix4x4> Matrix { get; set; } = matrix;
}
