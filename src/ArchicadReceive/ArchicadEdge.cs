/*
 * Holds an edge between two zero-based vertex indices and formats it as an EDGE line.
 */
namespace Speckle.Desktop.Services.ArchicadReceive;

public record ArchicadEdge(int Start, int End)
{
  public int Count { get; set; } = 1;
  public bool Visible { get; set; }

  public override string ToString()
  {
    int visibility = Visible ? 0 : 1;
    // Indices print one-based and hidden edges write 1, so (0, 2) hidden gives "EDGE 1, 3, -1, -1,
    // 1".
    return $"EDGE {Start + 1}, {End + 1}, -1, -1, {visibility}";
  }
}
