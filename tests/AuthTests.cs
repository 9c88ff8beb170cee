using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Speckle.Desktop.Services.Accounts;
using Speckle.Sdk;
using Speckle.Sdk.Credentials;

namespace DesktopServices.Tests;

[Collection("host")]
public class AuthTests(HostFixture host)
{
  private IAccountManager Accounts => host.Services.GetRequiredService<IAccountManager>();

  /// <summary>
  /// Uri.ToString ends in "/", and the saved account's url is expected without it.
  /// </summary>
  private string ServerUrl => host.ServerUrl.ToString().TrimEnd('/');

  private async Task<HttpResponseMessage> CreateAccount(string accessCode)
  {
    await host.Client.GetStringAsync("/auth/challenge");
    return await host.Client.PostAsJsonAsync("/auth/account", new { accessCode, serverUrl = host.ServerUrl });
  }

  private Task<HttpResponseMessage> Exchange(string token, string projectId, params string[] scopes) =>
    host.Client.PostAsJsonAsync(
      $"/auth/token-exchange?serverUrl={Uri.EscapeDataString(ServerUrl)}",
      new { powerfulToken = token, scopes, projectId }
    );

  private async Task<string> ExchangedToken(string projectId)
  {
    var response = await Exchange("token-ada", projectId, "streams:read", "profile:read");
    response.EnsureSuccessStatusCode();
    return (await response.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["token"];
  }

  [Fact]
  public async Task Challenge_is_answered()
  {
    var challenge = await host.Client.GetStringAsync("/auth/challenge");
    Assert.NotEmpty(challenge);
  }

  [Fact]
  public async Task Account_from_access_code_is_saved_as_default()
  {
    // With no accounts file, no stored account is default, so SaveAccount is expected to make the
    // new one default.
    if (File.Exists(SpecklePathProvider.AccountsFilePath))
    {
      File.Delete(SpecklePathProvider.AccountsFilePath);
    }

    (await CreateAccount("code-ada")).EnsureSuccessStatusCode();

    var account = Assert.Single(Accounts.GetAccounts());
    Assert.True(account.isDefault);
    Assert.Equal(ServerUrl, account.serverInfo.url);
    Assert.All(new[] { account.token, account.refreshToken, account.userInfo.email, account.serverInfo.name }, v => Assert.False(string.IsNullOrEmpty(v)));
  }

  [Fact]
  public async Task Wrong_access_code_answers_error_and_saves_nothing()
  {
    var before = Accounts.GetAccounts().Count();

    var response = await CreateAccount("code-wrong");

    Assert.False(response.IsSuccessStatusCode);
    Assert.Equal(before, Accounts.GetAccounts().Count());
  }

  [Fact]
  public async Task Token_exchange_is_cached_per_server_project_and_scopes()
  {
    // A fresh project id keeps cached exchanges from earlier runs or tests from matching.
    var project = Guid.NewGuid().ToString("N");

    var first = await ExchangedToken(project);
    var second = await ExchangedToken(project);
    var other = await ExchangedToken(project + "-other");

    Assert.Equal(first, second);
    Assert.NotEqual(first, other);
  }

  [Fact]
  public async Task Token_exchange_without_token_answers_error()
  {
    var response = await Exchange("", Guid.NewGuid().ToString("N"), "streams:read");
    Assert.False(response.IsSuccessStatusCode);
  }

  [Fact]
  public async Task AccountUpdater_refreshes_reachable_accounts_and_keeps_unreachable_ones()
  {
    var serverFile = Path.Combine(host.DataFolder, "server.json");
    var serverJson = File.ReadAllText(serverFile);
    var accountsFile = SpecklePathProvider.AccountsFilePath;
    // The host's data folder and accounts file are shared by every test in the collection, so both
    // are restored in finally.
    var accountsJson = File.Exists(accountsFile) ? File.ReadAllText(accountsFile) : null;
    try
    {
      (await CreateAccount("code-ada")).EnsureSuccessStatusCode();
      // No server is expected to answer at port 1, so this account cannot be refreshed.
      // SaveAccount fills in its id, which GetAccount uses below.
      var unreachable = new Account { token = "t", serverInfo = new() { url = "http://127.0.0.1:1" }, userInfo = new() { email = "old@example.com" } };
      Accounts.SaveAccount(unreachable);
      File.WriteAllText(serverFile, serverJson.Replace("ada@example.com", "ada.new@example.com"));

      // AccountUpdater must be registered exactly once as a hosted service.
      var updater = host.Services.GetServices<IHostedService>().OfType<AccountUpdater>().Single();
      await updater.StartAsync(CancellationToken.None);
      // ExecuteTask is the task of the BackgroundService's ExecuteAsync. Awaiting it needs the
      // updater to finish after one pass over the accounts.
      await updater.ExecuteTask!;

      Assert.Equal("ada.new@example.com", Accounts.GetAccounts().Single(a => a.serverInfo.url == ServerUrl).userInfo.email);
      Assert.Equal("old@example.com", Accounts.GetAccount(unreachable.id).userInfo.email);
    }
    finally
    {
      File.WriteAllText(serverFile, serverJson);
      if (accountsJson is null)
      {
        File.Delete(accountsFile);
      }
      else
      {
        File.WriteAllText(accountsFile, accountsJson);
      }
    }
  }
}
