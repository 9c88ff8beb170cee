/*
 * Shared types for the update framework: the result of a version check, a description of one
 * connector release, and exceptions for failures around the lock file, preparation and updater
 * launch. UpdateChecker consumes the result record and catches the launch and lock exceptions,
 * turning them into a false return.
 */
using System.IO.Compression;
using System.Net.Http.Json;
using System.Runtime.Versioning;
using System.Text.Json;
using Speckle.Desktop.Services.Updates.Framework.Utils;
using Speckle.Desktop.Services.Updates.Framework.Utils.Extensions;
using Speckle.Desktop.Services.Utils;
using Speckle.Sdk;

namespace Speckle.Desktop.Services.Updates.Framework;

/// <summary>
/// UpdateChecker deconstructs this result and returns LastVersion only when CanUpdate is true;
/// Versions is discarded there.
/// </summary>
public record CheckForUpdatesResult(IReadOnlyList<SpeckleVersion> Versions, SpeckleVersion? LastVersion, bool CanUpdate);

/// <summary>
/// Every property is required, so each initializer must set all six of them.
/// </summary>
public readonly struct ConnectorVersion
{
  public required string Number { get; init; }
  public required Uri Url { get; init; }
  public required int Os { get; init; }
  public required int Architecture { get; init; }
  public required DateTime Date { get; init; }
  public required bool Prerelease { get; init; }
}

public class LockFileNotAcquiredException : Exception
{
  public LockFileNotAcquiredException()
    : base("Could not acquire a lock file. Most likely, another instance of this application currently owns the lock file.") { }
}

public class PackageNotFoundException : Exception
{
  public Version? Version { get; }
}

public class UpdateNotPreparedException : Exception
{
  /// <summary>
  /// The message is built from the version before the body stores that same version in Version.
  /// </summary>
  public UpdateNotPreparedException(SpeckleVersion version)
    : base($"Update to version '{version}' is not prepared.") => Version = version;

  public SpeckleVersion Version { get; }
}

public class UpdaterAlreadyLaunchedException : Exception
{
  public UpdaterAlreadyLaunchedException()
    : base("Updater has already been launched, either by this or another instance of the application.") { }
}
