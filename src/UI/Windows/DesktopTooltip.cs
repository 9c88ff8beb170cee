/*
 * Builds and owns the system-tray icon and its context menu, wiring each entry to a handler. The
 * handlers edit the update setting, run an update check, open log folders through IUIOperations,
 * manage the model cache, or exit the application. The constructor loads settings once to seed the
 * update toggle, and every later toggle change reloads and re-saves them. The cache submenu is
 * rebuilt by RefreshCache at startup and after each successful clear. Dispose releases the toggle
 * item, tray icon and menu.
 */
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using Speckle.Desktop.Services.Utils;
using Speckle.Desktop.Services.Updates;

namespace Speckle.Desktop.Services.UI.Windows;

public sealed class DesktopTooltip : IDisposable
{
  private readonly NotifyIcon _trayIcon;
  private readonly ContextMenuStrip _trayMenu;
  private readonly IServiceProvider _serviceProvider;
  private readonly ISettingsManager _settingsManager;
  private readonly IUIOperations _operations;
  private readonly ILogger<DesktopTooltip> _logger;
  private readonly ToolStripMenuItem _toggleItem;
  private readonly ToolStripMenuItem _cacheItem;

  public DesktopTooltip(
    IServiceProvider serviceProvider,
    ISettingsManager settingsManager,
    IUIOperations operations,
    ILogger<DesktopTooltip> logger
  )
  {
    var settings = settingsManager.Load();
    _serviceProvider = serviceProvider;
    _settingsManager = settingsManager;
    _operations = operations;
    _logger = logger;
    _trayMenu = new ContextMenuStrip();
    _trayMenu.Items.Add($"About Speckle Desktop Services {DesktopApplication.ProductVersion}", null, OnAbout);

    // The label text, with the interval and channel, is built only here, so later settings changes
    // do not update it.
    _toggleItem = new ToolStripMenuItem(
      $"Checking for updates every {settings.Interval} minutes (channel: {_settingsManager.GetChannel()})"
    )
    {
      CheckOnClick = true,
      Checked = settings.Enabled
    };
    // The handler is attached after Checked is set from settings, so the initial value does not
    // trigger a save.
    _toggleItem.CheckedChanged += OnCheckUpdateEnabled;
    _trayMenu.Items.Add(_toggleItem);
    _trayMenu.Items.Add("Check for updates now", null, OnCheckUpdates);
    _trayMenu.Items.Add(new ToolStripSeparator());
    _trayMenu.Items.Add("Open Desktop Services logs", null, OnOpenAppLogs);
    _trayMenu.Items.Add("Open Speckle Connector logs", null, OnOpenHostAppLogs);
    _trayMenu.Items.Add("Open Speckle Updater logs", null, OnOpenUpdateLocation);

    _trayMenu.Items.Add(new ToolStripSeparator());
    _cacheItem = new ToolStripMenuItem("Model Cache");
    _trayMenu.Items.Add(_cacheItem);

    _trayMenu.Items.Add(new ToolStripSeparator());
    _trayMenu.Items.Add("Exit", null, OnExitClicked);
    // This must run after _cacheItem is created, because RefreshCache writes into its dropdown.
    RefreshCache();

    _trayIcon = new NotifyIcon { Text = "Speckle Desktop Services", ContextMenuStrip = _trayMenu, Visible = true };
    var assembly = Assembly.GetExecutingAssembly();

    // If the embedded resource is not found, the stream is null and the tray icon is left with no
    // Icon assigned.
    using (Stream? iconStream = assembly.GetManifestResourceStream("Speckle.Desktop.Services.Assets.icon.ico"))
    {
      if (iconStream != null)
      {
        var icon = new Icon(iconStream);
        _trayIcon.Icon = icon;
      }
    }
  }

  private void OnCheckUpdateEnabled(object? sender, EventArgs e)
  {
    // Settings are reloaded instead of reusing the constructor snapshot, so only Enabled changes
    // and the other stored values are kept.
    var settings = _settingsManager.Load();
    settings.Enabled = _toggleItem.Checked;

    _settingsManager.Save(settings);
  }

  /// <summary>
  /// async void because it is an event handler, so a failed check is logged and shown here.
  /// </summary>
  private async void OnCheckUpdates(object? sender, EventArgs e)
  {
    try
    {
      var result = await _serviceProvider.CheckForUpdates();
      // A false result means the check found no newer version, so the user is told instead of
      // seeing nothing.
      if (!result)
      {
        Messages.Show($"No updates found for version: {Application.ProductVersion}");
      }
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Could not check for updates");
      Messages.Show($"Could not check for updates: {ex.Message}");
    }
  }

  private void OnAbout(object? sender, EventArgs e)
  {
    // Both buttons close the dialog when clicked, so ShowDialog returns whichever one was pressed.
    TaskDialogButton okButton = new("OK", true, true);
    TaskDialogButton copyButton = new("Copy", true, true);

    StringBuilder builder = new();
    _operations.AppendBuildAbout(builder);
    var aboutText = builder.ToString();
    TaskDialogPage page =
      new()
      {
        Caption = $"About Speckle Desktop Services {DesktopApplication.ProductVersion}",
        Heading = "Speckle Installation Information",
        Text = aboutText,
        Icon = TaskDialogIcon.Information,
        Buttons = { copyButton, okButton },
        DefaultButton = okButton,
        Footnote = "Click 'copy' to copy to clipboard for usage in the forums or an email."
      };

    TaskDialogButton result = TaskDialog.ShowDialog(page, TaskDialogStartupLocation.CenterScreen);
    // The returned button is matched by reference against copyButton, and the exact text that was
    // displayed is what gets copied.
    if (result == copyButton)
    {
      Clipboard.SetText(aboutText);
    }
  }

  private void RefreshCache()
  {
    // Clearing first stops repeated refreshes from stacking duplicate size labels and Clear Cache
    // entries.
    _cacheItem.DropDownItems.Clear();
    // This entry only displays the size string and has no click handler.
    _cacheItem.DropDownItems.Add(new ToolStripMenuItem(_operations.GetCacheSizeString()));
    _cacheItem.DropDownItems.Add(new ToolStripSeparator());

    _cacheItem.DropDownItems.Add("Clear Cache", null, ClearCache);
  }

  private void ClearCache(object? sender, EventArgs e)
  {
    try
    {
      _operations.ClearCache();
      // The refresh runs only if clearing succeeds. On failure the error is logged but the user
      // sees no message and the old size stays shown.
      RefreshCache();
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Error while clearing cache.");
    }
  }

  private IServiceProvider GetServiceProvider() =>
    _serviceProvider ?? throw new InvalidOperationException("Service provider is not initialized.");

  private void OnOpenAppLogs(object? sender, EventArgs e) => _operations.OpenDesktopAppLogs();

  private void OnOpenUpdateLocation(object? sender, EventArgs e) => _operations.OpenUpdaterLogs();

  private void OnOpenHostAppLogs(object? sender, EventArgs e) => _operations.OpenHostAppLogsFolder();

  private void OnExitClicked(object? sender, EventArgs e)
  {
    // The icon is hidden before Application.Exit so it is removed from the tray before the message
    // loop ends.
    _trayIcon.Visible = false;
    Application.Exit();
  }

  public void Dispose()
  {
    _toggleItem.Dispose();
    _trayIcon.Dispose();
    _trayMenu.Dispose();
  }
}
