/*
 * Registers the sign-in services and maps the local HTTP endpoints that use them. GET
 * /auth/challenge hands out a challenge, and POST /auth/account turns an access code into a saved
 * account. POST /auth/token-exchange returns a token for a project and scopes, reusing a cached
 * one when the same server, project and scopes were asked for before. Non-fatal errors are
 * returned as problem responses that carry the exception message.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Speckle.Sdk;

namespace Speckle.Desktop.Services.Accounts;

/// <summary>
/// Body of POST /auth/account.
/// </summary>
public record AccessCodeRequest(string AccessCode, Uri ServerUrl);

public static class AuthExtensions
{
  // AccountUtility is a singleton: it keeps the last challenge until the access code comes back with it.
  public static IServiceCollection AddAuth(this IServiceCollection services) =>
    services
      .AddSingleton<IAccountUtility, AccountUtility>()
      .AddSingleton<ITokenCache, TokenCache>()
      .AddSingleton<TokenExchangeService>();

  public static void MapAuth(this IEndpointRouteBuilder app)
  {
    app.MapGet("/auth/challenge", ([FromServices] IAccountUtility accountUtility) => Results.Text(accountUtility.GenerateChallenge()));

    app.MapPost(
      "/auth/account",
      async (AccessCodeRequest request, [FromServices] IAccountUtility accountUtility) =>
      {
        try
        {
          await accountUtility.CreateAccountFromAccessCode(request.AccessCode, request.ServerUrl);
          return Results.Ok();
        }
        catch (Exception ex) when (!ex.IsFatal())
        {
          return Results.Problem(ex.Message);
        }
      }
    );

    app.MapPost(
      "/auth/token-exchange",
      async (
        TokenExchangeRequest request,
        [FromQuery] string serverUrl,
        [FromServices] ITokenCache tokenCache,
        [FromServices] TokenExchangeService tokenExchangeService
      ) =>
      {
        try
        {
          // An invalid serverUrl throws here and is answered as a problem response.
          var server = new Uri(serverUrl);
          var token = tokenCache.GetCachedToken(server, request.ProjectId, request.Scopes);
          if (token is null)
          {
            token = (await tokenExchangeService.ExchangeTokenAsync(request, server)).Token;
            // Only freshly exchanged tokens are stored; this endpoint never rechecks or expires a
            // cached token.
            tokenCache.StoreToken(server, request.ProjectId, request.Scopes, token);
          }
          return Results.Ok(new { token });
        }
        catch (Exception ex) when (!ex.IsFatal())
        {
          return Results.Problem(ex.Message);
        }
      }
    );
  }
}
