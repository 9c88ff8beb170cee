/*
 * Builds and starts a loopback-only web server for the desktop service's HTTP endpoints, registers
 * the SDK, authentication, logging, update and background services, and returns the built service
 * provider to the caller. Run does not block, because the server runs on a background task. A
 * fault on that task is logged and then ends the Windows Forms message loop, so the caller must be
 * running that loop for the shutdown to take effect.
 */
using System.Windows.Forms;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Speckle.Desktop.Services.Accounts;
using Speckle.Desktop.Services.ArchicadReceive;
using Speckle.Desktop.Services.Downloader;
using Speckle.Desktop.Services.Updates;
using Speckle.Sdk;
using Speckle.Sdk.Dependencies;

namespace Speckle.Desktop.Services;

public class DesktopWebHost
{
  public IServiceProvider Run(string[] args)
  {
    var builder = WebApplication.CreateBuilder(args);
    builder.WebHost.ConfigureKestrel(
      (_, options) =>
      {
        // Null removes Kestrel's request body cap, so large uploads are not rejected.
        options.Limits.MaxRequestBodySize = null; // if don't set default value is: 30 MB
        options.Limits.MaxRequestBufferSize = 10 * 1024 * 1024; // this effect only streams, if don't set default value is: 1 MB
        options.Limits.MaxResponseBufferSize = null; // no limit
        // Binding only to loopback keeps the server unreachable from other machines, and clients
        // must use this fixed port.
        options.ListenLocalhost(29364);
      }
    );
    builder.Host.UseDefaultServiceProvider(x =>
    {
      // With both checks off, scoped services can be resolved from the root provider, and
      // registration errors surface on first resolve instead of at Build.
      x.ValidateScopes = false;
      x.ValidateOnBuild = false;
    });
    builder.Services.AddSpeckleSdk(new Sdk.Application("DesktopService", "desktopservice"), "3", "Speckle.Services", typeof(Objects.Geometry.Point).Assembly);
    builder.Services.AddPowerBi();

    builder.Services.AddAuth();

    builder.Services.AddSpeckleLogging();

    builder.Services.AddHostedService<AccountUpdater>();
    builder.Services.AddHostedService<UpdateBackgroundService>();

    // allow cors as the kit sdk calls from the browser
    builder.Services.AddCors(options =>
    {
      // Any origin, method and header is accepted; UseCors must run before the endpoint mappings
      // below for this policy to apply to them.
      options.AddDefaultPolicy(policy => policy.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader());
    });

    builder.Services.AddUpdateServices();
    builder.Services.AddTransient<IHostObjectBuilder, HostObjectBuilder>();

    WebApplication app = builder.Build();
    app.UseCors();
    app.MapPowerBi();
    app.MapAuth();
    app.MapArchicadReceive();

    app.MapGet("/ping", () => Results.Ok());

    ILogger<DesktopWebHost> logger = app.Services.GetRequiredService<ILogger<DesktopWebHost>>();

    // RunAsync is not awaited, so Run returns at once while the server keeps serving; the
    // discarded continuation reacts only to faults.
    var task = app.RunAsync();
    _ = ListenForException(task, logger);

    return app.Services;
  }

  private static Task ListenForException(Task task, ILogger<DesktopWebHost> logger)
  {
    return task.ContinueWith(
      x =>
      {
        if (x.IsFaulted && x.Exception is not null)
        {
          // Flatten unwraps nested AggregateExceptions, so each root cause is logged as its own
          // entry before the application exits.
          foreach (Exception ex in x.Exception.Flatten().InnerExceptions)
          {
            logger.LogError(ex, "Unhandled exception");
          }
          System.Windows.Forms.Application.Exit();
        }
      },
      default,
      TaskContinuationOptions.OnlyOnFaulted,
      TaskScheduler.Default
    );
  }
}
