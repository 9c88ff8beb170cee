/*
 * Copies a named embedded resource from an assembly to a destination file.
 */
using System.Reflection;

namespace Speckle.Desktop.Services.Utils;

public interface IManifestResource
{
  Task ExtractManifestResourceAsync(Assembly assembly, string resourceName, string destFilePath);
}
