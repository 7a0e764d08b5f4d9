// Stand-in for a game server's RCON endpoint: dotnet run --project stubs/RconServer -- <port> <password>
using RconServerStandIn;

if (args.Length != 2 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: RconServer <port> <password>");
    return 2;
}

using var server = new RconServer(args[1], port);
server.Start();
Console.WriteLine($"RCON stand-in listening on 127.0.0.1:{server.Port}; press Enter to stop.");
Console.ReadLine();
return 0;
