using Microsoft.Extensions.DependencyInjection;
using Speckle.Desktop.Services.UI;

namespace Speckle.Desktop.Services.Updates;

/// <summary>
/// With a null provider this returns a completed false task instead of throwing.
/// </summary>
public static class UpdateManagerExtensions
{
  public static Task<bool>? CheckForUpdates(this IServiceProvider? serviceProvider)
  {
    var updateStipler = serviceProvider?.GetRequiredService<IUpdateProcess>();
    const bool RESTART = true;
    return updateStipler?.CheckForSelfUpdates(RESTART) ?? Task.FromResult(false);
  }
}
