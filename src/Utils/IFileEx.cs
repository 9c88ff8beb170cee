/*
 * File helpers behind an interface: a write-access check, opening streams, and reading or writing
 * whole text files.
 */
namespace Speckle.Desktop.Services.Utils;

public interface IFileEx
{
  bool CheckWriteAccess(string filePath);

  FileStream Open(string filePath, FileMode mode, FileAccess access);

  string ReadAllText(string filePath);

  void WriteAllText(string filePath, string contents);
}
