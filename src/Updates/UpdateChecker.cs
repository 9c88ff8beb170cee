/*
 * Runs a three-step update flow over IFileManager: find a newer version, prepare it, then launch
 * the updater. PrepareUpdateAsync records the chosen version in _updateVersion, and FinalizeUpdate
 * launches only that version. Prepare must therefore run before Finalize, or Finalize returns
 * false. Exceptions from preparation and launch are logged at information level and reported as
 * false.
 */
using Microsoft.Extensions.Logging;
using Speckle.Desktop.Services.Updates.Framework;
using Speckle.Sdk;

namespace Speckle.Desktop.Services.Updates;

public sealed class UpdateChecker : IUpdateChecker
{
  private readonly IFileManager _fileManager;
  private readonly ILogger<UpdateChecker> _logger;

  /// <summary>
  /// This is set only by PrepareUpdateAsync; while it is null, FinalizeUpdate does nothing and
  /// returns false.
  /// </summary>
  private SpeckleVersion? _updateVersion;

  public UpdateChecker(IFileManager fileManager, ILogger<UpdateChecker> logger)
  {
    _fileManager = fileManager;
    _logger = logger;
  }

  public async Task<SpeckleVersion?> CheckForUpdatesAsync(string slug, string channel)
  {
    _logger.LogInformation("Checking for updates (current version: '{Value}')...", _fileManager.Updatee);
    var (_, lastVersion, canUpdate) = await _fileManager.CheckForUpdatesAsync(slug, channel);
    if (canUpdate)
    {
      _logger.LogInformation("Found updates: CanUpdate {CanUpdate} - '{LastVersion}'", canUpdate, lastVersion);
      return lastVersion;
    }
    else
    {
      _logger.LogInformation("No updates found.");
      return null;
    }
  }

  public async Task<bool> PrepareUpdateAsync(string slug, SpeckleVersion version)
  {
    _logger.LogInformation("Preparing updater...");
    // The updater itself is refreshed on every call, before the check for an already prepared
    // version.
    await _fileManager.UpdateUpdaterAsync();

    // An already prepared version skips the preparation step but is still recorded, so
    // FinalizeUpdate can launch it.
    if (_fileManager.IsUpdatePrepared(version))
    {
      _logger.LogInformation("Already prepared... {Value}", version);
      _updateVersion = version;
      return true;
    }
    try
    {
      _logger.LogInformation("Preparing for update to {Value}...", version);
      // The assignment runs before PrepareUpdateAsync starts, so _updateVersion stays set even if
      // preparation throws.
      await _fileManager.PrepareUpdateAsync(slug, _updateVersion = version);
      return true;
    }
    catch (UpdaterAlreadyLaunchedException e)
    {
      _logger.LogInformation(e, "Error in preparing for updates...");
    }
    catch (LockFileNotAcquiredException e)
    {
      _logger.LogInformation(e, "Error in preparing for updates...");
    }
    catch (Exception e)
    {
      _logger.LogInformation(e, "Error in preparing for updates...");
    }
    return false;
  }

  public bool FinalizeUpdate(bool needRestart)
  {
    // Without a version recorded by PrepareUpdateAsync there is nothing to launch.
    if (_updateVersion is null)
    {
      return false;
    }
    try
    {
      _logger.LogInformation("Launching updater... needRestart: {Value}", needRestart);
      _fileManager.LaunchUpdater(_updateVersion, needRestart, string.Empty);
      return true;
    }
    catch (UpdaterAlreadyLaunchedException e)
    {
      _logger.LogInformation(e, "Error in preparing for updates...");
    }
    catch (LockFileNotAcquiredException e)
    {
      _logger.LogInformation(e, "Error in preparing for updates...");
    }
    catch (Exception e)
    {
      _logger.LogInformation(e, "Error in preparing for updates...");
    }
    return false;
  }

  /// <summary>
  /// Disposing the checker also disposes the file manager it was given.
  /// </summary>
  public void Dispose() => _fileManager.Dispose();
}
