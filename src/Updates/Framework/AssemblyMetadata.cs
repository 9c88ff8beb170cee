/*
 * Builds the running program's name, version and path from an assembly.
 */
using System.Reflection;

namespace Speckle.Desktop.Services.Updates.Framework;

/// <summary>
/// Name, version and file path of the running program.
/// </summary>
public record AssemblyMetadata(string Name, SpeckleVersion Version, string FilePath)
{
  /// <summary>
  /// The version comes from the informational version if present, else the three-part assembly
  /// version, else 0.0.0; the path prefers the process executable over the assembly file.
  /// </summary>
  public static AssemblyMetadata FromAssembly(Assembly assembly) =>
    new(
      assembly.GetName().Name ?? string.Empty,
      SpeckleVersion.Parse(
        assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
          ?? assembly.GetName().Version?.ToString(3)
          ?? "0.0.0"
      ),
      Environment.ProcessPath ?? assembly.Location
    );
}
