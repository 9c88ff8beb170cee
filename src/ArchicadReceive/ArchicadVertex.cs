/*
 * Holds one point and prints it as a VERT line with each coordinate fixed to six decimals, e.g.
 * 1.5 becomes 1.500000.
 */
namespace Speckle.Desktop.Services.ArchicadReceive;

public class ArchicadVertex
{
  public double X { get; set; }
  public double Y { get; set; }
  public double Z { get; set; }

  public ArchicadVertex(double x, double y, double z)
  {
    X = x;
    Y = y;
    Z = z;
  }

  public override string ToString() => $"VERT {X:F6}, {Y:F6}, {Z:F6}";
}
