using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Speckle.Desktop.Services.UI;
using Speckle.Desktop.Services.Updates;
using Speckle.Desktop.Services.Utils;
using Speckle.Sdk;
using Speckle.Sdk.Credentials;

namespace DesktopServices.Tests;

[Collection("host")]
public class TrayTests(HostFixture host)
{
  [Fact]
  public void Update_toggle_saves_enabled_and_keeps_the_other_values()
  {
    var settings = host.Services.GetRequiredService<ISettingsManager>();
    settings.Save(new Settings { Interval = 5, Channel = "beta" });
    var loaded = settings.Load();
    loaded.Enabled = true;
    settings.Save(loaded);

    var saved = settings.Load();
    Assert.True(settings.IsEnabled());
    Assert.Equal((5, "beta"), (saved.Interval, settings.GetChannel()));

    File.WriteAllText(Consts.SettingsFile, "not json");
    Assert.Equal((60, false, "stable"), (settings.Load().Interval, settings.IsEnabled(), settings.GetChannel()));
    File.Delete(Consts.SettingsFile);
  }

  [Fact]
  public void About_shows_the_version_and_the_default_account_or_none()
  {
    var operations = host.Services.GetRequiredService<IUIOperations>();
    var accountsFile = SpecklePathProvider.AccountsFilePath;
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
      Assert.Contains($"Url: http://127.0.0.1:1{Environment.NewLine}User email: ada@example.com{Environment.NewLine}Mixpanel id: {account.GetHashedEmail()}", with.ToString());
      Assert.DoesNotContain("No account information found.", with.ToString());
    }
    finally
    {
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
    operations.ClearCache();
    Assert.Equal("Size: 0 B", operations.GetCacheSizeString());

    Directory.CreateDirectory(SpecklePathProvider.ModelCacheFolderPath);
    File.WriteAllBytes(Path.Combine(SpecklePathProvider.ModelCacheFolderPath, "cache.db"), new byte[1536]);
    Assert.Equal($"Size: {1.5:F2} KB", operations.GetCacheSizeString());

    operations.ClearCache();
    Assert.Equal("Size: 0 B", operations.GetCacheSizeString());
  }
}

public class SpeckleVersionTests
{
  [Fact]
  public void Parses_nuget_versions_orders_them_and_reads_the_channel()
  {
    Assert.False(SpeckleVersion.TryParse("not-a-version", out _));
    Assert.True(SpeckleVersion.TryParse("3.1.0-beta.2", out var beta));
    Assert.Equal("beta", beta.Channel);
    Assert.Equal("", SpeckleVersion.Parse("3.1.0").Channel);

    Assert.True(SpeckleVersion.Parse("3.1.0").CompareTo(beta) > 0);
    Assert.True(SpeckleVersion.Parse("3.0.10").CompareTo(SpeckleVersion.Parse("3.0.9")) > 0);
    Assert.Equal(SpeckleVersion.Parse("3.1.0"), SpeckleVersion.Parse("3.1.0+abc"));
    Assert.Equal("3.1.0-beta.2", beta.ToString());
  }
}
