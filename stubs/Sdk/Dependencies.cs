// Stand-in for the SDK's service registration.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Speckle.Sdk.Api;
using Speckle.Sdk.Caching;
using Speckle.Sdk.Credentials;
using Speckle.Sdk.Helpers;
using Speckle.Sdk.Transports;

namespace Speckle.Sdk.Dependencies;

public static class ServiceRegistration
{
  public static IServiceCollection AddSpeckleSdk(
    this IServiceCollection services,
    Application application,
    string speckleVersion,
    string applicationName,
    params Assembly[] typeAssemblies
  )
  {
    // This stub registers only these services, whereas the SDK's registration adds many more of
    // its own.
    services.AddSingleton(application);
    services.AddSingleton<ISpeckleHttp, SpeckleHttp>();
    services.AddSingleton<IAccountManager, AccountManager>();
    services.AddSingleton<IModelCacheManager, ModelCacheManager>();
    services.AddSingleton<ServerObjectDownloader>();
    services.AddSingleton<SQLite.ISqLiteJsonCacheManagerFactory, SQLite.SqLiteJsonCacheManagerFactory>();
    services.AddSingleton<IOperations>(sp => new Operations(sp.GetRequiredService<ServerObjectDownloader>(), typeAssemblies));
    return services;
  }
}
