// Stand-in for the release feed: a slug's versions (feed/<slug>.json, ConnectorVersion entries whose Url is
// relative to /feed/) and the package files (feed/packages/), from the data folder.
public static class FeedRoutes
{
  public static void MapFeed(this WebApplication app, ServerData data)
  {
    app.MapGet("/feed/{slug}", (string slug) => FeedFile(data, Path.GetFileName(slug) + ".json", "application/json"));
    app.MapGet(
      "/feed/packages/{file}",
      (string file) => FeedFile(data, Path.Combine("packages", Path.GetFileName(file)), "application/octet-stream")
    );
  }

  private static IResult FeedFile(ServerData data, string name, string contentType)
  {
    var path = Path.Combine(data.Folder, "feed", name);
    return File.Exists(path) ? Results.Stream(File.OpenRead(path), contentType) : Results.NotFound($"{name} not found");
  }
}
