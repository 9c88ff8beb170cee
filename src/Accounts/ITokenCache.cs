/*
 * Declares a token cache keyed by server URL, project id and scope list.
 */
namespace Speckle.Desktop.Services.Accounts;

public interface ITokenCache
{
  string? GetCachedToken(Uri serverUrl, string projectId, IReadOnlyList<string> scopes);

  void StoreToken(Uri serverUrl, string projectId, IReadOnlyList<string> scopes, string token);
}
