// Stand-in for the SDK's object model (Speckle.Objects): the geometry, transform and material types.
using Speckle.DoubleNumerics;
using Speckle.Objects.Other;
using Speckle.Sdk.Common;
using Speckle.Sdk.Models;

namespace Speckle.Objects
{
  public interface ITransformable
  {
    bool TransformTo(Transform transform, out ITransformable transformed);
  }
}

namespace Speckle.Objects.Geometry
{
  public class Point : Base
  {
    public double x { get; set; }
    public double y { get; set; }
    public double z { get; set; }
    public string? units { get; set; }
  }

  /// <summary>vertices: x, y, z per vertex; faces: a vertex count, then that many vertex indices, per face.</summary>
  public class Mesh : Base, ITransformable
  {
    public List<double> vertices { get; set; } = [];
    public List<int> faces { get; set; } = [];
    public string? units { get; set; }

    public bool TransformTo(Transform transform, out ITransformable transformed)
    {
      Matrix4x4 m = transform.matrix;
      double f = Units.GetConversionFactor(transform.units, units);
      List<double> moved = new(vertices.Count);
      for (int i = 0; i + 2 < vertices.Count; i += 3)
      {
        double x = vertices[i], y = vertices[i + 1], z = vertices[i + 2];
        moved.Add(m.M11 * x + m.M12 * y + m.M13 * z + m.M14 * f);
        moved.Add(m.M21 * x + m.M22 * y + m.M23 * z + m.M24 * f);
        moved.Add(m.M31 * x + m.M32 * y + m.M33 * z + m.M34 * f);
      }
      transformed = new Mesh { vertices = moved, faces = faces, units = units, applicationId = applicationId };
      return true;
    }
  }
}

namespace Speckle.Objects.Other
{
  /// <summary>A matrix whose translation is in units.</summary>
  public class Transform
  {
    public Matrix4x4 matrix { get; set; } = Matrix4x4.Identity;
    public string? units { get; set; }
  }

  public class RenderMaterial : Base
  {
    public string name { get; set; } = string.Empty;

    /// <summary>ARGB colour.</summary>
    public int diffuse { get; set; }
  }

  /// <summary>A material and the application ids of the objects it applies to.</summary>
  public class RenderMaterialProxy : Base
  {
    public RenderMaterial value { get; set; } = new();
    public List<string> objects { get; set; } = [];
  }
}
