/*
 * Runs once as a hosted background task: for every stored account it asks that account's server
 * for current user and server details, writes them onto the account and saves it. A failure for
 * one account is logged and the loop moves on to the next, while a cancellation request stops it
 * before the next account begins.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Speckle.Sdk;
using Speckle.Sdk.Credentials;
using Speckle.Sdk.Helpers;

namespace Speckle.Desktop.Services.Accounts;

/// <summary>
/// At start, refreshes each stored account's user and server information from its server.
/// </summary>
public class AccountUpdater : BackgroundService
{
  private readonly IAccountManager _accountManager;
  private readonly ISpeckleHttp _speckleHttp;
  private readonly ILogger<AccountUpdater> _logger;

  public AccountUpdater(IAccountManager accountManager, ISpeckleHttp speckleHttp, ILogger<AccountUpdater> logger)
  {
    _accountManager = accountManager;
    _speckleHttp = speckleHttp;
    _logger = logger;
  }

  protected override async Task ExecuteAsync(CancellationToken stoppingToken)
  {
    foreach (var account in _accountManager.GetAccounts())
    {
      stoppingToken.ThrowIfCancellationRequested();
      try
      {
        var info = await AccountUtility.GetUserAndServerInfo(_speckleHttp, new Uri(account.serverInfo.url), account.token ?? string.Empty);
        // The query does not ask for the server url, so the stored url is copied back before
        // serverInfo is replaced; otherwise the saved account would lose its address.
        info.serverInfo.url = account.serverInfo.url;
        account.userInfo = info.activeUser;
        account.serverInfo = info.serverInfo;
        _accountManager.SaveAccount(account);
      }
      catch (Exception ex) when (!ex.IsFatal())
      {
        _logger.LogWarning(ex, "Could not update account {AccountId} from {Server}", account.id, account.serverInfo.url);
      }
    }
  }
}
