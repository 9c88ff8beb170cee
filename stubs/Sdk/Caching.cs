// Stand-in for the SDK's model cache: the files in the model cache folder (the SQLite JSON caches).
using Microsoft.Data.Sqlite;

namespace Speckle.Sdk.Caching;

public interface IModelCacheManager
{
  long GetCacheSize();
  void ClearCache();
}

public sealed class ModelCacheManager : IModelCacheManager
{
  public long GetCacheSize()
  {
    var folder = new DirectoryInfo(SpecklePathProvider.ModelCacheFolderPath);
    return folder.Exists ? folder.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0;
  }

  public void ClearCache()
  {
    // Pooled connections keep the cache files open.
    SqliteConnection.ClearAllPools();
    if (Directory.Exists(SpecklePathProvider.ModelCacheFolderPath))
    {
      Directory.Delete(SpecklePathProvider.ModelCacheFolderPath, true);
    }
  }
}
