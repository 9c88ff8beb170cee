/*
 * Directory helpers for checking write access, resetting, and finding the first executable.
 */
namespace Speckle.Desktop.Services.Utils;

public interface IDirectoryEx
{
  bool CheckWriteAccess(string dirPath);

  void Reset(string dirPath);

  string FirstExe(string dirPath);
}
