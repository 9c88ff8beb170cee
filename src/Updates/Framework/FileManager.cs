/*
 * Drives self-updating on disk: it checks a feed for newer versions, downloads and extracts a
 * package into the update folder, and starts an external updater script that replaces the program.
 * A caller checks for updates, prepares a version and then launches the updater. Preparing and
 * launching both require the lock file and fail once an updater is running. The package file and
 * the extracted folder are both named after the normalized version, and IsUpdatePrepared tells the
 * two stages apart by which of them exists.
 */
using Microsoft.Extensions.Logging;
using Speckle.Desktop.Services.Updates.Framework.Utils;
using Speckle.Desktop.Services.Updates.Framework.Utils.Extensions;
using Speckle.Desktop.Services.Utils;

namespace Speckle.Desktop.Services.Updates.Framework;

/// <summary>
/// Disposing an implementation releases its hold on the update lock.
/// </summary>
public interface IFileManager : IDisposable
{
  AssemblyMetadata Updatee { get; }

  Task<CheckForUpdatesResult> CheckForUpdatesAsync(string slug, string channel);

  Task UpdateUpdaterAsync();

  bool IsUpdatePrepared(SpeckleVersion version);

  Task PrepareUpdateAsync(string slug, SpeckleVersion version);

  void LaunchUpdater(SpeckleVersion version, bool restart, string restartArguments);
}

/// <summary>
/// Keeps each version's package, its extracted folder and the updater in Consts.DesktopUpdateFolder.
/// </summary>
public sealed class FileManager : IFileManager
{
  /// <summary>
  /// Name of the embedded updater script that UpdateUpdaterAsync copies out.
  /// </summary>
  private const string UPDATER_RESOURCE_NAME = "Speckle.Desktop.Services.Updater.cmd";

  private readonly ILockFileManager _lockFileManager;
  private readonly IFeedResolver _feedResolver;
  private readonly IInnoSetupExecutor _innoSetupExecutor;
  private readonly IVersionDetermination _versionDetermination;
  private readonly IRegistryFinder _registryFinder;
  private readonly IDirectoryEx _directoryEx;
  private readonly IFileEx _fileEx;
  private readonly IManifestResource _manifestResource;
  private readonly IProcessEx _processEx;
  private readonly ILogger<FileManager> _logger;
  private readonly string _updaterFilePath = Path.Combine(Consts.DesktopUpdateFolder, "Speckle.Updater.cmd");
  /// <summary>
  /// Set once this instance starts the updater and never reset, so one instance launches the
  /// updater at most once.
  /// </summary>
  private bool _isUpdaterLaunched;

  public FileManager(
    ILockFileManager lockFileManager,
    IFeedResolver feedResolver,
    IInnoSetupExecutor innoSetupExecutor,
    IVersionDetermination versionDetermination,
    IRegistryFinder registryFinder,
    IDirectoryEx directoryEx,
    IFileEx fileEx,
    IManifestResource manifestResource,
    IProcessEx processEx,
    ILogger<FileManager> logger
  )
  {
    _lockFileManager = lockFileManager;
    _feedResolver = feedResolver;
    _innoSetupExecutor = innoSetupExecutor;
    _versionDetermination = versionDetermination;
    _registryFinder = registryFinder;
    _directoryEx = directoryEx;
    _fileEx = fileEx;
    _manifestResource = manifestResource;
    _processEx = processEx;
    _logger = logger;
  }

  public AssemblyMetadata Updatee => Consts.AssemblyMetadata;

  /// <summary>
  /// The newest version on the channel can update when it is newer than the installed one; a slug that is
  /// not installed cannot.
  /// </summary>
  public async Task<CheckForUpdatesResult> CheckForUpdatesAsync(string slug, string channel)
  {
    // The requested channel and each version's pre-release label both go through DecodeChannel
    // before they are compared.
    var decodedChannel = _versionDetermination.DecodeChannel(channel);
    var versions = (await _feedResolver.GetPackageVersionsAsync(slug, CancellationToken.None))
      .Where(v => _versionDetermination.DecodeChannel(v.Channel) == decodedChannel)
      .Order()
      .ToList();
    // Versions are sorted ascending, so the last is the newest; a channel with no versions gives
    // null and no update.
    var lastVersion = versions.LastOrDefault();
    var currentVersion = GetCurrentVersion(slug);
    // A newest version of 3.2.0 over an installed 3.1.0 can update; equal versions cannot.
    var canUpdate = lastVersion is not null && currentVersion is not null && lastVersion.CompareTo(currentVersion) > 0;
    return new CheckForUpdatesResult(versions, lastVersion, canUpdate);
  }

  private SpeckleVersion? GetCurrentVersion(string slug)
  {
    // The program's own slug uses the running version, other known slugs read the installed
    // version through the registry finder, and unknown slugs give null.
    var knownSlug = KnownSlugs.FromString(slug);
    if (knownSlug == KnownSlugs.SELF_SLUG)
    {
      return Updatee.Version;
    }
    return knownSlug is null ? null : _registryFinder.GetCurrentVersionForSlug(knownSlug);
  }

  /// <summary>
  /// Copies the embedded updater script into the update folder, where LaunchUpdater runs it.
  /// </summary>
  public Task UpdateUpdaterAsync() =>
    _manifestResource.ExtractManifestResourceAsync(typeof(FileManager).Assembly, UPDATER_RESOURCE_NAME, _updaterFilePath);

  /// <summary>
  /// The package file is deleted last, so a folder without it is completely extracted.
  /// </summary>
  public bool IsUpdatePrepared(SpeckleVersion version) =>
    Directory.Exists(GetPackageContentDirPath(version)) && !File.Exists(GetPackageFilePath(version));

  public async Task PrepareUpdateAsync(string slug, SpeckleVersion version)
  {
    // Both checks run before any file is touched, so nothing is written without the lock or while
    // an updater is running.
    _lockFileManager.EnsureLockFileAcquired();
    EnsureUpdaterNotLaunched();

    var packageFilePath = GetPackageFilePath(version);
    var packageContentDirPath = GetPackageContentDirPath(version);
    // Download and extraction report into one progress, weighted 0.9 and 0.1.
    var progress = new ProgressMixer(new Progress<double>(p => _logger.LogDebug("Preparing {Version}: {Progress:P0}", version, p)));

    await _feedResolver.DownloadPackageAsync(version, packageFilePath, progress.Split(0.9));
    // The content folder exists from here on, but IsUpdatePrepared stays false until the package
    // file is deleted below.
    _directoryEx.Reset(packageContentDirPath);
    await _innoSetupExecutor.ExtractPackageAsync(slug, packageFilePath, packageContentDirPath, progress.Split(0.1));
    // If extraction throws, the package file stays and the version still counts as unprepared.
    File.Delete(packageFilePath);
  }

  /// <summary>
  /// The updater gets the program's path, the prepared folder, whether to restart and the restart
  /// arguments in base64 (this run's own when none are given).
  /// </summary>
  public void LaunchUpdater(SpeckleVersion version, bool restart, string restartArguments)
  {
    _lockFileManager.EnsureLockFileAcquired();
    EnsureUpdaterNotLaunched();
    if (!IsUpdatePrepared(version))
    {
      throw new UpdateNotPreparedException(version);
    }

    // Empty restart arguments fall back to this run's command line without the executable.
    var arguments = string.IsNullOrEmpty(restartArguments) ? EnvironmentEx.GetCommandLineWithoutExecutable() : restartArguments;
    // Each argument is wrapped in double quotes; base64 keeps quotes and spaces in the restart
    // arguments from breaking the command line.
    var updaterArguments = string.Join(
      " ",
      new[] { Updatee.FilePath, GetPackageContentDirPath(version), restart.ToString(), arguments.GetBytes().ToBase64() }.Select(a => $"\"{a}\"")
    );
    // The updater replaces the program's files, so it asks for administrator rights when it can't write them.
    var verb = _directoryEx.CheckWriteAccess(Path.GetDirectoryName(Updatee.FilePath)!) ? "open" : "runas";

    _logger.LogInformation("Starting updater {Path} {Arguments} ({Verb})", _updaterFilePath, updaterArguments, verb);
    _processEx.Open(_updaterFilePath, updaterArguments, verb);
    // Set only after Open returns, so a start that throws leaves later attempts possible.
    _isUpdaterLaunched = true;
  }

  /// <summary>
  /// A running updater keeps its file from being written, whichever instance started it.
  /// </summary>
  private void EnsureUpdaterNotLaunched()
  {
    // An updater file that does not exist yet never blocks.
    if (_isUpdaterLaunched || (File.Exists(_updaterFilePath) && !_fileEx.CheckWriteAccess(_updaterFilePath)))
    {
      throw new UpdaterAlreadyLaunchedException();
    }
  }

  /// <summary>
  /// The package is saved as {version}.exe beside its folder {version}, for example 3.1.0.exe and
  /// 3.1.0.
  /// </summary>
  private static string GetPackageFilePath(SpeckleVersion version) => Path.Combine(Consts.DesktopUpdateFolder, $"{version}.exe");

  private static string GetPackageContentDirPath(SpeckleVersion version) => Path.Combine(Consts.DesktopUpdateFolder, version.ToString());

  /// <summary>
  /// Disposing releases the lock file manager, which ends this instance's hold on updates.
  /// </summary>
  public void Dispose() => _lockFileManager.Dispose();
}
