/*
 * Signs in by access code and fetches user and server details over the server's HTTP API.
 * GenerateChallenge must run before CreateAccountFromAccessCode, because the challenge kept in a
 * field is sent with the access code to /auth/token. The returned token is then used against
 * /graphql, and the result is saved as a new account. Every request goes through PostAsync, which
 * turns a failed status or an empty body into a SpeckleException.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Speckle.Newtonsoft.Json;
using Speckle.Sdk;
using Speckle.Sdk.Credentials;
using Speckle.Sdk.Helpers;

namespace Speckle.Desktop.Services.Accounts;

public class AccountUtility : IAccountUtility
{
  /// <summary>
  /// Asks only for the fields that are copied onto an account; the server url is not among them, so
  /// callers set it themselves.
  /// </summary>
  private const string USER_AND_SERVER_INFO_QUERY =
    "query { activeUser { id name email company } serverInfo { name company version } }";

  private readonly ISpeckleHttp _speckleHttp;
  private readonly IAccountManager _accountManager;
  /// <summary>
  /// Holds only the latest challenge: each GenerateChallenge call replaces it, and before the first
  /// call it is null and is sent as null.
  /// </summary>
  private string? _challenge;

  public AccountUtility(ISpeckleHttp speckleHttp, IAccountManager accountManager)
  {
    _speckleHttp = speckleHttp;
    _accountManager = accountManager;
  }

  public string GenerateChallenge()
  {
    // 32 random bytes become a 64-character upper-case hex string.
    _challenge = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    return _challenge;
  }

  public async Task CreateAccountFromAccessCode(string accessCode, Uri serverUrl)
  {
    var tokens = await PostAsync<TokenExchangeResponse>(
      _speckleHttp,
      serverUrl,
      "/auth/token",
      new { accessCode, challenge = _challenge },
      null
    );
    var info = await GetUserAndServerInfo(_speckleHttp, serverUrl, tokens.token);
    // The server does not know the address it is reached at.
    info.serverInfo.url = serverUrl.ToString().TrimEnd('/');
    _accountManager.SaveAccount(
      new Account
      {
        token = tokens.token,
        refreshToken = tokens.refreshToken,
        userInfo = info.activeUser,
        serverInfo = info.serverInfo,
      }
    );
  }

  public static async Task<UserAndServerInfoResponseData> GetUserAndServerInfo(
    ISpeckleHttp speckleHttp,
    Uri serverUrl,
    string token
  )
  {
    var response = await PostAsync<UserAndServerInfoResponse>(
      speckleHttp,
      serverUrl,
      "/graphql",
      new { query = USER_AND_SERVER_INFO_QUERY },
      token
    );
    // A successful reply whose data is null becomes an exception instead of a null result.
    return response.data ?? throw new SpeckleException($"No user or server information from {serverUrl}");
  }

  private static async Task<T> PostAsync<T>(ISpeckleHttp speckleHttp, Uri serverUrl, string path, object body, string? token)
  {
    using var client = speckleHttp.CreateHttpClient();
    // A null token sends no Authorization header, as in the token exchange above.
    client.DefaultRequestHeaders.Authorization = token is null ? null : new AuthenticationHeaderValue("Bearer", token);
    using var content = new StringContent(JsonConvert.SerializeObject(body));
    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
    using var response = await client.PostAsync(new Uri(serverUrl, path), content);
    var responseText = await response.Content.ReadAsStringAsync();
    if (!response.IsSuccessStatusCode)
    {
      // The status code and body go into the message, which the endpoints return to the client as
      // a problem response.
      throw new SpeckleException($"{path} failed: {(int)response.StatusCode} {responseText}");
    }
    return JsonConvert.DeserializeObject<T>(responseText)
      ?? throw new SpeckleException($"{path} answered nothing");
  }
}
