/*
 * Keeps exchanged tokens in memory for the life of the process, keyed by server, project and scope
 * list, in a concurrent dictionary.
 */
using System.Collections.Concurrent;

namespace Speckle.Desktop.Services.Accounts;

public class TokenCache : ITokenCache
{
  private readonly ConcurrentDictionary<string, string> _tokens = new();

  public string? GetCachedToken(Uri serverUrl, string projectId, IReadOnlyList<string> scopes) =>
    _tokens.TryGetValue(Key(serverUrl, projectId, scopes), out var token) ? token : null;

  public void StoreToken(Uri serverUrl, string projectId, IReadOnlyList<string> scopes, string token) =>
    _tokens[Key(serverUrl, projectId, scopes)] = token;

  /// <summary>
  /// Scopes keep their order, so [read, write] and [write, read] make different keys.
  /// </summary>
  private static string Key(Uri serverUrl, string projectId, IReadOnlyList<string> scopes) =>
    $"{serverUrl}\n{projectId}\n{string.Join("\n", scopes)}";
}
