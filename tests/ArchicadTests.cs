using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Speckle.Desktop.Services.ArchicadReceive;
using Speckle.DoubleNumerics;
using Speckle.Objects.Geometry;
using Speckle.Objects.Other;
using Speckle.Sdk.Credentials;
using Speckle.Sdk.Models;
using Speckle.Sdk.Models.Collections;
using Speckle.Sdk.Models.Instances;

namespace DesktopServices.Tests;

[Collection("host")]
public class ArchicadReceiveRouteTests(HostFixture host)
{
  /// <summary>
  /// The account has no id until SaveAccount gives it one from the server url and email, so
  /// account.id must be read after saving. Every call makes the same id, so a repeat save replaces
  /// the stored account rather than adding another.
  /// </summary>
  private Task<HttpResponseMessage> Receive(string converterPath)
  {
    var account = new Account { token = "token-ada", serverInfo = new() { url = host.ServerUrl.ToString() }, userInfo = new() { email = "ada@example.com" } };
    host.Services.GetRequiredService<IAccountManager>().SaveAccount(account);
    return host.Client.PostAsJsonAsync("/v1/archicad-receive", new ArchicadReceiveRequest(account.id, "archicad-demo", "archicad-demo-root", converterPath));
  }

  [Fact]
  public async Task Receive_writes_the_element_files_and_runs_the_converter()
  {
    var response = await Receive(ArchicadRuleTests.Converter);

    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    // The body is the output folder's path, serialised as a JSON string.
    string folder = (await response.Content.ReadFromJsonAsync<string>())!;
    string[] files = Directory.GetFiles(folder, "*.gdl").Select(File.ReadAllText).ToArray();
    // The trailing newline stops one vertex from matching a longer one that begins with the same
    // text. Assert.Single fails unless exactly one file has that vertex.
    string FileWith(string vertex) => Assert.Single(files, f => f.Contains($"VERT {vertex}\n"));
    Assert.Equal(5, files.Length);
    Assert.Contains("MATERIAL \"Red brick\"", FileWith("1.000000, 1.000000, 0.000000"));
    Assert.Contains("MATERIAL \"Red brick\"", FileWith("0.000000, 0.000000, 1.000000"));
    // This mesh's file is expected to carry the default material name, where the other two get Red
    // brick.
    Assert.Contains("MATERIAL \"specke_default_material\"", FileWith("0.000000, 0.000000, 2.000000"));
    Assert.Contains("VERT 9.000000, 0.000000, 0.000000", FileWith("10.000000, 1.000000, 0.000000"));
    Assert.Contains("VERT 1.000000, 0.000000, 0.000000", FileWith("0.000000, 2.000000, 0.000000"));
    // The converter's run is expected to leave one line in converted.txt for each of the five
    // element files.
    Assert.Equal(5, File.ReadAllLines(Path.Combine(folder, "converted.txt")).Length);
  }

  /// <summary>
  /// A missing converter is reported with its path. On Unix, /bin/false always exits with status 1,
  /// so its problem detail is expected to name that exit code.
  /// </summary>
  [Theory]
  [InlineData("/no/such/converter", "/no/such/converter")]
  [InlineData("/bin/false", "exit code 1")]
  public async Task A_converter_that_is_missing_or_fails_answers_a_problem(string converterPath, string message)
  {
    var response = await Receive(converterPath);

    Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    Assert.Contains(message, (await response.Content.ReadFromJsonAsync<ProblemDetails>())!.Detail);
  }
}

public class ArchicadRuleTests
{
  public static readonly string Converter = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "Converter.StandIn.exe" : "Converter.StandIn");

  /// <summary>
  /// The vertices are flat x, y, z triples (1,0,0), (0,1,0) and (0,0,1). The face list gives the
  /// corner count 3 and then the indices 0, 1, 2.
  /// </summary>
  private static Mesh Triangle(string applicationId, string units = "m") =>
    new() { applicationId = applicationId, vertices = [1, 0, 0, 0, 1, 0, 0, 0, 1], faces = [3, 0, 1, 2], units = units };

  private static async Task<string[]> Build(Collection root)
  {
    // Build answers the folder it wrote the element files into; only its .gdl files are read back.
    string folder = await new HostObjectBuilder(NullLogger<HostObjectBuilder>.Instance).Build(root, Converter, CancellationToken.None);
    return Directory.GetFiles(folder, "*.gdl").Select(File.ReadAllText).ToArray();
  }

  [Fact]
  public async Task Materials_are_found_by_mesh_then_object_units_are_scaled_and_objects_without_mesh_give_no_element()
  {
    // The object's units are cm, so its meshes are expected in metres: the vertex 1 becomes 1 /
    // 100 = 0.01, which is written as 0.010000.
    Base withMeshes = new() { applicationId = "object-1" };
    withMeshes["units"] = "cm";
    withMeshes["displayValue"] = new List<object> { Triangle("mesh-1"), Triangle("mesh-2") };
    // The no-mesh object has no displayValue and is expected to give no file, so Assert.Single
    // below sees only the file of object-1.
    Collection root = new() { elements = [withMeshes, new Base { applicationId = "no-mesh" }] };
    root["renderMaterialProxies"] = new List<object>
    {
      new RenderMaterialProxy { value = new() { name = "object material" }, objects = ["object-1"] },
      new RenderMaterialProxy { value = new() { name = "mesh material" }, objects = ["mesh-1"] },
    };

    // Splitting on "BASE\n" leaves the text before the first mesh, then one part per mesh. Two
    // meshes give 3 parts.
    string[] meshes = Assert.Single(await Build(root)).Split("BASE\n");

    Assert.Equal(3, meshes.Length);
    // mesh-1 is named in its own proxy, so it takes the mesh material over its object's material.
    Assert.Contains("MATERIAL \"mesh material\"", meshes[1]);
    // mesh-2 is in no proxy, so it falls back to the material of its object, object-1.
    Assert.Contains("MATERIAL \"object material\"", meshes[2]);
    Assert.Contains("VERT 0.010000, 0.000000, 0.000000", meshes[2]);
  }

  [Fact]
  public async Task Nested_instances_apply_the_inner_transform_first()
  {
    // M14 is the x translation, so moveX adds 1 to x.
    Matrix4x4 moveX = Matrix4x4.Identity with { M14 = 1 };
    // With M12 = -1 and M21 = 1, a point (x, y) maps to (-y, x): (2, 0) becomes (0, 2).
    Matrix4x4 rotateZ = Matrix4x4.Identity with { M11 = 0, M12 = -1, M21 = 1, M22 = 0 };
    Base withMesh = new() { applicationId = "object" };
    withMesh["displayValue"] = Triangle("mesh-in-object");
    Collection root = new()
    {
      elements =
      [
        new InstanceProxy { definitionId = "outer", transform = rotateZ, units = "m" },
        new Collection { elements = [Triangle("mesh"), withMesh, new InstanceProxy { applicationId = "inner-instance", definitionId = "inner", transform = moveX, units = "m" }] },
      ],
    };
    // Definitions are joined by applicationId. The outer instance at the root uses "outer", which
    // holds inner-instance. inner-instance uses "inner", which holds the mesh and the object.
    root["instanceDefinitionProxies"] = new List<object>
    {
      new InstanceDefinitionProxy { applicationId = "inner", objects = ["mesh", "object"] },
      new InstanceDefinitionProxy { applicationId = "outer", objects = ["inner-instance"] },
    };

    string[] files = await Build(root);

    // (1, 0, 0) moved to (2, 0, 0), then rotated to (0, 2, 0); both the mesh and the object's mesh.
    Assert.Equal(2, files.Length);
    Assert.All(files, f => Assert.Contains("VERT 0.000000, 2.000000, 0.000000", f));
  }

  [Fact]
  public void An_edge_shared_by_two_faces_is_written_once_and_hidden()
  {
    // The square's corners are 0 (0,0,0), 1 (1,0,0), 2 (1,1,0) and 3 (0,1,0). Its two triangles
    // 0-1-2 and 0-2-3 share the diagonal 0-2.
    Mesh square = new() { vertices = [0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0], faces = [3, 0, 1, 2, 3, 0, 2, 3] };

    string[] lines = new ArchicadMesh(square, "material").ToString().Split('\n');

    // Vertices are numbered from 1. The first triangle gives edges 1-2, 2-3 and 3-1. The second
    // adds only 3-4 and 4-1, since its 1-3 edge is edge 3 again. Only that shared edge ends in 1,
    // the hidden flag.
    Assert.Equal(
      ["EDGE 1, 2, -1, -1, 0", "EDGE 2, 3, -1, -1, 0", "EDGE 3, 1, -1, -1, 1", "EDGE 3, 4, -1, -1, 0", "EDGE 4, 1, -1, -1, 0"],
      lines.Where(l => l.StartsWith("EDGE")));
    // Each PGON lists edge numbers. The second triangle runs edge 3 from vertex 1 to 3, against
    // the direction it was stored in (3 to 1), so it appears as -3. Edges 4 and 5 follow.
    Assert.Equal(["PGON 3, 0, -1, 1, 2, 3", "PGON 3, 0, -1, -3, 4, 5"], lines.Where(l => l.StartsWith("PGON")));
  }
}
