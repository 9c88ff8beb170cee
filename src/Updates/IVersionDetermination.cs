/*
 * Maps a channel string to its decoded form.
 */
namespace Speckle.Desktop.Services.Updates;

public interface IVersionDetermination
{
  string DecodeChannel(string channel);
}
