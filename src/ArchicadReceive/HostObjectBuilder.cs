/*
 * Turns a received Speckle object tree into Archicad elements and hands them to a file converter.
 * Build unpacks the root, expands instances into per-object matrix chains, loads material proxies,
 * then converts every object in parallel into a blocking queue. Once the parallel pass ends the
 * queue is closed, the converter consumes it, and its output root directory is returned. Objects
 * that fail to convert are logged and skipped.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Speckle.Desktop.Services.ArchicadReceive.Operations.Receive;
using Speckle.DoubleNumerics;
using Speckle.Objects;
using Speckle.Objects.Geometry;
using Speckle.Sdk;
using Speckle.Sdk.Common;
using Speckle.Sdk.Models;
using Speckle.Sdk.Models.Extensions;
using Speckle.Sdk.Models.GraphTraversal;

namespace Speckle.Desktop.Services.ArchicadReceive;

public sealed class HostObjectBuilder : IHostObjectBuilder
{
  /// <summary>
  /// Lives as long as the builder, so mappings from an earlier Build stay loaded, and because
  /// loading uses TryAdd the first mapping for an id wins.
  /// </summary>
  private readonly MaterialTable _materialTable = new();
  private readonly ILogger<HostObjectBuilder> _logger;

  public HostObjectBuilder(ILogger<HostObjectBuilder> logger)
  {
    _logger = logger;
  }

  public async Task<string> Build(Base rootObject, string converterPath, CancellationToken cancellationToken)
  {
    // Unpack the commit object. The TraversalContext's current is always the commit's base object.
    RootObjectUnpacker rootObjectUnpacker = new(DefaultTraversal.CreateTraversalFunc());
    Instances.LocalToGlobalUnpacker instanceUnpacker = new();

    RootObjectUnpackerResult unpackedRoot = rootObjectUnpacker.Unpack(rootObject);

    IReadOnlyCollection<Instances.LocalToGlobalMap> localToGlobalMaps = instanceUnpacker.Unpack(
      unpackedRoot.DefinitionProxies,
      unpackedRoot.ObjectsToConvert.ToList()
    );

    _materialTable.LoadFromRenderMaterialProxies(unpackedRoot.RenderMaterialProxies);

    using BlockingCollection<ArchicadElement> resultsQueue = new();

    // Parallel.ForEach returns only after every map is processed, which is why closing the queue
    // right afterwards is correct.
    Parallel.ForEach(
      localToGlobalMaps,
      new ParallelOptions { CancellationToken = cancellationToken },
      localToGlobalMap =>
      {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
          // If the object is transformable, bake its transform and units together.
          ITransformable? transformable = localToGlobalMap.AtomicObject as ITransformable;
          if (transformable is not null && localToGlobalMap.Matrix.Count > 0)
          {
            // We are using the object's local units to convert the transformation matrix
            if (localToGlobalMap.AtomicObject["units"] is string units)
            {
              string? id = localToGlobalMap.AtomicObject.id;
              ITransformable? transformed = null;
              // Each TransformTo works on the previous result, so for matrices enumerated as A
              // then B the object is transformed by A and then by B.
              foreach (Matrix4x4 m in localToGlobalMap.Matrix)
              {
                transformable.TransformTo(new Speckle.Objects.Other.Transform { matrix = m, units = units }, out transformed);
                transformable = transformed;
              }

              // The Count check above guarantees the loop ran at least once, so transformed is set
              // here.
              localToGlobalMap.AtomicObject = (transformed as Base)!;
              localToGlobalMap.AtomicObject.id = id;
              localToGlobalMap.Matrix = new HashSet<Matrix4x4>(); // ATM, markers are transferring matrix from definitions to all occurances via TraversalContext
            }
          }

          // If the matrices were baked, Matrix is now empty and combines to identity; otherwise
          // the raw matrices are applied inside the conversion.
          ArchicadElement element = ConvertToArchicadElement(localToGlobalMap.AtomicObject, localToGlobalMap.Matrix);
          if (!element.Empty)
          {
            resultsQueue.Add(element, cancellationToken);
          }
        }
        catch (Exception ex) when (!ex.IsFatal())
        {
          _logger.LogWarning(ex, "Could not convert object {ObjectId}", localToGlobalMap.AtomicObject.id);
        }
      }
    );

    // Closing the queue lets its consumer finish once every element has been taken.
    resultsQueue.CompleteAdding();

    FileConverter fileConverter =
      new()
      {
        ConverterPath = converterPath
      };
    await fileConverter.Convert(resultsQueue, cancellationToken).ConfigureAwait(false);

    return fileConverter.OutputRootDir;
  }

  private ArchicadElement ConvertToArchicadElement(Base target, IReadOnlyCollection<Matrix4x4> matrix)
  {
    ArchicadElement result = new();

    HashSet<string> materialNameSet = [];
    Matrix4x4 combinedMatrix = Matrix4x4.Identity;
    // Multiplying in reverse gives I * B * A for a set enumerated as A, B, so the last matrix ends
    // up leftmost in the product.
    foreach (Matrix4x4 m in matrix.Reverse())
    {
      combinedMatrix *= m;
    }

    double scaleFactor = 1;
    // If the object has units, then use them
    if (target["units"] is string objectUnits)
    {
      scaleFactor = Speckle.Sdk.Common.Units.GetConversionFactor(objectUnits, Units.Meters);
    }

    foreach (Mesh mesh in GetMeshes(target))
    {
      ArchicadMaterial material = _materialTable.GetMaterialById(mesh.applicationId!, target.applicationId);
      // Add returns false for a name already seen, so a material shared by several meshes is added
      // to the element once.
      if (materialNameSet.Add(material.Name))
      {
        result.AddMaterial(material);
      }

      ArchicadMesh archicadMesh = new(mesh, material.Name);

      // Apply transformations
      archicadMesh.ApplyTransform(combinedMatrix);
      archicadMesh.Scale(scaleFactor);

      result.AddMesh(archicadMesh);
    }

    return result;
  }

  /// <summary>
  /// Collects meshes depth-first: a mesh returns itself, any other object returns the meshes found
  /// by recursing into its display values, and an object with neither gives an empty list.
  /// </summary>
  private List<Mesh> GetMeshes(Base target)
  {
    List<Mesh> result = new();
    if (target is Mesh mesh)
    {
      result.Add(mesh);
    }
    else if (target.TryGetDisplayValue<Base>() is { } displayVals)
    {
      foreach (Base value in displayVals)
      {
        result.AddRange(GetMeshes(value));
      }
    }

    return result;
  }
}
