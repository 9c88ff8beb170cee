/*
 * UI actions to open log folders, report or clear the cache, and append build details.
 */
using System.Text;

namespace Speckle.Desktop.Services.UI;

public interface IUIOperations
{
  void OpenDesktopAppLogs();

  void OpenUpdaterLogs();

  void OpenHostAppLogsFolder();

  string GetCacheSizeString();

  void ClearCache();

  void AppendBuildAbout(StringBuilder sb);
}
