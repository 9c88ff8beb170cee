/*
 * Entry points for update checks on the application itself, on installed connectors, or on one
 * slug.
 */
namespace Speckle.Desktop.Services.Updates;

public interface IUpdateProcess
{
  Task<bool> CheckForSelfUpdates(bool restart);

  Task<bool> CheckForInstalledConnectorUpdates();

  Task<bool> CheckForUpdates(string slug, bool restart);
}
