/*
 * Builds host content from a root Base using a converter path, with cancellation.
 */
using Speckle.Sdk.Models;

namespace Speckle.Desktop.Services.ArchicadReceive;

public interface IHostObjectBuilder
{
  Task<string> Build(Base rootObject, string converterPath, CancellationToken cancellationToken);
}
