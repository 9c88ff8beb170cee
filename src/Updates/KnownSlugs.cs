/*
 * Holds the fixed set of recognized slugs and resolves a slug string to one of them by exact,
 * case-sensitive match.
 */
using System.Linq;

namespace Speckle.Desktop.Services.Updates;

public static class KnownSlugs
{
  public static readonly Slug SELF_SLUG = new("desktop-services", "Speckle.Desktop.Services");

  public static readonly Slug[] CONNECTOR_SLUGS = new[] { new Slug("rhino", "rhino") };

  /// <summary>
  /// An unknown string gives null; the app's own slug is checked before the connector list.
  /// </summary>
  public static Slug? FromString(string slug) =>
    SELF_SLUG.Value == slug ? SELF_SLUG : CONNECTOR_SLUGS.SingleOrDefault(s => s.Value == slug);
}
