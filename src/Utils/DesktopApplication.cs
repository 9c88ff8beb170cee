/*
 * Exposes the entry assembly's informational version, read once at type initialization, or "N/A"
 * when the assembly or the attribute is absent.
 */
using System.Reflection;

namespace Speckle.Desktop.Services.Utils;

public static class DesktopApplication
{
  public static string ProductVersion { get; } =
    Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "N/A";
}
