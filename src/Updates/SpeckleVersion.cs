/*
 * Wraps a NuGet version to give update versions ordering, equality and a channel name. Comparison,
 * equality and hashing follow NuGet rules, so 3.1.0 sorts after 3.1.0-beta.2 and 3.1 equals 3.1.0.
 * ToString prints the normalized form, which also names the update files.
 */
using System.Diagnostics.CodeAnalysis;
using NuGet.Versioning;

namespace Speckle.Desktop.Services.Updates;

/// <summary>
/// A NuGet version; its first pre-release label is the release channel ("3.1.0-beta.2" is on "beta").
/// </summary>
public sealed class SpeckleVersion : IComparable<SpeckleVersion>, IEquatable<SpeckleVersion>
{
  private readonly NuGetVersion _version;

  private SpeckleVersion(NuGetVersion version)
  {
    _version = version;
  }

  /// <summary>
  /// A stable release has no labels, so its channel is empty.
  /// </summary>
  public string Channel => _version.ReleaseLabels.FirstOrDefault() ?? string.Empty;

  public static bool TryParse(string? value, [NotNullWhen(true)] out SpeckleVersion? version)
  {
    version = NuGetVersion.TryParse(value, out var parsed) ? new SpeckleVersion(parsed) : null;
    return version is not null;
  }

  public static SpeckleVersion Parse(string value) => new(NuGetVersion.Parse(value));

  /// <summary>
  /// Any version sorts after null.
  /// </summary>
  public int CompareTo(SpeckleVersion? other) => other is null ? 1 : _version.CompareTo(other._version);

  public bool Equals(SpeckleVersion? other) => other is not null && _version.Equals(other._version);

  public override bool Equals(object? obj) => Equals(obj as SpeckleVersion);

  public override int GetHashCode() => _version.GetHashCode();

  public override string ToString() => _version.ToNormalizedString();
}
