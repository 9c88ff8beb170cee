/*
 * File helpers behind IFileEx. They create missing parent directories before opening or writing,
 * and return null instead of throwing when a file is absent or a path has no directory part.
 */
namespace Speckle.Desktop.Services.Utils;

/// <inheritdoc />
public sealed class FileEx : IFileEx
{
  /// <inheritdoc />
  public bool CheckWriteAccess(string filePath)
  {
    try
    {
      using FileStream _ = File.Open(filePath, FileMode.Open, FileAccess.Write);
      return true;
    }
    catch (UnauthorizedAccessException)
    {
      return false;
    }
    catch (IOException)
    {
      return false;
    }
  }

  /// <inheritdoc />
  public FileStream? Open(string filePath, FileMode mode, FileAccess access)
  {
    var dirPath = Path.GetDirectoryName(filePath);
    // GetDirectoryName returns null for a root path, so there is no file to open.
    if (dirPath is null)
    {
      return null;
    }

    if (!Directory.Exists(dirPath))
    {
      Directory.CreateDirectory(dirPath);
    }

    return File.Open(filePath, mode, access);
  }

  /// <inheritdoc />
  public string? ReadAllText(string filePath)
  {
    // A missing file yields null instead of an exception.
    if (!File.Exists(filePath))
    {
      return null;
    }

    return File.ReadAllText(filePath);
  }

  /// <inheritdoc />
  public void WriteAllText(string filePath, string contents)
  {
    var dirPath = Path.GetDirectoryName(filePath);
    // Same root-path check as Open; nothing is written in that case.
    if (dirPath is null)
    {
      return;
    }

    if (!Directory.Exists(dirPath))
    {
      Directory.CreateDirectory(dirPath);
    }

    File.WriteAllText(filePath, contents);
  }
}
