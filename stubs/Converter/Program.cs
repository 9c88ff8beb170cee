// Stand-in for the CAD host's converter program: `Converter.StandIn <folder>` reads the element
// files (*.gdl) in the folder and records what it converted in <folder>/converted.txt. Exit code 1
// without a folder, 2 when a file holds a line it does not know or no vertex.
string[] known = ["DEFINE", "BASE", "MATERIAL", "VERT", "EDGE", "PGON", "BODY"];
if (args.Length != 1 || !Directory.Exists(args[0]))
{
  Console.Error.WriteLine("Usage: Converter.StandIn <folder>");
  return 1;
}

List<string> record = [];
foreach (string file in Directory.GetFiles(args[0], "*.gdl").Order())
{
  List<string> keywords = File.ReadLines(file).Select(line => line.Split(' ')[0]).ToList();
  if (keywords.Any(k => !known.Contains(k)) || !keywords.Contains("VERT"))
  {
    Console.Error.WriteLine($"{file}: not an element file");
    return 2;
  }
  record.Add($"{Path.GetFileName(file)}: {keywords.Count(k => k == "VERT")} vertices, {keywords.Count(k => k == "EDGE")} edges, {keywords.Count(k => k == "PGON")} polygons");
}
File.WriteAllLines(Path.Combine(args[0], "converted.txt"), record);
return 0;
