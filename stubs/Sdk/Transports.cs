// Stand-in for the SDK's server transport: fetches a root object, then the children named in its
// children list, from the server's object routes.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Speckle.Sdk.Helpers;

namespace Speckle.Sdk.Transports;

public sealed class ServerObjectDownloader(ISpeckleHttp speckleHttp)
{
  public async Task<string> DownloadRoot(Uri server, string projectId, string objectId, string? token)
  {
    using var client = CreateClient(token);
    using var response = await client.GetAsync(new Uri(server, $"/projects/{projectId}/objects/{objectId}"));
    var body = await response.Content.ReadAsStringAsync();
    return response.IsSuccessStatusCode ? body : throw new SpeckleException($"Could not get object {objectId}: {(int)response.StatusCode} {body}");
  }

  /// <summary>Answers (id, json) for each requested id.</summary>
  public async Task<IReadOnlyList<(string Id, string Json)>> DownloadObjects(
    Uri server,
    string projectId,
    IReadOnlyCollection<string> ids,
    string? token
  )
  {
    if (ids.Count == 0)
    {
      return [];
    }
    using var client = CreateClient(token);
    using var response = await client.PostAsJsonAsync(new Uri(server, $"/projects/{projectId}/objects"), ids);
    var body = await response.Content.ReadAsStringAsync();
    if (!response.IsSuccessStatusCode)
    {
      throw new SpeckleException($"Could not get objects of {projectId}: {(int)response.StatusCode} {body}");
    }
    return JArray.Parse(body).Select(o => ((string)o["id"]!, o.ToString(Formatting.None))).ToList();
  }

  /// <summary>The ids of all the objects below this one.</summary>
  public static IReadOnlyList<string> GetChildIds(string json) => JObject.Parse(json)["children"]?.ToObject<List<string>>() ?? [];

  private HttpClient CreateClient(string? token)
  {
    var client = speckleHttp.CreateHttpClient();
    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
    return client;
  }
}
