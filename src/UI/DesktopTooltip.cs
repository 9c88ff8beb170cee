/*
 * Shows a system tray icon whose menu lets the user read installation details, turn periodic
 * update checks on or off, run a check at once, open log folders and quit. The constructor reads
 * saved settings once to label and pre-check the toggle item. Later toggles reload and save the
 * settings. The log actions look up their UI service from the injected provider at click time.
 * Dispose releases the toggle item, the tray icon and the menu.
 */
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Speckle.Desktop.Services.Updates;

namespace Speckle.Desktop.Services.UI;

public sealed class DesktopTooltip : IDisposable
{
  private readonly NotifyIcon _trayIcon;
  private readonly ContextMenuStrip _trayMenu;

  private readonly IServiceProvider _serviceProvider;
  private readonly ISettingsManager _settingsManager;
  private readonly ToolStripMenuItem _toggleItem;
  private readonly Speckle.Sdk.Credentials.IAccountManager _accountManager;
  private readonly IRegistryFinder _registryFinder;

  public DesktopTooltip(
    IServiceProvider serviceProvider,
    ISettingsManager settingsManager,
    Speckle.Sdk.Credentials.IAccountManager accountManager,
    IRegistryFinder registryFinder
  )
  {
    var settings = settingsManager.Load();

    _serviceProvider = serviceProvider;
    _settingsManager = settingsManager;
    _trayMenu = new ContextMenuStrip();
    _trayMenu.Items.Add("About", null, OnAbout);

    _accountManager = accountManager;
    _registryFinder = registryFinder;
    // The label is built only here, from the interval and channel loaded at construction, so it
    // does not change while the menu is open.
    _toggleItem = new ToolStripMenuItem($"Checking for updates every {settings.Interval} minutes (channel: {_settingsManager.GetChannel()})")
    {
      CheckOnClick = true,
      Checked = settings.Enabled
    };
    // The handler is attached after Checked is set in the initializer, so the starting value does
    // not trigger a save.
    _toggleItem.CheckedChanged += OnCheckUpdateEnabled;
    _trayMenu.Items.Add(_toggleItem);

    _trayMenu.Items.Add("Check for updates now", null, OnCheckUpdates);
    _trayMenu.Items.Add(new ToolStripSeparator());
    _trayMenu.Items.Add("Open Desktop Services logs", null, OnOpenAppLogs);
    _trayMenu.Items.Add("Open Speckle Connector logs", null, OnOpenHostAppLogs);
    _trayMenu.Items.Add("Open Speckle Updater logs", null, OnOpenUpdateLocation);

    _trayMenu.Items.Add(new ToolStripSeparator());
    _trayMenu.Items.Add("Exit", null, OnExitClicked);

    _trayIcon = new NotifyIcon()
    {
      Text = "Speckle Desktop Services",
      ContextMenuStrip = _trayMenu,
      Visible = true
    };

    var assembly = Assembly.GetExecutingAssembly();
    // If the embedded resource is absent the stream is null, and the tray icon gets no image.
    using var iconStream = assembly.GetManifestResourceStream("Speckle.Desktop.Services.Assets.icon.ico");

    if (iconStream is not null)
    {
      var icon = new Icon(iconStream);
      _trayIcon.Icon = icon;
    }
  }

  private void OnCheckUpdateEnabled(object? sender, EventArgs e)
  {
    // Settings are loaded again instead of reusing the constructor's copy, so the latest stored
    // values are saved with only Enabled changed.
    var settings = _settingsManager.Load();
    settings.Enabled = _toggleItem.Checked;
    _settingsManager.Save(settings);
  }

  private async void OnCheckUpdates(object? sender, EventArgs e)
  {
    // ConfigureAwait(true) resumes on the UI thread, so the message box is shown from the thread
    // that owns the tray. The message appears only when the check reports nothing found, or
    // tells why the check failed.
    try
    {
      if (!await _serviceProvider.CheckForUpdates().ConfigureAwait(true))
      {
        Messages.Show("No updates found for version: " + Application.ProductVersion);
      }
    }
    catch (Exception ex)
    {
      Messages.Show("Could not check for updates: " + ex.Message);
    }
  }

  private void OnAbout(object? sender, EventArgs e)
  {
    // Both buttons are enabled and close the dialog. ShowDialog returns the button that was
    // clicked, which is compared by reference below.
    TaskDialogButton ok = new("OK", true, true);
    TaskDialogButton copy = new("Copy", true, true);
    StringBuilder sb = new();
    var text = BuildAbout(sb);
    TaskDialogPage modalDialog =
      new()
      {
        Caption = "About Speckle Desktop Services " + Application.ProductVersion,
        Heading = "Speckle Installation Information",
        Text = text,
        Icon = TaskDialogIcon.Information,
        Buttons = { copy, ok },
        DefaultButton = ok,
        Footnote = "Click 'copy' to copy to clipboard for usage in the forums or an email."
      };

    var button = TaskDialog.ShowDialog(modalDialog);

    if (button == copy)
    {
      Clipboard.SetText(text);
    }
  }

  private string BuildAbout(StringBuilder sb)
  {
    sb.Append("Current Desktop Version: ").Append(Application.ProductVersion).AppendLine();

    sb.Append("Installed Speckle Apps:").AppendLine();

    // Apps are sorted by slug so the list keeps a stable order. Each line is a tab, the slug
    // value, two spaces and the version.
    foreach (var app in _registryFinder.GetInstalledSpeckleApps().OrderBy(x => x.Slug))
    {
      sb.Append('\t').Append(app.Slug.Value).Append("  ").Append(app.Version).AppendLine();
    }
    sb.AppendLine();

    var account = _accountManager.GetDefaultAccount();
    // The user section is left out when there is no default account. If server or user info is
    // null, AppendLine(null) writes only a newline, so the label stands with an empty value.
    if (account is not null)
    {
      sb.AppendLine("Current user Information:")
        .Append("Url: ").AppendLine(account.serverInfo?.url)
        .Append("User email: ").AppendLine(account.userInfo?.email)
        .Append("Mixpanel id: ").AppendLine(account.GetHashedEmail());
    }

    return sb.ToString();
  }

  /// <summary>
  /// A null provider raises InvalidOperationException with a message, not a NullReferenceException,
  /// inside the three log handlers below.
  /// </summary>
  private IServiceProvider GetServiceProvider() =>
    _serviceProvider ?? throw new InvalidOperationException("Service provider is not initialized.");

  private void OnOpenAppLogs(object? sender, EventArgs e) => GetServiceProvider().GetRequiredService<IUIOperations>().OpenDesktopAppLogs();

  private void OnOpenUpdateLocation(object? sender, EventArgs e) => GetServiceProvider().GetRequiredService<IUIOperations>().OpenUpdaterLogs();

  private void OnOpenHostAppLogs(object? sender, EventArgs e) => GetServiceProvider().GetRequiredService<IUIOperations>().OpenHostAppLogsFolder();

  private void OnExitClicked(object? sender, EventArgs e)
  {
    // The icon is hidden before the application exits, so it is taken out of the notification
    // area.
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
