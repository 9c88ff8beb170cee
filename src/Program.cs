/*
 * Starts the desktop web host, creates a DesktopTooltip from the host's services, then runs the
 * Windows Forms message loop until the application exits.
 */
using Microsoft.Extensions.DependencyInjection;
using Speckle.Desktop.Services.UI.Windows;

namespace Speckle.Desktop.Services;

public static class Program
{
  [STAThread]
  public static void Main(string[] args)
  {
    ApplicationConfiguration.Initialize();
    IServiceProvider services = new DesktopWebHost().Run(args);
    using DesktopTooltip tooltip = ActivatorUtilities.CreateInstance<DesktopTooltip>(services);
    Application.Run();
  }
}
