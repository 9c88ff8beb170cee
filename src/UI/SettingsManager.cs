/*
 * Stores Settings as JSON in the settings file through IFileEx and reads them back. Neither Save
 * nor Load lets an I/O or parse error escape: Save logs it, and Load logs it and returns a fresh
 * Settings. The interface's default methods call Load each time they run, so they always reflect
 * the file's current contents.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Speckle.Desktop.Services.Utils;

namespace Speckle.Desktop.Services.UI;

public interface ISettingsManager
{
  void Save(Settings settings);
  Settings Load();

  public bool IsEnabled() => Load().Enabled;

  public string GetChannel()
  {
    // A saved channel wins, and the assembly version's channel is the fallback. A blank result
    // from either then becomes DefaultChannel on the next line, e.g. "" or " " gives "stable".
    var channel = Load().Channel ?? Consts.AssemblyMetadata.Version.Channel;
    return string.IsNullOrWhiteSpace(channel) ? Settings.DefaultChannel : channel;
  }
}

public class SettingsManager : ISettingsManager
{
  private readonly ILogger<SettingsManager> _logger;
  private readonly IFileEx _fileEx;

  public SettingsManager(ILogger<SettingsManager> logger, IFileEx fileEx)
  {
    _logger = logger;
    _fileEx = fileEx;
  }

  public void Save(Settings settings)
  {
    var json = JsonSerializer.Serialize(settings);
    try
    {
      _fileEx.WriteAllText(Consts.SettingsFile, json);
    }
    catch (Exception e)
    {
      _logger.LogError(e, "Error saving settings");
    }
  }

  public Settings Load()
  {
    try
    {
      var file = _fileEx.ReadAllText(Consts.SettingsFile);
      // A null read is treated as "no settings yet", giving defaults with Interval 60 and Enabled
      // false.
      if (file is null)
      {
        return new();
      }
      // Deserialize yields null for the JSON literal null. Throwing sends that case to the catch
      // below, which logs it and returns defaults like any other bad file.
      var settings = JsonSerializer.Deserialize<Settings>(file) ?? throw new InvalidOperationException("Bad settings file: " + file);
      return settings;
    }
    catch (Exception e)
    {
      _logger.LogError(e, "Error loading settings");
      return new();
    }
  }
}
