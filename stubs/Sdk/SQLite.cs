// Stand-in for the SDK's SQLite JSON cache: one SQLite file of object JSON per project in the model
// cache folder.
using Microsoft.Data.Sqlite;

namespace Speckle.Sdk.SQLite;

public interface ISqLiteJsonCacheManager
{
  string? GetObject(string id);
  bool HasObject(string id);
  void SaveObjects(IEnumerable<(string Id, string Json)> objects);
}

public interface ISqLiteJsonCacheManagerFactory
{
  ISqLiteJsonCacheManager CreateFromStream(string projectId);
}

public sealed class SqLiteJsonCacheManagerFactory : ISqLiteJsonCacheManagerFactory
{
  public ISqLiteJsonCacheManager CreateFromStream(string projectId)
  {
    Directory.CreateDirectory(SpecklePathProvider.ModelCacheFolderPath);
    return new SqLiteJsonCacheManager(Path.Combine(SpecklePathProvider.ModelCacheFolderPath, projectId + ".db"));
  }
}

public sealed class SqLiteJsonCacheManager : ISqLiteJsonCacheManager
{
  private readonly string _connectionString;

  public SqLiteJsonCacheManager(string path)
  {
    _connectionString = new SqliteConnectionStringBuilder { DataSource = path }.ToString();
    using var connection = Open();
    using var command = connection.CreateCommand();
    command.CommandText = "CREATE TABLE IF NOT EXISTS objects(hash TEXT PRIMARY KEY, content TEXT NOT NULL)";
    command.ExecuteNonQuery();
  }

  public string? GetObject(string id) => (string?)Query("SELECT content FROM objects WHERE hash = $id", id);

  public bool HasObject(string id) => Query("SELECT 1 FROM objects WHERE hash = $id", id) is not null;

  public void SaveObjects(IEnumerable<(string Id, string Json)> objects)
  {
    using var connection = Open();
    using var transaction = connection.BeginTransaction();
    using var command = connection.CreateCommand();
    command.CommandText = "INSERT OR IGNORE INTO objects(hash, content) VALUES ($id, $content)";
    var id = command.Parameters.Add("$id", SqliteType.Text);
    var content = command.Parameters.Add("$content", SqliteType.Text);
    foreach (var (objectId, json) in objects)
    {
      id.Value = objectId;
      content.Value = json;
      command.ExecuteNonQuery();
    }
    transaction.Commit();
  }

  private object? Query(string sql, string id)
  {
    using var connection = Open();
    using var command = connection.CreateCommand();
    command.CommandText = sql;
    command.Parameters.AddWithValue("$id", id);
    return command.ExecuteScalar();
  }

  private SqliteConnection Open()
  {
    var connection = new SqliteConnection(_connectionString);
    connection.Open();
    return connection;
  }
}
