/*
 * Represents a held lock as an open file stream that allows no sharing. The lock lasts until
 * Dispose closes the stream.
 */
namespace Speckle.Desktop.Services.Updates.Framework.Utils;

internal sealed class LockFile : IDisposable
{
  private readonly FileStream _fileStream;

  public LockFile(FileStream fileStream)
  {
    _fileStream = fileStream;
  }

  public static LockFile? TryAcquire(string filePath)
  {
    try
    {
      // FileMode.Create creates or truncates the file. FileShare.None makes a second open fail
      // with IOException while this stream stays open, and that failure becomes null below.
      var fileStream = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
      return new LockFile(fileStream);
    }
    catch (IOException)
    {
      // Cannot open due to an exclusive lock.
      return null;
    }
  }

  public void Dispose() => _fileStream.Dispose();
}
