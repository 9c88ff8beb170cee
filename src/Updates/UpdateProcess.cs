/*
 * Drives one update run for a slug. It first checks that updating is enabled, then reads the
 * channel from settings, and then looks for a newer version. It prepares that version, launches
 * the updater and optionally exits the process. Each early stop logs a reason and returns false.
 * Self-updates use the "desktop-services" slug and may restart; connector updates never restart.
 */
using Microsoft.Extensions.Logging;
using Speckle.Desktop.Services.UI;
using Speckle.Desktop.Services.Utils;

namespace Speckle.Desktop.Services.Updates;

public class UpdateProcess : IUpdateProcess
{
  public UpdateProcess(
    IProcessEx process,
    IUpdateChecker updateChecker,
    ISettingsManager settingsManager,
    ILogger<UpdateProcess> logger
  )
  {
    _process = process;
    _updateChecker = updateChecker;
    _settingsManager = settingsManager;
    _logger = logger;
  }

  public Task<bool> CheckForSelfUpdates(bool restart) => CheckForUpdates(SELF_SLUG, restart);

  private static readonly string[] CONNECTOR_SLUGS = new[] { "rhino" };

  /// <summary>
  /// Connectors are checked one after another; their results are ignored, so this method always
  /// returns true.
  /// </summary>
  public async Task<bool> CheckForInstalledConnectorUpdates()
  {
    foreach (var connectorSlug in CONNECTOR_SLUGS)
    {
      await CheckForUpdates(connectorSlug, false);
    }

    return true;
  }

  public async Task<bool> CheckForUpdates(string slug, bool restart)
  {
    // When updating is disabled in settings, the method returns false before any version check
    // runs.
    var isEnabled = _settingsManager.IsEnabled();
    if (!isEnabled)
    {
      _logger.LogInformation("Updating is not enabled...");
      return false;
    }

    var channel = _settingsManager.GetChannel();

    var version = await _updateChecker.CheckForUpdatesAsync(slug, channel);
    if (version is null)
    {
      _logger.LogInformation("Updating updates not found...");
      return false;
    }

    var prepared = await _updateChecker.PrepareUpdateAsync(slug, version);
    if (!prepared)
    {
      _logger.LogInformation("Could not prepare updates...");
      return false;
    }

    // The launch result only decides whether to exit; the method returns true even if the launch
    // failed.
    var success = _updateChecker.FinalizeUpdate(restart);

    if (restart && success)
    {
      _logger.LogInformation("Restarting...");
      // The process exits only when a restart was requested and the updater actually launched.
      _process.Exit();
    }

    return true;
  }

  private const string SELF_SLUG = "desktop-services";

  private readonly IUpdateChecker _updateChecker;
  private readonly IProcessEx _process;
  private readonly ISettingsManager _settingsManager;
  private readonly ILogger<UpdateProcess> _logger;
}
