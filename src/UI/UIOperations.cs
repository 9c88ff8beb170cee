/*
 * Backs the desktop UI actions: opening log folders in the system shell, reporting and clearing
 * the model cache, and writing an "about" text. OpenDir creates a folder before opening it.
 * ClearCache logs failures instead of throwing. AppendBuildAbout appends version, installed apps
 * and account details to a caller-owned StringBuilder.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Speckle.Desktop.Services.Updates;
using Speckle.Desktop.Services.Utils;
using Speckle.Sdk.Caching;
using Speckle.Sdk.Credentials;

namespace Speckle.Desktop.Services.UI;

public class UIOperations : IUIOperations
{
  private readonly ILogger<UIOperations> _logger;
  private readonly IProcessEx _processEx;
  private readonly IAccountManager _accountManager;
  private readonly IRegistryFinder _registryFinder;
  private readonly IModelCacheManager _modelCacheManager;

  public UIOperations(
    ILogger<UIOperations> logger,
    IProcessEx processEx,
    IAccountManager accountManager,
    IRegistryFinder registryFinder,
    IModelCacheManager modelCacheManager
  )
  {
    _logger = logger;
    _processEx = processEx;
    _accountManager = accountManager;
    _registryFinder = registryFinder;
    _modelCacheManager = modelCacheManager;
  }

  public void OpenDesktopAppLogs()
  {
    OpenDir(Consts.LogFileFolder);
  }

  public void OpenUpdaterLogs()
  {
    OpenDir(Consts.DesktopUpdateFolder);
  }

  public void OpenHostAppLogsFolder()
  {
    OpenDir(Consts.HostAppLogFileFolder);
  }

  /// <summary>
  /// Gets the cache size in a human-readable format (e.g., "10.45 MB")
  /// </summary>
  /// <returns>Human-readable cache size</returns>
  public string GetCacheSizeString()
  {
    long sizeBytes = _modelCacheManager.GetCacheSize();
    // The returned text carries a "Size: " prefix ahead of the formatted value, e.g. "Size: 10.45
    // MB".
    return "Size: " + FormatBytes(sizeBytes);
  }

  private void OpenDir(string path)
  {
    // The folder is created first so the shell always has an existing path to open, even before
    // anything has been logged there.
    if (!Directory.Exists(path))
    {
      Directory.CreateDirectory(path);
    }

    _processEx.Open(path);
  }

  public void ClearCache()
  {
    // A failure is only logged, so callers get no signal that the cache may still be present.
    try { 
      _modelCacheManager.ClearCache();
    } catch (Exception ex)
    {
      _logger.LogError(ex, "Error while clearing cache.");
    }
  }

  public void AppendBuildAbout(StringBuilder sb)
  {
    sb.Append("Current Desktop Version: ").Append(DesktopApplication.ProductVersion).AppendLine();

    // Installed apps come from the registry finder and are listed only on Windows, sorted by slug.
    if (OperatingSystem.IsWindows())
    {
      sb.Append("Installed Speckle Apps:").AppendLine();
      foreach (var app in _registryFinder.GetInstalledSpeckleApps().OrderBy(x => x.Slug))
      {
        sb.Append('\t').Append(app.Slug.Value).Append("  ").Append(app.Version).AppendLine();
      }
      sb.AppendLine();
    }

    var account = _accountManager.GetDefaultAccount();

    sb.AppendLine("Current user Information:");
    // Server or user info may be null; StringBuilder.AppendLine with a null string writes just the
    // line break, so the label still appears.
    if(account is not null)
    {
      sb.Append("Url: ").AppendLine(account.serverInfo?.url);
      sb.Append("User email: ").AppendLine(account.userInfo?.email);
      sb.Append("Mixpanel id: ").AppendLine(account.GetHashedEmail());
    }
    else
    {
      sb.AppendLine("No account information found.");
    }
  }

  // Small utility function to format bytes as kb, mb, gb
  private static string FormatBytes(long bytes)
  {
    // Zero is handled here because Math.Log(0) is negative infinity, which cannot yield a usable
    // suffix index.
    if (bytes == 0)
    {
      return "0 B";
    }

    string[] suffixes = { "B", "KB", "MB", "GB", "TB", "PB" };
    // order is floor(log base 1024 of bytes). For example, 10,957,619 bytes gives log1024 ≈ 2.32,
    // so order 2; size = 10,957,619 / 1,048,576 ≈ 10.45, shown as "10.45 MB". 1023 bytes stays at
    // order 0 and gives "1023.00 B".
    int order = (int)Math.Floor(Math.Log(bytes) / Math.Log(1024));
    double size = bytes / Math.Pow(1024, order);
    return $"{size:F2} {suffixes[order]}";
  }
}
