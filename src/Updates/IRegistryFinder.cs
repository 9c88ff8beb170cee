/*
 * Reports installed Speckle apps and the current version for a slug.
 */
namespace Speckle.Desktop.Services.Updates;

public interface IRegistryFinder
{
  IReadOnlyList<SpeckleLocalVersion> GetInstalledSpeckleApps();

  SpeckleVersion GetCurrentVersionForSlug(Slug slug);
}
