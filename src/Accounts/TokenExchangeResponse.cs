/*
 * Holds a token and refresh token pair; both are required at initialization.
 */
using Speckle.Sdk.Credentials;

namespace Speckle.Desktop.Services.Accounts;

public sealed class TokenExchangeResponse
{
  public required string token { get; init; }
  public required string refreshToken { get; init; }
}
