/*
 * Carries a model's existence flag and an optional object count.
 */
namespace Speckle.Desktop.Services.Downloader;

public record PreGetObjects(bool ModelExists, int? ObjectCount);
