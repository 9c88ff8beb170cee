/*
 * Request body naming the account, project, object to fetch and XML converter path.
 */
namespace Speckle.Desktop.Services.ArchicadReceive;

public record ArchicadReceiveRequest(
  string AccountId,
  string ProjectId,
  string ReferencedObject,
  string XmlConverterPath
);
