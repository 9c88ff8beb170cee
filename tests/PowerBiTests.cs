using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Speckle.Sdk.Caching;

namespace DesktopServices.Tests;

[Collection("host")]
public class PowerBiTests(HostFixture host)
{
  /// <summary>
  /// xUnit makes a new instance for each test, so every test gets its own project id, project file
  /// and cache entries.
  /// </summary>
  private readonly string _projectId = "pbi-" + Guid.NewGuid().ToString("N");

  /// <summary>Writes a project whose roots each hold nested children; answers the expected ids, roots first.</summary>
  private string[][] WriteProject(int roots)
  {
    var objects = new JArray();
    var all = new List<string[]>();
    for (var r = 0; r < roots; r++)
    {
      // With roots = 2, the ids are p-0-0 to p-0-3 for the first root and p-1-0 to p-1-3 for the
      // second, where p is the project id.
      var ids = Enumerable.Range(0, 4).Select(i => $"{_projectId}-{r}-{i}").ToArray();
      // Objects are added last to first, so the file lists each chain backwards. The downloads are
      // still expected to answer root first.
      for (var i = ids.Length - 1; i >= 0; i--)
      {
        var o = new JObject { ["id"] = ids[i], ["name"] = $"object {i}" };
        if (i < ids.Length - 1)
        {
          // Each object except the last refers to the next one, and lists all the later ids as its
          // children. For example, p-0-0 lists p-0-1, p-0-2 and p-0-3, and p-0-3 has no children.
          o["child"] = new JObject { ["type"] = "reference", ["id"] = ids[i + 1] };
          o["children"] = new JArray(ids.Skip(i + 1));
        }
        objects.Add(o);
      }
      all.Add(ids);
    }
    Directory.CreateDirectory(Path.Combine(host.DataFolder, "projects"));
    // All roots go into one project file, which overwrites any earlier file of the same project.
    File.WriteAllText(ProjectFile, objects.ToString());
    return all.ToArray();
  }

  private string ProjectFile => Path.Combine(host.DataFolder, "projects", _projectId + ".json");

  private object Request(string rootId) =>
    new
    {
      url = $"{host.ServerUrl}projects/{_projectId}/models/m1",
      server = host.ServerUrl.ToString(),
      projectId = _projectId,
      rootObjectId = rootId,
      token = "token-ada",
      email = "ada@example.com",
      sourceApplication = "powerbi",
      version = "3.0.0",
      versionId = "v1",
      workspaceId = "w1",
      workspaceName = "Workspace",
      workspaceLogo = "logo",
      canHideBranding = true,
    };

  /// <summary>
  /// Only the ids are compared, so the tests check order and membership, not object contents.
  /// </summary>
  private static IEnumerable<string> Ids(JArray array) => array.Select(o => (string)o["id"]!);

  private async Task<JArray> Array(HttpResponseMessage response)
  {
    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    return JArray.Parse(await response.Content.ReadAsStringAsync());
  }

  /// <summary>
  /// The check route answers JSON with modelExists and objectCount.
  /// </summary>
  private Task<JObject> Check(string rootId) =>
    host.Client.GetStringAsync($"/download/{_projectId}/{rootId}/check").ContinueWith(t => JObject.Parse(t.Result));

  [Fact]
  public async Task Download_streams_root_then_children_as_array_and_as_lines_into_the_cache()
  {
    var ids = WriteProject(1)[0];
    var cache = host.Services.GetRequiredService<IModelCacheManager>();
    var sizeBefore = cache.GetCacheSize();

    var array = await Array(await host.Client.PostAsJsonAsync("/download", Request(ids[0])));
    // asArray=false answers one JSON object per line.
    var lines = await (await host.Client.PostAsJsonAsync("/download?asArray=false", Request(ids[0]))).Content.ReadAsStringAsync();

    Assert.Equal(ids, Ids(array));
    // Splitting on newlines must give exactly four objects, so a trailing newline would leave an
    // empty part that JObject.Parse rejects.
    Assert.Equal(ids, lines.Split('\n').Select(l => (string)JObject.Parse(l)["id"]!));
    Assert.True(cache.GetCacheSize() > sizeBefore);
  }

  [Fact]
  public async Task Check_answers_whether_the_root_is_cached_and_its_object_count()
  {
    var ids = WriteProject(1)[0];
    Assert.False((bool)(await Check(ids[0]))["modelExists"]!);

    await host.Client.PostAsJsonAsync("/download", Request(ids[0]));

    var check = await Check(ids[0]);
    Assert.True((bool)check["modelExists"]!);
    // The count covers the root and its three children: 4.
    Assert.Equal(ids.Length, (int)check["objectCount"]!);
  }

  [Fact]
  public async Task A_cached_root_is_answered_without_the_server()
  {
    var ids = WriteProject(1)[0];
    await host.Client.PostAsJsonAsync("/download", Request(ids[0]));
    File.Delete(ProjectFile);

    Assert.Equal(ids, Ids(await Array(await host.Client.GetAsync($"/download/{ids[0]}/cached"))));
    Assert.Equal(ids, Ids(await Array(await host.Client.PostAsJsonAsync("/download", Request(ids[0])))));
  }

  [Fact]
  public async Task Two_roots_in_one_call_give_one_flat_array()
  {
    var roots = WriteProject(2);
    var response = await host.Client.PostAsJsonAsync("/download/multiple", roots.Select(ids => Request(ids[0])));
    // The answer is one flat array: the first root's four ids, then the second root's.
    Assert.Equal(roots.SelectMany(ids => ids), Ids(await Array(response)));
  }

  [Fact]
  public async Task Track_info_keeps_the_request_with_a_weak_token()
  {
    var ids = WriteProject(1)[0];
    await host.Client.PostAsJsonAsync("/download", Request(ids[0]));

    var info = JObject.Parse(await host.Client.GetStringAsync($"/download/{ids[0]}/track-info"));
    Assert.Equal(host.ServerUrl.ToString(), (string)info["server"]!);
    Assert.Equal(_projectId, (string)info["projectId"]!);
    Assert.Equal("ada@example.com", (string)info["email"]!);
    Assert.Equal("w1", (string)info["workspaceId"]!);
    Assert.Equal("Workspace", (string)info["workspaceName"]!);
    Assert.False(string.IsNullOrEmpty((string?)info["weakToken"]));
    // The stored token must be a different one, not the powerful token sent in the request.
    Assert.DoesNotContain("token-ada", (string)info["weakToken"]!);
  }

  [Fact]
  public async Task A_failed_download_answers_an_error_and_caches_nothing()
  {
    var rootId = "missing-root";
    var response = await host.Client.PostAsJsonAsync("/download", Request(rootId));

    Assert.False(response.IsSuccessStatusCode);
    // The failed download must leave no cache entry and no tracking record. Check, cached and
    // track-info all report it missing.
    Assert.False((bool)(await Check(rootId))["modelExists"]!);
    Assert.False((await host.Client.GetAsync($"/download/{rootId}/cached")).IsSuccessStatusCode);
    Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync($"/download/{rootId}/track-info")).StatusCode);
  }
}
