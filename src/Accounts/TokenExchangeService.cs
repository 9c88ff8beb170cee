/*
 * Exchanges a broad access token for a project-limited API token through the server's GraphQL
 * apiTokenCreate mutation. ExchangeTokenAsync validates the request, calls CreateLimitedToken,
 * logs a truncated token and returns it with a timestamp label. CreateLimitedToken authorizes an
 * HTTP client with the request's PowerfulToken, posts a JSON body to /graphql, and throws on a
 * non-success status or missing data.
 */
using System.Net.Http.Headers;
using Microsoft.Extensions.Logging;
using Speckle.Newtonsoft.Json;
using Speckle.Sdk;
using Speckle.Sdk.Helpers;

namespace Speckle.Desktop.Services.Accounts;

public class TokenExchangeService
{
  private readonly ISpeckleHttp _speckleHttp;
  private readonly ILogger<TokenExchangeService> _logger;

  public TokenExchangeService(ISpeckleHttp speckleHttp, ILogger<TokenExchangeService> logger)
  {
    _speckleHttp = speckleHttp;
    _logger = logger;
  }

  public async Task<TokenExchangeServiceResponse> ExchangeTokenAsync(
    TokenExchangeRequest request,
    Uri serverUrl
  )
  {
    try
    {
      // Whitespace-only tokens are rejected as well as null or empty ones.
      if (string.IsNullOrWhiteSpace(request.PowerfulToken))
      {
        throw new ArgumentException("PowerfulToken is required");
      }

      if (request.Scopes == null || request.Scopes.Count == 0)
      {
        throw new ArgumentException("Scopes are required");
      }

      var limitedToken = await CreateLimitedToken(request, serverUrl);

      _logger.LogInformation(
        "Token exchanged successfully. New token: {Token}",
        limitedToken[..8] + "..."
      );

      // The second value is "token-" followed by the 14-digit UTC time to the second.
      return new TokenExchangeServiceResponse(limitedToken, $"token-{DateTime.UtcNow:yyyyMMddHHmmss}");
    }
    catch (Exception ex) when (!ex.IsFatal())
    {
      _logger.LogError(ex, "Token exchange failed");
      throw new SpeckleException("Failed to exchange token", ex);
    }
  }

  private async Task<string> CreateLimitedToken(TokenExchangeRequest request, Uri serverUrl)
  {
    using var client = _speckleHttp.CreateHttpClient();
    // The created token belongs to whoever owns PowerfulToken, since the mutation runs under it.
    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
      "Bearer",
      request.PowerfulToken
    );

    var tokenName = $"Limited Power BI Visual Token - {DateTime.UtcNow:yyyy-MM-dd HH:mm}";
    // JsonConvert.ToString quotes and escapes each scope, so a and b become "a", "b", valid
    // GraphQL string literals.
    var scopeList = string.Join(", ", request.Scopes.Select(s => JsonConvert.ToString(s)));
    // 10 * 365 * 24 * 60 * 60 * 1000 = 315,360,000,000 ms, about ten years without leap days; the
    // L suffix keeps this beyond-int product in long arithmetic.
    var lifespanInMillis = 10L * 365 * 24 * 60 * 60 * 1000;

    // Doubled braces and quotes are literal characters in this verbatim interpolated string.
    var mutation =
      $@"
          mutation {{
              apiTokenCreate(token: {{
                  name: ""{tokenName}"",
                  scopes: [{scopeList}],
                  lifespan: {lifespanInMillis},
                  limitResources: [{{
                      type: project,
                      id: {JsonConvert.ToString(request.ProjectId)}
                  }}]
              }})
          }}";

    var graphqlQuery = new { query = mutation };
    // StringContent defaults to text/plain, so the content type is reset to JSON.
    using var content = new StringContent(JsonConvert.SerializeObject(graphqlQuery));
    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

    var response = await client.PostAsync(new Uri(serverUrl, "/graphql"), content);
    var responseText = await response.Content.ReadAsStringAsync();

    if (!response.IsSuccessStatusCode)
    {
      _logger.LogError(
        "GraphQL request failed. Status: {StatusCode}, Response: {Response}",
        response.StatusCode,
        responseText
      );
      throw new SpeckleException($"GraphQL request failed: {response.StatusCode} - {responseText}");
    }

    var graphqlResponse = JsonConvert.DeserializeObject<ApiTokenCreateResponse>(responseText);
    // Covers a null deserialization result as well as missing data or field.
    if (graphqlResponse?.data?.apiTokenCreate == null)
    {
      _logger.LogError("GraphQL response missing data. Response: {Response}", responseText);
      throw new SpeckleException("Failed to create token - Response: " + responseText);
    }

    return graphqlResponse.data.apiTokenCreate;
  }
}
