/*
 * Normalizes a channel name: a blank name becomes the default channel, and any other name is
 * lower-cased, e.g. "Beta" becomes "beta".
 */
using Speckle.Desktop.Services.UI;

namespace Speckle.Desktop.Services.Updates;

public class VersionDetermination : IVersionDetermination
{
  public string DecodeChannel(string channel)
  {
    if (string.IsNullOrWhiteSpace(channel))
    {
      return Settings.DefaultChannel;
    }
    return channel.ToLowerInvariant();
  }
}
