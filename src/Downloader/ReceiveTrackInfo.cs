#nullable enable
namespace Speckle.Desktop.Services.Downloader;

/// <summary>
/// Tracking Information of Receive Operations
/// </summary>
/// <param name="Server">Server where the model is received from</param>
/// <param name="ProjectId">Id of the project</param>
/// <param name="Email">Email of the user doing the operation</param>
/// <param name="SourceApplication">Application doing the operation</param>
/// <param name="Version">Version of the plugin</param>
/// <param name="WorkspaceId">Id of the workspace (if any)</param>
/// <param name="WorkspaceName">Name of the workspace (if any)</param>
/// <param name="WorkspaceLogo">Logo of the workspace (if any)</param>
/// <param name="CanHideBranding">Whether the branding can be hidden or not</param>
/// <param name="WeakToken">A value that is correlated to the token, but is not a token</param>
public record ReceiveTrackInfo(
  string Server,
  string ProjectId,
  string Email,
  string SourceApplication,
  string Version,
  string? WorkspaceId,
  string? WorkspaceName,
  string? WorkspaceLogo,
  bool CanHideBranding,
  string? WeakToken
);
