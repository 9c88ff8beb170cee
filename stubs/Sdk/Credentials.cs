// Stand-in for the SDK's accounts: kept as a JSON list in the user's Speckle folder.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Speckle.Sdk.Api.GraphQL.Models;

namespace Speckle.Sdk.Api.GraphQL.Models
{
  public class ServerInfo
  {
    public string? name { get; set; }
    public string? company { get; set; }
    public string? version { get; set; }
    public string url { get; set; } = string.Empty;
  }
}

namespace Speckle.Sdk.Credentials
{
  public class UserInfo
  {
    public string id { get; set; } = string.Empty;
    public string? name { get; set; }
    public string? email { get; set; }
    public string? company { get; set; }
  }

  public class Account
  {
    public string id { get; set; } = string.Empty;
    public string? token { get; set; }
    public string? refreshToken { get; set; }
    public bool isDefault { get; set; }
    public ServerInfo serverInfo { get; set; } = new();
    public UserInfo userInfo { get; set; } = new();

    public string GetHashedEmail() =>
      Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(userInfo.email?.ToLowerInvariant() ?? string.Empty)));
  }

  public interface IAccountManager
  {
    IEnumerable<Account> GetAccounts();
    Account? GetDefaultAccount();
    Account GetAccount(string id);
    void SaveAccount(Account account);
  }

  public sealed class AccountManager : IAccountManager
  {
    private static readonly object s_lock = new();

    /// <summary>
    /// This stub reads the accounts from a JSON file on every call, whereas the SDK keeps them in a
    /// SQLite database.
    /// </summary>
    public IEnumerable<Account> GetAccounts()
    {
      lock (s_lock)
      {
        var path = SpecklePathProvider.AccountsFilePath;
        return File.Exists(path) ? JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(path)) ?? [] : [];
      }
    }

    public Account? GetDefaultAccount()
    {
      var accounts = GetAccounts().ToList();
      return accounts.FirstOrDefault(a => a.isDefault) ?? accounts.FirstOrDefault();
    }

    public Account GetAccount(string id) =>
      GetAccounts().FirstOrDefault(a => a.id == id) ?? throw new SpeckleException($"Account {id} not found");

    /// <summary>Adds the account, or replaces the stored one with the same id (made from server url and email when it has none).</summary>
    public void SaveAccount(Account account)
    {
      lock (s_lock)
      {
        account.id = !string.IsNullOrEmpty(account.id) ? account.id : Convert.ToHexString(
          SHA256.HashData(Encoding.UTF8.GetBytes(account.serverInfo.url.TrimEnd('/') + account.userInfo.email))
        );
        var accounts = GetAccounts().Where(a => a.id != account.id).ToList();
        account.isDefault = account.isDefault || !accounts.Any(a => a.isDefault);
        accounts.Add(account);
        Directory.CreateDirectory(Path.GetDirectoryName(SpecklePathProvider.AccountsFilePath)!);
        File.WriteAllText(SpecklePathProvider.AccountsFilePath, JsonConvert.SerializeObject(accounts, Formatting.Indented));
      }
    }
  }
}
