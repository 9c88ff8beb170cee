/*
 * Fixed paths under the Speckle directory in the roaming application data folder, along with the
 * running program's metadata, computed once when the class is first used.
 */
using Speckle.Desktop.Services.Updates.Framework;

namespace Speckle.Desktop.Services.Utils;

public static class Consts
{
  private static readonly string s_speckleFolder = Path.Combine(
    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
    "Speckle"
  );

  public static readonly string SettingsFile = Path.Combine(s_speckleFolder, "DesktopServices", "settings.json");
  public static readonly string LogFileFolder = Path.Combine(s_speckleFolder, "DesktopServices", "Logs");
  public static readonly string HostAppLogFileFolder = Path.Combine(s_speckleFolder, "Logs");
  public static readonly string DesktopUpdateFolder = Path.Combine(s_speckleFolder, "DesktopServices", "Updates");
  /// <summary>
  /// Read from this assembly, so the updater treats this program as the one it updates.
  /// </summary>
  public static readonly AssemblyMetadata AssemblyMetadata = AssemblyMetadata.FromAssembly(typeof(Consts).Assembly);
}
