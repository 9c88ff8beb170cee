/*
 * Holds a lock file in the desktop update folder so callers can confirm they own the update area
 * before working in it. The lock stays held until this manager is disposed.
 */
using Microsoft.Extensions.Logging;
using Speckle.Desktop.Services.Updates.Framework;
using Speckle.Desktop.Services.Updates.Framework.Utils;
using Speckle.Desktop.Services.Utils;

namespace Speckle.Desktop.Services.Updates;

public sealed class LockFileManager : ILockFileManager
{
  private ILogger<LockFileManager> _logger;
  private readonly string _lockFilePath;
  private LockFile? _lockFile;

  public LockFileManager(ILogger<LockFileManager> logger)
  {
    _logger = logger;
    _lockFilePath = Path.Combine(Consts.DesktopUpdateFolder, "Speckle.lock");
  }

  public void EnsureLockFileAcquired()
  {
    // The folder must exist before the lock file can be created inside it.
    Directory.CreateDirectory(Consts.DesktopUpdateFolder);
    // A lock already held is reused, so only a null result from an earlier failed attempt retries
    // acquisition.
    _lockFile ??= LockFile.TryAcquire(_lockFilePath);
    _logger.LogDebug("Ensure Lock File Acquired: {LockFilePath}", _lockFilePath);
    if (_lockFile is null)
    {
      throw new LockFileNotAcquiredException();
    }
  }

  public void Dispose() => _lockFile?.Dispose();
}
