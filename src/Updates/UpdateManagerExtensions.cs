/*
 * Registers the update services with the container and offers a helper that starts a self-update
 * through it. The transient services get a fresh instance on every resolve. Each UpdateProcess
 * therefore gets its own UpdateChecker, and that checker gets its own FileManager, so a prepared
 * version is not carried over between runs.
 */
using Microsoft.Extensions.DependencyInjection;
using Speckle.Desktop.Services.UI;
using Speckle.Desktop.Services.Updates.Framework;
using Speckle.Desktop.Services.Utils;

namespace Speckle.Desktop.Services.Updates;

public static class UpdateManagerExtensions
{
  /// <summary>
  /// A null provider gives a completed false task. An unregistered IUpdateProcess makes
  /// GetRequiredService throw.
  /// </summary>
  public static Task<bool>? CheckForUpdates(this IServiceProvider? serviceProvider)
  {
    var updateProcess = serviceProvider?.GetRequiredService<IUpdateProcess>();
    // With restart set, a successful self-update ends up exiting this process through
    // UpdateProcess.
    const bool RESTART = true;
    return updateProcess?.CheckForSelfUpdates(RESTART) ?? Task.FromResult(false);
  }

  public static IServiceCollection AddUpdateServices(this IServiceCollection services)
  {
    services.AddSingleton<ISettingsManager, SettingsManager>();
    services.AddSingleton<IUIOperations, UIOperations>();
    services.AddSingleton<IFileEx, FileEx>();
    services.AddSingleton<IDirectoryEx, DirectoryEx>();
    services.AddSingleton<IProcessEx, ProcessEx>();
    services.AddSingleton<IManifestResource, ManifestResource>();
    services.AddSingleton<IRegistryFinder, RegistryFinder>();
    services.AddSingleton<IVersionDetermination, VersionDetermination>();
    services.AddTransient<ILockFileManager, LockFileManager>();
    services.AddTransient<IUpdateChecker, UpdateChecker>();
    services.AddTransient<IFileManager, FileManager>();
    services.AddSingleton<IFeedResolver, FeedResolver>();
    services.AddSingleton<IInnoSetupExecutor, InnoSetupExecutor>();
    services.AddTransient<IUpdateProcess, UpdateProcess>();
    return services;
  }
}
