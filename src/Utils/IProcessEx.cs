/*
 * Process helpers for exiting and opening a path, optionally with arguments and a verb.
 */
namespace Speckle.Desktop.Services.Utils;

public interface IProcessEx
{
  void Exit();

  void Open(string path);

  void Open(string path, string arguments, string verb);
}
