/*
 * Copies a resource embedded in an assembly to a file on disk, creating the destination folder
 * through IFileEx; a missing resource throws MissingManifestResourceException.
 */
using System.IO;
using System.Reflection;
using System.Resources;

namespace Speckle.Desktop.Services.Utils;

public sealed class ManifestResource : IManifestResource
{
  private readonly IFileEx _fileEx;

  public ManifestResource(IFileEx fileEx)
  {
    _fileEx = fileEx;
  }

  public async Task ExtractManifestResourceAsync(Assembly assembly, string resourceName, string destFilePath)
  {
    using Stream source = assembly.GetManifestResourceStream(resourceName)
      ?? throw new MissingManifestResourceException("Could not find resource '" + resourceName + "'.");

    // FileMode.Create truncates an existing file; when Open returns null, nothing is copied and no
    // error is raised.
    await using var output = _fileEx.Open(destFilePath, FileMode.Create, FileAccess.Write);
    if (output is not null)
    {
      await source.CopyToAsync(output);
    }
  }
}
