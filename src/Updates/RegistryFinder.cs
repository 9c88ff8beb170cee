/*
 * Reads installed Speckle connector versions from per-user registry values, where each value name
 * is a slug and its data is a version string. Entries with missing data, unparseable versions or
 * unrecognized slugs are logged and skipped. Any exception is logged, and the entries collected so
 * far are returned.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace Speckle.Desktop.Services.Updates;

public class RegistryFinder : IRegistryFinder
{
  private ILogger<RegistryFinder> _logger;

  public RegistryFinder(ILogger<RegistryFinder> logger)
  {
    _logger = logger;
  }

  public IReadOnlyList<SpeckleLocalVersion> GetInstalledSpeckleApps()
  {
    List<SpeckleLocalVersion> versions = new();
    try
    {
      // A missing key means no connectors are registered, so an empty list is returned rather than
      // an error.
      using var connectorsKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Speckle\Services\InstalledConnectors");
      if (connectorsKey is null)
      {
        _logger.LogWarning("Connector registry key not found");
        return versions;
      }

      var valueNames = connectorsKey.GetValueNames();
      foreach (var valueName in valueNames)
      {
        var value = connectorsKey.GetValue(valueName);
        if (value is null)
        {
          _logger.LogWarning($"Connector registry key '{valueName}' not found");
          continue;
        }

        if (!SpeckleVersion.TryParse(value.ToString(), out var version))
        {
          _logger.LogError($"Connector registry key' {valueName}' version is not a valid NuGet version");
          continue;
        }

        // Value names must match a known slug exactly: "rhino" resolves, but "Rhino" is rejected.
        var slug = KnownSlugs.FromString(valueName);
        if (slug is null)
        {
          _logger.LogError($"Connector registry key '{valueName}' is not a valid slug");
          continue;
        }

        versions.Add(new SpeckleLocalVersion(slug, version));
      }
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Error getting current version");
    }

    return versions;
  }

  /// <summary>
  /// Reads the registry again on each call and gives null when the slug has no valid entry.
  /// </summary>
  public SpeckleVersion? GetCurrentVersionForSlug(Slug slug) =>
    GetInstalledSpeckleApps().SingleOrDefault(x => x.Slug.Equals(slug))?.Version;
}
