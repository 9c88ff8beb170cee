/*
 * Strips the executable from the raw process command line so that only the argument text remains,
 * whether or not the path was quoted.
 */
namespace Speckle.Desktop.Services.Updates.Framework.Utils;

internal static class EnvironmentEx
{
  public static string GetCommandLineWithoutExecutable()
  {
    // The first command-line argument is the program path.
    var executable = Environment.GetCommandLineArgs().First();
    var executableQuoted = $"\"{executable}\"";
    var commandLine = Environment.CommandLine;

    // For example, "\"C:\\app.exe\" --x" loses the quoted path and trims to "--x". If neither
    // prefix matches, the full command line is returned unchanged.
    if (commandLine.StartsWith(executableQuoted, StringComparison.OrdinalIgnoreCase))
    {
      return commandLine[executableQuoted.Length..].Trim();
    }

    if (commandLine.StartsWith(executable, StringComparison.OrdinalIgnoreCase))
    {
      return commandLine[executable.Length..].Trim();
    }

    return commandLine;
  }
}
