/*
 * Exposes a POST endpoint that downloads a Speckle object for the given account and project,
 * passes it to the host object builder with the XML converter path, and replies with the output
 * root directory name. The account is resolved first because its server URL and token drive the
 * download.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Speckle.Sdk;
using Speckle.Sdk.Api;
using Speckle.Sdk.Credentials;

namespace Speckle.Desktop.Services.ArchicadReceive;

public static class ArchicadReceiveExtensions
{
  public static void MapArchicadReceive(this IEndpointRouteBuilder app) =>
    app.MapPost(
      "/v1/archicad-receive",
      async (
        HttpContext context,
        ArchicadReceiveRequest request,
        [FromServices] IAccountManager accountManager,
        [FromServices] IOperations operations,
        [FromServices] IHostObjectBuilder hostObjectBuilder
      ) =>
      {
        Account account = accountManager.GetAccount(request.AccountId);

        var speckleObject = await operations.Receive2(new Uri(account.serverInfo.url), request.ProjectId, request.ReferencedObject, account.token).ConfigureAwait(false);
        try
        {
          // Only exceptions thrown by Build are caught here, and only non-fatal ones; they become
          // a problem response carrying the exception message.
          string outputRootDirName = await hostObjectBuilder.Build(speckleObject, request.XmlConverterPath, CancellationToken.None).ConfigureAwait(false);
          return Results.Ok(outputRootDirName);
        }
        catch (Exception ex) when (!ex.IsFatal())
        {
          return Results.Problem(ex.Message);
        }
      }
    );
}
