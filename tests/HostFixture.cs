using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Speckle.Desktop.Services;

namespace DesktopServices.Tests;

public static class TestFolders
{
  /// <summary>
  /// A new uniquely named folder is made under the temporary path on each run.
  /// </summary>
  public static readonly string Root = Directory.CreateTempSubdirectory("desktop-services-tests").FullName;

  /// <summary>Points the program's data folders (under ApplicationData) at a temporary folder before any test runs.</summary>
  [ModuleInitializer]
  public static void Initialize() =>
    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "config")).FullName);
}

/// <summary>
/// Tests in one xUnit collection share this fixture and never run in parallel with each other.
/// </summary>
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>;

/// <summary>The stand-in server on a free port and the program's web host on localhost:29364, as the program starts it.</summary>
public sealed class HostFixture : IDisposable
{
  private readonly WebApplication _server;

  public HostFixture()
  {
    DataFolder = Path.Combine(TestFolders.Root, "server-data");
    // Tests edit server.json and add project files, so they work on a copy and leave the built
    // data folder unchanged.
    CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), DataFolder);
    // Port 0 lets the system choose a free port, and Urls reports the bound address once the
    // server has started.
    _server = StandInServer.Create(["--urls", "http://127.0.0.1:0", "--data", DataFolder]);
    _server.StartAsync().GetAwaiter().GetResult();
    ServerUrl = new Uri(_server.Urls.First());
    // ServerUrl always ends in "/", so "feed/" is appended as a path under the server.
    Services = new DesktopWebHost().Run([$"--Updates:FeedUrl={ServerUrl}feed/"]);
    // The host starts in the background, so the loop polls up to 100 times, 100 ms apart, about 10
    // s in all. If the host never answers, construction goes on and the tests fail on their own
    // requests.
    for (var i = 0; i < 100 && !Ping(); i++)
    {
      Thread.Sleep(100);
    }
  }

  public string DataFolder { get; }
  public Uri ServerUrl { get; }
  public IServiceProvider Services { get; }
  public HttpClient Client { get; } = new() { BaseAddress = new Uri("http://localhost:29364") };

  private bool Ping()
  {
    try
    {
      // HttpRequestException covers a refused connection while the host is not yet listening.
      return Client.GetAsync("/ping").GetAwaiter().GetResult().IsSuccessStatusCode;
    }
    catch (HttpRequestException)
    {
      return false;
    }
  }

  private static void CopyFolder(string source, string destination)
  {
    foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
    {
      // Files keep their paths relative to the source folder and overwrite any earlier copy.
      var target = Path.Combine(destination, Path.GetRelativePath(source, file));
      Directory.CreateDirectory(Path.GetDirectoryName(target)!);
      File.Copy(file, target, true);
    }
  }

  public void Dispose() => _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
}
