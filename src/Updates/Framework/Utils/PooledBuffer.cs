/*
 * Rents a shared-pool array of at least minimumLength for a using scope and hands it back on
 * Dispose.
 */
using System.Buffers;

namespace Speckle.Desktop.Services.Updates.Framework.Utils;

internal readonly struct PooledBuffer<T>(int minimumLength) : IDisposable
{
  public T[] Array { get; } = ArrayPool<T>.Shared.Rent(minimumLength);

  public void Dispose() => ArrayPool<T>.Shared.Return(Array);
}
