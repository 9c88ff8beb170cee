/*
 * Holds the update preferences that SettingsManager writes as JSON and reads back, plus fallback
 * constants used when a value is missing.
 */
namespace Speckle.Desktop.Services.UI;

public class Settings
{
  public int Interval { get; set; } = 60;
  public bool Enabled { get; set; }
  public string? Channel { get; set; }
  public const string DefaultChannel = "stable";
  public const string? DefaultRelease = "0";
  public const bool DefaultEnabled = false;
}
