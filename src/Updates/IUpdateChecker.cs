/*
 * Declares update steps for a slug and channel: checking for a version, preparing it, and
 * finalizing with optional restart.
 */
using Speckle.Sdk;

namespace Speckle.Desktop.Services.Updates;

public interface IUpdateChecker
{
  Task<SpeckleVersion> CheckForUpdatesAsync(string slug, string channel);

  Task<bool> PrepareUpdateAsync(string slug, SpeckleVersion version);

  bool FinalizeUpdate(bool needRestart);

  void Dispose();
}
