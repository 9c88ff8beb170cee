/*
 * Disposable manager that ensures a lock file is acquired.
 */
namespace Speckle.Desktop.Services.Updates;

public interface ILockFileManager : IDisposable
{
  void EnsureLockFileAcquired();
}
