/*
 * Merges progress from several sources into one reporter. Each Split returns a reporter whose
 * value is scaled by its multiplier, and the output receives the sum of the latest value from
 * every split.
 */
namespace Speckle.Desktop.Services.Updates.Framework.Utils;

internal sealed class ProgressMixer
{
  private readonly IProgress<double> _output;
  private readonly object _lock;
  private readonly Dictionary<int, double> _splitTotals;
  private int _splitCount;

  public ProgressMixer(IProgress<double> output)
  {
    _output = output;
    _lock = new();
    _splitTotals = new();
  }

  public IProgress<double> Split(double multiplier)
  {
    var index = _splitCount++;
    return new Progress<double>(
      p =>
      {
        lock (_lock)
        {
          // Each split keeps its own slot, so a new report replaces its earlier value. For
          // example, two 0.5 splits reporting 1.0 and 0.4 give 0.5 + 0.2 = 0.7.
          _splitTotals[index] = multiplier * p;
          _output.Report(_splitTotals.Values.Sum());
        }
      }
    );
  }
}
