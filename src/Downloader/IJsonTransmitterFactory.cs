/*
 * Creates a JsonTransmitter bound to a single project id.
 */
namespace Speckle.Desktop.Services.Downloader;

public interface IJsonTransmitterFactory
{
  JsonTransmitter Create(string projectId);
}
