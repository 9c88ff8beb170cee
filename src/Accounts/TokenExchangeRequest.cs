/*
 * Body of POST /auth/token-exchange; Scopes and ProjectId also form the cache key.
 */
namespace Speckle.Desktop.Services.Accounts;

public record TokenExchangeRequest(string PowerfulToken, IReadOnlyList<string> Scopes, string ProjectId);
