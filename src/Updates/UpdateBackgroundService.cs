/*
 * Checks for updates in a loop for the life of the host. The first check runs at once, and later
 * checks follow after the configured interval. The loop stops when stopping is requested.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Speckle.Desktop.Services.UI;
using Speckle.Sdk;

namespace Speckle.Desktop.Services.Updates;

public class UpdateBackgroundService : BackgroundService
{
  private readonly IServiceProvider _serviceProvider;
  private readonly ILogger<UpdateBackgroundService> _logger;
  private readonly int _updateIntervalMinutes;
  private readonly TimeSpan _updateInterval;

  public UpdateBackgroundService(
    IServiceProvider serviceProvider,
    ISettingsManager settingsManager,
    ILogger<UpdateBackgroundService> logger
  )
  {
    _serviceProvider = serviceProvider;
    _logger = logger;
    // The interval is read only once, at construction, so a changed setting takes effect only
    // after the service is created again.
    _updateIntervalMinutes = settingsManager.Load().Interval;
    _updateInterval = TimeSpan.FromMinutes(_updateIntervalMinutes);
  }

  protected override async Task ExecuteAsync(CancellationToken stoppingToken)
  {
    _logger.LogInformation($"Checking for updates every {_updateIntervalMinutes} minutes.");

    while (!stoppingToken.IsCancellationRequested)
    {
      // A fresh scope per pass disposes scoped services after each check. A failed check is logged
      // and the next one runs after the interval.
      try
      {
        using (var scope = _serviceProvider.CreateScope())
        {
          await scope.ServiceProvider.CheckForUpdates();
        }
      }
      catch (Exception ex) when (!ex.IsFatal())
      {
        _logger.LogError(ex, "Could not check for updates");
      }

      // Cancelling the token during the wait makes Task.Delay throw, which ends ExecuteAsync
      // without running a further check.
      await Task.Delay(_updateInterval, stoppingToken);
    }
  }
}
