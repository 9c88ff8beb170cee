/*
 * Turns a render material into a DEFINE MATERIAL line with its name and its diffuse color as
 * channels from 0 to 1.
 */
using System.Drawing;
using System.Globalization;
using Speckle.Objects.Other;

namespace Speckle.Desktop.Services.ArchicadReceive;

public sealed class ArchicadMaterial(RenderMaterial renderMaterial)
{
  public string Name { get; } = renderMaterial.name;
  public Color Color { get; } = Color.FromArgb(renderMaterial.diffuse);

  /// <summary>
  /// The invariant culture keeps the decimal point a dot; a red value of 128 prints as 0.501961.
  /// </summary>
  public override string ToString() =>
    string.Create(CultureInfo.InvariantCulture, $"DEFINE MATERIAL \"{Name}\" 0, {Color.R / 255.0:F6}, {Color.G / 255.0:F6}, {Color.B / 255.0:F6}");
}
