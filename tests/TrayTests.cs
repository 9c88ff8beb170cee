/*
 * Tests the tray's services, resolved from the shared host fixture: saving settings, the about
 * text, the model cache size, and opening the log folders. Each test reads and writes real files
 * under the app's folders, so it deletes or restores what it changes. The collection attribute
 * keeps these tests from running in parallel with the other host tests that use the same files.
 */
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Speckle.Desktop.Services;
using Speckle.Desktop.Services.UI;
using Speckle.Desktop.Services.Updates;
using Speckle.Desktop.Services.Utils;
using Speckle.Sdk;
using Speckle.Sdk.Caching;
using Speckle.Sdk.Credentials;

namespace DesktopServices.Tests;

[Collection("host")]
public class TrayTests(HostFixture host)
{
  [Fact]
  public void Update_toggle_saves_enabled_and_keeps_the_other_values()
  {
    var settings = host.Services.GetRequiredService<ISettingsManager>();
    // Enabled is left at its default here. The load, change and save round trip below must then
    // change only Enabled and keep Interval 5 and Channel "beta".
    settings.Save(new Settings { Interval = 5, Channel = "beta" });
    var loaded = settings.Load();
    loaded.Enabled = true;
    settings.Save(loaded);

    var saved = settings.Load();
    Assert.True(settings.IsEnabled());
    Assert.Equal((5, "beta"), (saved.Interval, settings.GetChannel()));

    // Text that is not JSON makes Load fall back to the defaults asserted next: a 60 interval,
    // updating disabled and the "stable" channel.
    File.WriteAllText(Consts.SettingsFile, "not json");
    Assert.Equal((60, false, "stable"), (settings.Load().Interval, settings.IsEnabled(), settings.GetChannel()));
    // Removing the file lets later tests start with no saved settings.
    File.Delete(Consts.SettingsFile);
  }

  [Fact]
  public void About_shows_the_version_and_the_default_account_or_none()
  {
    var operations = host.Services.GetRequiredService<IUIOperations>();
    var accountsFile = SpecklePathProvider.AccountsFilePath;
    // The user's accounts file is kept in memory so that the test can start with no accounts and
    // write the file back in the finally block.
    var saved = File.Exists(accountsFile) ? File.ReadAllText(accountsFile) : null;
    if (saved is not null)
    {
      File.Delete(accountsFile);
    }
    try
    {
      var without = new StringBuilder();
      operations.AppendBuildAbout(without);
      Assert.StartsWith("Current Desktop Version: ", without.ToString());
      Assert.Contains("No account information found.", without.ToString());

      var account = new Account { serverInfo = new() { url = "http://127.0.0.1:1" }, userInfo = new() { email = "ada@example.com" } };
      host.Services.GetRequiredService<IAccountManager>().SaveAccount(account);
      var with = new StringBuilder();
      operations.AppendBuildAbout(with);
      // The three lines are joined with Environment.NewLine. The last one is the hashed email of
      // the saved account.
      Assert.Contains($"Url: http://127.0.0.1:1{Environment.NewLine}User email: ada@example.com{Environment.NewLine}Mixpanel id: {account.GetHashedEmail()}", with.ToString());
      Assert.DoesNotContain("No account information found.", with.ToString());
    }
    finally
    {
      // The accounts file this test wrote is always removed, and any earlier content is written
      // back.
      File.Delete(accountsFile);
      if (saved is not null)
      {
        File.WriteAllText(accountsFile, saved);
      }
    }
  }

  [Fact]
  public void Model_cache_size_grows_with_cached_files_and_clears_to_zero()
  {
    var operations = host.Services.GetRequiredService<IUIOperations>();
    // Clearing first gives a known starting size of "0 B".
    operations.ClearCache();
    Assert.Equal("Size: 0 B", operations.GetCacheSizeString());

    Directory.CreateDirectory(SpecklePathProvider.ModelCacheFolderPath);
    File.WriteAllBytes(Path.Combine(SpecklePathProvider.ModelCacheFolderPath, "cache.db"), new byte[1536]);
    // 1536 bytes divided by 1024 is 1.5, so F2 gives "1.50 KB". The expected text is formatted
    // with the same culture as the code under test, so the assertion holds whatever the decimal
    // separator is.
    Assert.Equal($"Size: {1.5:F2} KB", operations.GetCacheSizeString());

    operations.ClearCache();
    Assert.Equal("Size: 0 B", operations.GetCacheSizeString());
  }

  [Fact]
  public async Task Log_items_open_their_folders_made_when_missing_and_the_program_logs_into_its_folder()
  {
    // Deleting these folders lets the test show that the open calls create a folder when it is
    // missing.
    foreach (var folder in new[] { Consts.DesktopUpdateFolder, Consts.HostAppLogFileFolder }.Where(Directory.Exists))
    {
      Directory.Delete(folder, true);
    }
    var opened = new UpdateTests.Recorder();
    // A separate provider is built so that the recorder takes the place of IProcessEx. Nothing is
    // actually opened, and each opened path is kept in order.
    using var services = new ServiceCollection()
      .AddUpdateServices()
      .AddLogging()
      .AddSingleton<IProcessEx>(opened)
      .AddSingleton(host.Services.GetRequiredService<IAccountManager>())
      .AddSingleton(host.Services.GetRequiredService<IModelCacheManager>())
      .BuildServiceProvider();
    var operations = services.GetRequiredService<IUIOperations>();

    operations.OpenDesktopAppLogs();
    operations.OpenUpdaterLogs();
    operations.OpenHostAppLogsFolder();

    var paths = opened.Opened.Select(o => o.Path).ToList();
    Assert.Equal([Consts.LogFileFolder, Consts.DesktopUpdateFolder, Consts.HostAppLogFileFolder], paths);
    Assert.All(paths, path => Assert.True(Directory.Exists(path)));

    var line = "log line " + Guid.NewGuid();
    // The file logger may write later than this call, so the loop below polls up to 100 times at
    // 100 ms, about 10 seconds.
    host.Services.GetRequiredService<ILogger<DesktopWebHost>>().LogInformation("{Line}", line);
    for (var i = 0; i < 100 && !Logged(line); i++)
    {
      await Task.Delay(100);
    }
    Assert.True(Logged(line));
  }

  /// <summary>
  /// FileShare.ReadWrite lets the test read a log file that the logger still holds open for
  /// writing.
  /// </summary>
  private static bool Logged(string line) =>
    Directory.GetFiles(Consts.LogFileFolder).Any(file =>
    {
      using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
      return reader.ReadToEnd().Contains(line);
    });
}
