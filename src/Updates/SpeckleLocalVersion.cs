// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace Speckle.Desktop.Services.Updates;

/// <summary>
/// Pairs an installed app's slug with the version read from the registry.
/// </summary>
public record SpeckleLocalVersion(Slug Slug, SpeckleVersion Version);
