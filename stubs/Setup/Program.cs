// Stand-in for an update package, an installer run as `<package> /VERYSILENT ... /DIR="<folder>"`:
// records its arguments in <folder>/setup-arguments.txt and puts a file (payload.txt) there.
// Exit code 1 without a /DIR= argument.
string? folder = args.LastOrDefault(a => a.StartsWith("/DIR=", StringComparison.OrdinalIgnoreCase))?["/DIR=".Length..];
if (folder is null)
{
  Console.Error.WriteLine("Usage: Setup.StandIn ... /DIR=<folder>");
  return 1;
}

File.WriteAllText(Path.Combine(folder, "setup-arguments.txt"), string.Join(' ', args) + Environment.NewLine);
File.WriteAllText(Path.Combine(folder, "payload.txt"), Environment.ProcessPath + Environment.NewLine);
return 0;
