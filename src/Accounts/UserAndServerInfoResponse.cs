/*
 * Shapes for deserializing a response whose data holds the active user and server info; both
 * levels are required.
 */
using Speckle.Sdk.Api.GraphQL.Models;
using Speckle.Sdk.Credentials;

namespace Speckle.Desktop.Services.Accounts;

public class UserAndServerInfoResponse
{
  public required UserAndServerInfoResponseData data { get; set; }
}

public class UserAndServerInfoResponseData
{
  public required UserInfo activeUser { get; set; }
  public required ServerInfo serverInfo { get; set; }
}
