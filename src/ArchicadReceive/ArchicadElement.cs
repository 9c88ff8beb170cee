/*
 * Gathers one object's materials and meshes and renders them as element-file text.
 */
using System.Text;

namespace Speckle.Desktop.Services.ArchicadReceive;

/// <summary>The materials and meshes of one object: the text of its element file.</summary>
public sealed class ArchicadElement
{
  private readonly List<ArchicadMaterial> _materials = [];
  private readonly List<ArchicadMesh> _meshes = [];

  public bool Empty => _meshes.Count == 0;

  public void AddMaterial(ArchicadMaterial material) => _materials.Add(material);

  public void AddMesh(ArchicadMesh mesh) => _meshes.Add(mesh);

  public override string ToString()
  {
    StringBuilder builder = new();
    _materials.ForEach(m => builder.AppendLine(m.ToString()));
    // Materials come first, one per line; meshes are appended with no separator, so any line
    // breaks must come from their own text.
    _meshes.ForEach(m => builder.Append(m));
    return builder.ToString();
  }
}
