/*
 * Drains a blocking collection of elements into numbered element files in a fresh temporary
 * folder, then runs the external converter on that folder and waits for it to exit.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Speckle.Desktop.Services.ArchicadReceive;

/// <summary>
/// Writes each element's file (element_N.gdl) into a new output folder, then runs the converter at
/// ConverterPath with that folder and waits for it.
/// </summary>
public sealed class FileConverter
{
  public required string ConverterPath { get; init; }
  public string OutputRootDir { get; private set; } = string.Empty;

  public async Task Convert(BlockingCollection<ArchicadElement> elements, CancellationToken cancellationToken)
  {
    // Set before any file is written, so callers can find the folder even when a later step
    // throws.
    OutputRootDir = Directory.CreateTempSubdirectory("archicad-receive-").FullName;
    int index = 0;
    // Blocks until the producer marks the collection complete, and the converter starts only after
    // that, so a producer that never completes it stalls this call.
    foreach (ArchicadElement element in elements.GetConsumingEnumerable(cancellationToken))
    {
      string path = Path.Combine(OutputRootDir, $"element_{index++}.gdl");
      await File.WriteAllTextAsync(path, element.ToString(), cancellationToken).ConfigureAwait(false);
    }

    using Process process = Process.Start(new ProcessStartInfo(ConverterPath, [OutputRootDir]) { UseShellExecute = false })
      ?? throw new InvalidOperationException($"The converter {ConverterPath} did not start");
    await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
    if (process.ExitCode != 0)
    {
      throw new InvalidOperationException($"The converter {ConverterPath} failed with exit code {process.ExitCode}");
    }
  }
}
