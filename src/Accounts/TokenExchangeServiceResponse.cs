/*
 * Result of a token exchange; only Token is passed on to callers.
 */
namespace Speckle.Desktop.Services.Accounts;

public record TokenExchangeServiceResponse(string Token, string TokenId);
