/*
 * Directory helpers behind IDirectoryEx, for probing write access, recreating a directory empty
 * and finding an executable in it.
 */
namespace Speckle.Desktop.Services.Utils;

/// <inheritdoc/>
public sealed class DirectoryEx : IDirectoryEx
{
  /// <inheritdoc/>
  public bool CheckWriteAccess(string dirPath)
  {
    // A fresh GUID name avoids overwriting an existing file, and the probe file is deleted right
    // after it is written.
    string filePath = Path.Combine(dirPath, $"{Guid.NewGuid()}");
    try
    {
      File.WriteAllText(filePath, "");
      File.Delete(filePath);
      return true;
    }
    catch (UnauthorizedAccessException)
    {
      return false;
    }
  }

  /// <inheritdoc/>
  public void Reset(string dirPath)
  {
    if (Directory.Exists(dirPath))
    {
      // Recursive delete removes all contents, so the directory is always empty after Reset.
      Directory.Delete(dirPath, true);
    }

    Directory.CreateDirectory(dirPath);
  }

  /// <inheritdoc/>
  public string? FirstExe(string dirPath)
  {
    if (!Directory.Exists(dirPath))
    {
      return null;
    }

    // Only the top level is searched, and with several .exe files the one returned depends on
    // enumeration order.
    return Directory.EnumerateFiles(dirPath, "*.exe", SearchOption.TopDirectoryOnly).FirstOrDefault();
  }
}
