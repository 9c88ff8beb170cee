// Stand-in server: `dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data <folder>]`.
StandInServer.Create(args).Run();
