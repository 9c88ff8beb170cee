/*
 * Converts a Speckle mesh into the text of an Archicad body: vertices, then deduplicated edges,
 * then polygons that refer to those edges, with each line written by the element's ToString. The
 * constructor does all the indexing once. ApplyTransform and Scale only move vertices afterwards,
 * so they can be called in any order before ToString, and each call builds on the earlier ones.
 */
using System.Text;
using Speckle.DoubleNumerics;
using Speckle.Objects.Geometry;

namespace Speckle.Desktop.Services.ArchicadReceive;

/// <summary>
/// A mesh as vertices, edges and polygons. An edge shared by faces is kept once and counted; a polygon
/// refers to its edges one-based, negative when it runs along an edge backwards.
/// </summary>
public sealed class ArchicadMesh
{
  private readonly string _materialName;
  private readonly List<ArchicadVertex> _vertices = [];
  private readonly List<ArchicadEdge> _edges = [];
  private readonly List<List<int>> _polygons = [];

  public ArchicadMesh(Mesh mesh, string materialName)
  {
    _materialName = materialName;
    // Vertices are flat x,y,z triples; an incomplete triple at the end is dropped.
    for (int i = 0; i + 2 < mesh.vertices.Count; i += 3)
    {
      _vertices.Add(new ArchicadVertex(mesh.vertices[i], mesh.vertices[i + 1], mesh.vertices[i + 2]));
    }

    Dictionary<(int, int), int> edgeIndices = [];
    // faces is a run-length list of a count n followed by n vertex indices, so [3,0,1,2,4,0,2,3,4]
    // is a triangle followed by a quad, and i advances by n+1 each time.
    for (int i = 0; i < mesh.faces.Count; )
    {
      int count = mesh.faces[i];
      List<int> polygon = [];
      for (int j = 0; j < count; j++)
      {
        int start = mesh.faces[i + 1 + j];
        // The modulo closes the polygon by pairing the last vertex with the first.
        int end = mesh.faces[i + 1 + (j + 1) % count];
        (int, int) key = (Math.Min(start, end), Math.Max(start, end));
        // The key is the sorted pair, so edges 2→5 and 5→2 find the same entry.
        if (edgeIndices.TryGetValue(key, out int index))
        {
          _edges[index].Count++;
        }
        else
        {
          index = edgeIndices[key] = _edges.Count;
          _edges.Add(new ArchicadEdge(start, end));
        }
        // The sign gives the direction relative to the stored edge: if triangle 0,1,2 first stores
        // edge 1 as 0→1, a neighbour that walks 1→0 records -1.
        polygon.Add(_edges[index].Start == start ? index + 1 : -(index + 1));
      }
      _polygons.Add(polygon);
      i += count + 1;
    }

    // Edges inside the surface are hidden, its outline is drawn.
    foreach (ArchicadEdge edge in _edges)
    {
      edge.Visible = edge.Count == 1;
    }
  }

  /// <summary>
  /// Treats the matrix as row-major with the translation in M14, M24 and M34; the bottom row is
  /// ignored, so there is no perspective divide.
  /// </summary>
  public void ApplyTransform(Matrix4x4 m)
  {
    foreach (ArchicadVertex v in _vertices)
    {
      (v.X, v.Y, v.Z) = (
        m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z + m.M14,
        m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z + m.M24,
        m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z + m.M34
      );
    }
  }

  public void Scale(double factor)
  {
    foreach (ArchicadVertex v in _vertices)
    {
      (v.X, v.Y, v.Z) = (v.X * factor, v.Y * factor, v.Z * factor);
    }
  }

  public override string ToString()
  {
    StringBuilder builder = new();
    builder.AppendLine("BASE").AppendLine($"MATERIAL \"{_materialName}\"");
    _vertices.ForEach(v => builder.AppendLine(v.ToString()));
    _edges.ForEach(e => builder.AppendLine(e.ToString()));
    // Each polygon line gives its edge count, then the fixed values 0 and -1, then its signed edge
    // references.
    _polygons.ForEach(p => builder.AppendLine($"PGON {p.Count}, 0, -1, {string.Join(", ", p)}"));
    return builder.AppendLine("BODY -1").ToString();
  }
}
