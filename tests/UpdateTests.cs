/*
 * Runs the update flow against the feed served by the host fixture. The flow checks a channel,
 * compares versions, extracts the package into a version folder, writes the updater script, starts
 * the updater and exits. A new instance is made for each test. Its field initializers save the
 * current settings and then empty the update folder, in that order, and Dispose restores the
 * settings. Each test builds its own provider with Services, which saves the Enabled and Channel
 * settings the test needs. A test then asserts on what the Recorder captured, not on real
 * processes.
 */
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Speckle.Desktop.Services.UI;
using Speckle.Desktop.Services.Updates;
using Speckle.Desktop.Services.Updates.Framework;
using Speckle.Desktop.Services.Utils;

namespace DesktopServices.Tests;

/// <summary>The update services as AddUpdateServices registers them, on the stand-in feed (2.9.0, 3.1.0, 3.2.0-beta.1),
/// with a recording IProcessEx and IInnoSetupExecutor so that nothing is started and the test run does not exit.</summary>
[Collection("host")]
public sealed class UpdateTests(HostFixture host) : IDisposable
{
  private readonly string? _savedSettings = File.Exists(Consts.SettingsFile) ? File.ReadAllText(Consts.SettingsFile) : null;
  private readonly Recorder _recorder = new();
  /// <summary>
  /// The bool only lets Clear run during construction, after _savedSettings has been read.
  /// </summary>
  private readonly bool _cleared = Clear(host);

  private static readonly SpeckleVersion s_version = SpeckleVersion.Parse("3.1.0");
  private static readonly string s_folder = Path.Combine(Consts.DesktopUpdateFolder, "3.1.0");
  private static readonly string s_updater = Path.Combine(Consts.DesktopUpdateFolder, "Speckle.Updater.cmd");

  [Fact]
  public async Task Disabled_update_finds_nothing_and_says_so()
  {
    using var services = Services(enabled: false);
    // The null-forgiving operator is there because the call's return type is nullable. A false
    // result means no update was prepared.
    Assert.False(await services.CheckForUpdates()!);
    Assert.Contains("Updating is not enabled...", _recorder.Lines);
  }

  [Fact]
  public async Task Enabled_without_a_version_on_the_channel_finds_nothing()
  {
    // The feed has no version on the "alpha" channel, so nothing is found and nothing is opened.
    using var services = Services(enabled: true, channel: "alpha");
    Assert.False(await services.CheckForUpdates()!);
    Assert.Contains("Updating updates not found...", _recorder.Lines);
    Assert.Empty(_recorder.Opened);
  }

  [Fact]
  public async Task Newer_version_is_prepared_and_the_updater_started_before_exit()
  {
    Directory.CreateDirectory(Consts.DesktopUpdateFolder);
    // A 10000-character file is written first. After the update its length must equal the embedded
    // updater resource, which proves that the file is overwritten and not reused.
    File.WriteAllText(s_updater, new string('x', 10000));
    using var services = Services(enabled: true);
    Assert.True(await services.CheckForUpdates()!);

    // The package text is the "package" that Clear wrote. The slug and the 3.1.0 folder show which
    // version was extracted and where.
    Assert.Equal(("desktop-services", "package", s_folder), Assert.Single(_recorder.Extracted));
    // Checks that no file named after the version folder with ".exe" is left in the update folder.
    Assert.False(File.Exists(s_folder + ".exe"));
    using var updater = typeof(UpdateProcess).Assembly.GetManifestResourceStream("Speckle.Desktop.Services.Updater.cmd")!;
    Assert.Equal(updater.Length, new FileInfo(s_updater).Length);
    var (path, arguments) = Assert.Single(_recorder.Opened);
    // The arguments are quoted, so splitting on '"' puts the values at odd indexes. For example,
    // "\"a\" \"b\"" splits into "", "a", " ", "b", "", so the values sit at 1, 3, 5 and 7.
    var parts = arguments.Split('"');
    // The updater gets the running assembly's path, the prepared folder and "True", in that order.
    Assert.Equal([s_updater, Consts.AssemblyMetadata.FilePath, s_folder, "True"], [path, parts[1], parts[3], parts[5]]);
    // The fourth value is base64 of UTF-8 text that ends with this process's command line.
    Assert.EndsWith(Encoding.UTF8.GetString(Convert.FromBase64String(parts[7])), Environment.CommandLine);
    Assert.True(_recorder.Exited);
  }

  [Fact]
  public async Task Background_service_prepares_the_newer_version_and_starts_the_updater_at_start()
  {
    using var services = Services(enabled: true);
    // ActivatorUtilities builds the background service from the services in this provider.
    using var service = ActivatorUtilities.CreateInstance<UpdateBackgroundService>(services);
    await service.StartAsync(CancellationToken.None);
    // The service works in the background, so the test polls for the recorded exit for up to about
    // 10 seconds before stopping it.
    for (var i = 0; i < 100 && !_recorder.Exited; i++)
    {
      await Task.Delay(100);
    }
    await service.StopAsync(CancellationToken.None);

    Assert.Equal(s_folder, Assert.Single(_recorder.Extracted).Folder);
    Assert.Equal(s_updater, Assert.Single(_recorder.Opened).Path);
    Assert.True(_recorder.Exited);
  }

  [Fact]
  public async Task Background_service_logs_a_failed_check_and_keeps_running()
  {
    // The feed url points somewhere the check cannot reach, so every check fails.
    using var services = Services(enabled: true, feedUrl: "http://127.0.0.1:1/feed/");
    using var service = ActivatorUtilities.CreateInstance<UpdateBackgroundService>(services);
    await service.StartAsync(CancellationToken.None);
    // The loop stops when the log line appears or when the background task ends. The assertion
    // below tells these two cases apart.
    for (var i = 0; i < 100 && !service.ExecuteTask!.IsCompleted && !_recorder.Lines.Contains("Could not check for updates"); i++)
    {
      await Task.Delay(100);
    }

    // The task is still running, so the failed check was logged and did not end the service.
    Assert.False(service.ExecuteTask!.IsCompleted);
    Assert.Contains("Could not check for updates", _recorder.Lines);
    await service.StopAsync(CancellationToken.None);
  }

  /// <summary>
  /// "Beta" in upper case still matches the beta version, so channel names are matched without
  /// regard to case. LastVersion must be the last entry of Versions.
  /// </summary>
  [Theory]
  [InlineData("stable", "2.9.0 3.1.0")]
  [InlineData("Beta", "3.2.0-beta.1")]
  public async Task Check_keeps_the_versions_of_the_channel(string channel, string versions)
  {
    using var services = Services(enabled: true);
    var result = await services.GetRequiredService<IFileManager>().CheckForUpdatesAsync("desktop-services", channel);
    Assert.Equal(versions, string.Join(' ', result.Versions));
    Assert.Equal(result.Versions.LastOrDefault(), result.LastVersion);
  }

  [Theory]
  [InlineData("3.0.0", true)]
  [InlineData("3.1.0", false)]
  [InlineData(null, false)]
  public async Task Connector_updates_only_when_the_feed_is_newer_than_its_registry_version(string? installed, bool canUpdate)
  {
    // Copying the desktop-services feed to rhino.json gives the "rhino" slug the same versions.
    // The newest stable one is 3.1.0.
    var feed = Path.Combine(host.DataFolder, "feed");
    File.Copy(Path.Combine(feed, "desktop-services.json"), Path.Combine(feed, "rhino.json"), true);
    // The finder reports the installed version. 3.0.0 is older than 3.1.0, so an update is
    // possible. 3.1.0 is equal, and null means no installed version; neither case can update.
    using var services = Services(enabled: true, registryFinder: new Installed(installed));
    var result = await services.GetRequiredService<IFileManager>().CheckForUpdatesAsync("rhino", "stable");
    Assert.Equal(canUpdate, result.CanUpdate);
  }

  [Fact]
  public async Task Prepared_version_is_not_prepared_again()
  {
    using var services = Services(enabled: true);
    var checker = services.GetRequiredService<IUpdateChecker>();
    await checker.CheckForUpdatesAsync("desktop-services", "stable");
    // The first prepare extracts 3.1.0. The second is still true but records no further
    // extraction, and it logs that the version was already prepared.
    Assert.True(await checker.PrepareUpdateAsync("desktop-services", s_version));

    Assert.True(await services.GetRequiredService<IUpdateChecker>().PrepareUpdateAsync("desktop-services", s_version));
    Assert.Single(_recorder.Extracted);
    Assert.Contains("Already prepared... 3.1.0", _recorder.Lines);
  }

  [Fact]
  public async Task Lock_held_by_another_instance_stops_the_prepare()
  {
    // Another lock manager takes the lock first, so this instance cannot acquire it while `other`
    // is alive.
    using var other = new LockFileManager(NullLogger<LockFileManager>.Instance);
    other.EnsureLockFileAcquired();
    using var services = Services(enabled: true);
    Assert.False(await services.CheckForUpdates()!);
    Assert.Contains("Could not prepare updates...", _recorder.Lines);
    // The version folder is never created when the lock cannot be taken. Called directly on
    // IFileManager, prepare throws LockFileNotAcquiredException instead of returning false.
    Assert.False(Directory.Exists(s_folder));
    await Assert.ThrowsAsync<LockFileNotAcquiredException>(() => services.GetRequiredService<IFileManager>().PrepareUpdateAsync("desktop-services", s_version));
  }

  private ServiceProvider Services(bool enabled, string? channel = null, IRegistryFinder? registryFinder = null, string? feedUrl = null)
  {
    // The recorder is added as a logging provider, so every logger the update services use writes
    // into _recorder.Lines.
    var services = new ServiceCollection().AddUpdateServices().AddLogging(b => b.AddProvider(_recorder));
    // By default the feed is served under the host fixture's server url.
    var feed = new Dictionary<string, string?> { ["Updates:FeedUrl"] = feedUrl ?? $"{host.ServerUrl}feed/" };
    services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(feed).Build());
    services.AddSingleton<IProcessEx>(_recorder);
    services.AddSingleton<IInnoSetupExecutor>(_recorder);
    if (registryFinder is not null)
    {
      // Registered after AddUpdateServices, so this finder is the one resolved for
      // IRegistryFinder.
      services.AddSingleton(registryFinder);
    }
    var provider = services.BuildServiceProvider();
    // Channel may be null here, which leaves it to the settings' default.
    provider.GetRequiredService<ISettingsManager>().Save(new Settings { Enabled = enabled, Channel = channel });
    return provider;
  }

  /// <summary>Empties the update folder and puts the feed's package on the stand-in server.</summary>
  private static bool Clear(HostFixture host)
  {
    // Removes the update folder, including prepared versions and the updater script from earlier
    // tests.
    if (Directory.Exists(Consts.DesktopUpdateFolder))
    {
      Directory.Delete(Consts.DesktopUpdateFolder, true);
    }
    var packages = Directory.CreateDirectory(Path.Combine(host.DataFolder, "feed", "packages")).FullName;
    // The package file's text is what ExtractPackageAsync records, so a test can tell which file
    // was extracted.
    File.WriteAllText(Path.Combine(packages, "Setup.StandIn.exe"), "package");
    return true;
  }

  public void Dispose()
  {
    // If there were no settings before the test, the file it wrote is deleted. Otherwise the saved
    // text is written back.
    if (_savedSettings is null)
    {
      File.Delete(Consts.SettingsFile);
    }
    else
    {
      File.WriteAllText(Consts.SettingsFile, _savedSettings);
    }
  }

  private sealed class Installed(string? version) : IRegistryFinder
  {
    /// <summary>
    /// An empty list is returned for the installed apps. Only the version lookup by slug is used by
    /// these tests.
    /// </summary>
    public IReadOnlyList<SpeckleLocalVersion> GetInstalledSpeckleApps() => [];

    /// <summary>
    /// A null version is returned as null! to the caller.
    /// </summary>
    public SpeckleVersion GetCurrentVersionForSlug(Slug slug) => version is null ? null! : SpeckleVersion.Parse(version);
  }

  /// <summary>Records log lines, opened paths, the exit and package extractions.</summary>
  internal sealed class Recorder : ILoggerProvider, ILogger, IProcessEx, IInnoSetupExecutor
  {
    public List<string> Lines { get; } = [];
    public List<(string Path, string Arguments)> Opened { get; } = [];
    public List<(string Slug, string Package, string Folder)> Extracted { get; } = [];
    public bool Exited { get; private set; }

    /// <summary>
    /// All logger categories share this one instance, so every line lands in one list.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => this;

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
      // The lock is taken because the background service can log from another thread while the
      // test thread is logging too.
      lock (Lines)
      {
        Lines.Add(formatter(state, exception));
      }
    }

    public void Exit() => Exited = true;

    /// <summary>
    /// Opening without arguments records an empty string, so Opened has the same shape for both
    /// overloads.
    /// </summary>
    public void Open(string path) => Opened.Add((path, ""));

    public void Open(string path, string arguments, string verb) => Opened.Add((path, arguments));

    public Task ExtractPackageAsync(string slug, string sourceFilePath, string destDirPath, IProgress<double>? progress, CancellationToken cancellationToken)
    {
      // Records the package's text instead of extracting it.
      Extracted.Add((slug, File.ReadAllText(sourceFilePath), destDirPath));
      return Task.CompletedTask;
    }

    public void Dispose() { }
  }
}
