// Stand-in for the SDK's double-precision matrix (Speckle.DoubleNumerics): row-major, points as
// columns (translation in M14, M24, M34), so a * b applies b first.
namespace Speckle.DoubleNumerics;

public readonly record struct Matrix4x4(
  double M11, double M12, double M13, double M14,
  double M21, double M22, double M23, double M24,
  double M31, double M32, double M33, double M34,
  double M41, double M42, double M43, double M44
)
{
  public static Matrix4x4 Identity { get; } = new(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

  public static Matrix4x4 FromArray(IReadOnlyList<double> v) =>
    new(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11], v[12], v[13], v[14], v[15]);

  public double[] ToArray() => [M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44];

  public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
  {
    double[] x = a.ToArray(), y = b.ToArray(), r = new double[16];
    for (int i = 0; i < 4; i++)
    {
      for (int j = 0; j < 4; j++)
      {
        for (int k = 0; k < 4; k++)
        {
          r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
        }
      }
    }
    return FromArray(r);
  }
}
