// Stand-in for the server that the program and the stand-in SDK call: serves, from a data folder,
// the objects (projects/<projectId>.json), the users (server.json) and the routes added beside it.
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;

public static class StandInServer
{
  public static WebApplication Create(string[] args)
  {
    var app = WebApplication.CreateBuilder(args).Build();
    var data = new ServerData(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
    app.MapObjects(data);
    app.MapAuth(data);
    app.MapFeed(data);
    return app;
  }

  private static void MapObjects(this WebApplication app, ServerData data)
  {
    app.MapGet(
      "/projects/{projectId}/objects/{objectId}",
      (string projectId, string objectId, HttpRequest request) =>
        !data.CanRead(request, projectId) ? Results.Unauthorized()
        : data.Objects(projectId).TryGetValue(objectId, out var json) ? Results.Text(json, "application/json")
        : Results.NotFound($"Object {objectId} not found")
    );
    app.MapPost(
      "/projects/{projectId}/objects",
      (string projectId, HttpRequest request, [FromBody] string[] ids) =>
      {
        if (!data.CanRead(request, projectId))
        {
          return Results.Unauthorized();
        }
        var objects = data.Objects(projectId);
        var missing = ids.FirstOrDefault(id => !objects.ContainsKey(id));
        return missing is not null
          ? Results.NotFound($"Object {missing} not found")
          : Results.Text($"[{string.Join(",", ids.Select(id => objects[id]))}]", "application/json");
      }
    );
  }
}

public record ApiToken(string ProjectId, IReadOnlyList<string> Scopes);

public sealed class ServerData(string folder)
{
  public string Folder => folder;

  /// <summary>Limited tokens made by apiTokenCreate, with what they were made for.</summary>
  public ConcurrentDictionary<string, ApiToken> ApiTokens { get; } = new();

  /// <summary>Read on every call, so edits to the file show at once.</summary>
  public JsonObject Server => JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "server.json")))!.AsObject();

  public JsonObject? FindUser(string? token) =>
    token is null ? null : Server["users"]!.AsArray().Select(u => u!.AsObject()).FirstOrDefault(u => (string?)u["token"] == token);

  public static string? BearerToken(HttpRequest request) =>
    AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var header) && header.Scheme == "Bearer" ? header.Parameter : null;

  public bool CanRead(HttpRequest request, string projectId)
  {
    var token = BearerToken(request);
    // Any user's token reads every project, and a limited token reads its project whatever scopes
    // it holds. The Speckle server also checks the user's access to the project and the token's
    // streams:read scope.
    return FindUser(token) is not null || (token is not null && ApiTokens.TryGetValue(token, out var apiToken) && apiToken.ProjectId == projectId);
  }

  public IReadOnlyDictionary<string, string> Objects(string projectId)
  {
    var path = Path.Combine(folder, "projects", Path.GetFileName(projectId) + ".json");
    return !File.Exists(path)
      ? new Dictionary<string, string>()
      : JsonNode.Parse(File.ReadAllText(path))!.AsArray().ToDictionary(o => (string)o!["id"]!, o => o!.ToJsonString());
  }
}
