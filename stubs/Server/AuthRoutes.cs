// Stand-in for the server's auth endpoints: the token endpoint (access code and challenge to tokens) and
// the GraphQL user/server query and apiTokenCreate mutation, for the users in server.json.
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

public record TokenRequest(string? accessCode, string? challenge);

public record GraphQLRequest(string query);

public static class AuthRoutes
{
  private const string STRING = @"""(?:[^""\\]|\\.)*""";

  public static void MapAuth(this WebApplication app, ServerData data)
  {
    app.MapPost(
      "/auth/token",
      (TokenRequest body) =>
      {
        var user = data.Server["users"]!.AsArray().FirstOrDefault(u => body.accessCode is not null && (string?)u!["accessCode"] == body.accessCode);
        // Any non-empty challenge passes here, and no app id or secret is read. The Speckle server
        // checks the challenge against the one the access code was issued for.
        return user is null || string.IsNullOrEmpty(body.challenge)
          ? Results.Unauthorized()
          : Results.Json(new { token = (string?)user["token"], refreshToken = (string?)user["refreshToken"] });
      }
    );
    app.MapPost(
      "/graphql",
      (GraphQLRequest body, HttpRequest request) =>
      {
        var user = data.FindUser(ServerData.BearerToken(request));
        if (user is null)
        {
          return Results.Unauthorized();
        }
        if (body.query.Contains("apiTokenCreate"))
        {
          var scopes = Regex.Match(body.query, @"scopes:\s*\[([^\]]*)\]").Groups[1].Value;
          var projectId = Regex.Match(body.query, $@"limitResources:.*?id:\s*({STRING})", RegexOptions.Singleline).Groups[1].Value;
          var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
          data.ApiTokens[token] = new ApiToken(
            (string)JsonNode.Parse(projectId)!,
            Regex.Matches(scopes, STRING).Select(m => (string)JsonNode.Parse(m.Value)!).ToList()
          );
          return Results.Json(new { data = new { apiTokenCreate = token } });
        }
        // Any query other than apiTokenCreate gets both activeUser and serverInfo, whatever fields
        // it asks for. A GraphQL server answers only the requested fields.
        var activeUser = new JsonObject(user.Where(p => p.Key is "id" or "name" or "email" or "company").Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone())));
        return Results.Json(new { data = new { activeUser, serverInfo = data.Server["serverInfo"] } });
      }
    );
  }
}
