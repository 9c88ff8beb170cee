/*
 * Maps object application ids to Archicad materials built from render material proxies and falls
 * back to a light gray default. The table is filled before parallel conversion starts, and the
 * lookups made during conversion only read the dictionary.
 */
using System.Drawing;
using Speckle.Objects.Other;

namespace Speckle.Desktop.Services.ArchicadReceive;

public sealed class MaterialTable
{
  /// <summary>
  /// Returned for every id with no mapping, so all unmatched meshes share this one instance.
  /// </summary>
  private readonly ArchicadMaterial _defaultMaterial;
  private readonly Dictionary<string, ArchicadMaterial> _materialTable = [];

  public MaterialTable()
  {
    RenderMaterial defaultRenderMaterial =
      new()
      {
        name = "specke_default_material",
        diffuse = Color.LightGray.ToArgb()
      };
    _defaultMaterial = new(defaultRenderMaterial);
  }

  /// <summary>
  /// Pre-loads an internal materials table based on the provided list of render material proxies.
  /// A 'material table' is used to find a render material based on an id.
  /// In the latest version of Arch - every object can have a render material application id on it. When we send data from Grasshopper, we stringly encourage users NOT to set these material application ids per mesh, but rather use render material proxies.
  /// Render material proxies contain an application id for a material, as well as the list of objects it applies to.
  /// </summary>
  public void LoadFromRenderMaterialProxies(IReadOnlyCollection<RenderMaterialProxy>? renderMaterialProxies)
  {
    // A null list leaves the table unchanged.
    if (renderMaterialProxies == null)
    {
      return;
    }

    foreach (RenderMaterialProxy renderMaterialProxy in renderMaterialProxies)
    {
      RenderMaterial speckleMaterial = renderMaterialProxy.value;
      // One material is created per proxy and shared by every object id the proxy lists.
      ArchicadMaterial connectorMaterial = new(speckleMaterial);

      foreach (string objectAppId in renderMaterialProxy.objects)
      {
        // TryAdd keeps the first proxy for an id, so an id listed by two proxies gets the earlier
        // proxy's material.
        _materialTable.TryAdd(objectAppId, connectorMaterial);
      }
    }
  }

  /// <summary>
  /// Tries to find an <see cref="ArchicadMaterial"/> 
  /// </summary>
  public ArchicadMaterial GetMaterialById(string primaryId, string? secondaryId = null)
  {
    // Look first for the primary id (probably mesh id)
    if (_materialTable.TryGetValue(primaryId ?? "", out var connectorMaterial))
    {
      return connectorMaterial;
    }

    // Look for presence of the secondary id
    if (_materialTable.TryGetValue(secondaryId ?? "", out connectorMaterial))
    {
      return connectorMaterial;
    }

    // Reached when neither id is mapped, including when no secondary id was given.
    return _defaultMaterial;
  }
}
