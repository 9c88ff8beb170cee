// Stand-in for the SDK: the application record, its exception, the fatal-exception rule, the
// folders it keeps its files in, and the HTTP client factory.
using System.Net.Http.Headers;

namespace Speckle.Sdk
{
  public record Application(string Name, string Slug);

  public class SpeckleException : Exception
  {
    public SpeckleException(string message, Exception? innerException = null)
      : base(message, innerException) { }
  }

  public static class ExceptionExtensions
  {
    public static bool IsFatal(this Exception ex) =>
      ex is OutOfMemoryException or AccessViolationException or AppDomainUnloadedException or BadImageFormatException;
  }

  public static class SpecklePathProvider
  {
    public static string UserSpeckleFolderPath =>
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Speckle");

    public static string AccountsFilePath => Path.Combine(UserSpeckleFolderPath, "Accounts", "accounts.json");

    public static string ModelCacheFolderPath => Path.Combine(UserSpeckleFolderPath, "Projects");
  }
}

namespace Speckle.Sdk.Helpers
{
  public interface ISpeckleHttp
  {
    HttpClient CreateHttpClient();
  }

  public sealed class SpeckleHttp(Application application) : ISpeckleHttp
  {
    public HttpClient CreateHttpClient()
    {
      var client = new HttpClient();
      client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(application.Slug, null));
      return client;
    }
  }
}
