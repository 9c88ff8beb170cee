/*
 * Extension helpers that turn a string into bytes, using UTF-8 unless an encoding is given, and
 * bytes into Base64 text.
 */
using System.Text;

namespace Speckle.Desktop.Services.Updates.Framework.Utils.Extensions;

internal static class StringExtensions
{
  public static byte[] GetBytes(this string input, Encoding encoding) => encoding.GetBytes(input);

  public static byte[] GetBytes(this string input) => GetBytes(input, Encoding.UTF8);

  public static string ToBase64(this byte[] data) => Convert.ToBase64String(data);
}
