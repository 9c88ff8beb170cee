/*
 * Identifies an updatable app by its slug value and process name. Ordering and the comparison
 * operators use an ordinal comparison of the value alone.
 */
using System.Collections.Immutable;

namespace Speckle.Desktop.Services.Updates;

public record Slug(string Value, string ProcessName) : IComparable<Slug>
{
  /// <summary>
  /// Case-insensitive, unlike CompareTo and KnownSlugs lookups, so "Desktop-Services" still counts
  /// as the desktop app.
  /// </summary>
  public bool IsDesktop => string.Equals(Value, KnownSlugs.SELF_SLUG.Value, StringComparison.OrdinalIgnoreCase);

  public int CompareTo(Slug? other)
  {
    if (ReferenceEquals(this, other))
    {
      return 0;
    }

    // Returning 1 places a null slug before any non-null one.
    if (ReferenceEquals(null, other))
    {
      return 1;
    }

    return string.Compare(Value, other.Value, StringComparison.Ordinal);
  }

  public static bool operator <(Slug left, Slug right) => left.CompareTo(right) < 0;

  public static bool operator <=(Slug left, Slug right) => left.CompareTo(right) <= 0;

  public static bool operator >(Slug left, Slug right) => left.CompareTo(right) > 0;

  public static bool operator >=(Slug left, Slug right) => left.CompareTo(right) >= 0;
}
