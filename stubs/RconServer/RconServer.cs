// Stand-in for a game server's RCON endpoint (Valve RCON over TCP, little-endian), listening on
// 127.0.0.1 only. It keeps a set of loaded plugins that plugins.load and plugins.unload change,
// prints Broadcast and ServerChat messages, and records every command it receives.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RconServerStandIn;

public sealed class RconServer : IDisposable
{
    private const int ResponseValue = 0;
    private const int ExecCommandOrAuthResponse = 2;
    private const int Auth = 3;

    private readonly string _password;
    private readonly TcpListener _listener;
    private readonly HashSet<string> _loadedPlugins = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<string> _receivedCommands = [];
    private readonly CancellationTokenSource _stop = new();

    /// <param name="port">The port to listen on; 0 takes a free one, read back from Port after Start.</param>
    public RconServer(string password, int port = 0)
    {
        _password = password;
        _listener = new TcpListener(IPAddress.Loopback, port);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>Every command received after a successful authentication, in order.</summary>
    public IReadOnlyList<string> ReceivedCommands
    {
        get
        {
            lock (_receivedCommands)
                return _receivedCommands.ToList();
        }
    }

    public void Start()
    {
        _listener.Start();
        _ = AcceptLoopAsync();
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }

    private async Task AcceptLoopAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_stop.Token);
            }
            catch (Exception ex) when (ex is OperationCanceledException or SocketException or ObjectDisposedException)
            {
                return;
            }

            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var authenticated = false;
            try
            {
                while (await ReadPacketAsync(stream) is { } packet)
                {
                    if (packet.Type == Auth)
                    {
                        authenticated = packet.Body == _password;
                        // As such servers do: an empty RESPONSE_VALUE first, then the auth response,
                        // whose id is -1 for a wrong password.
                        await WritePacketAsync(stream, packet.Id, ResponseValue, string.Empty);
                        await WritePacketAsync(stream, authenticated ? packet.Id : -1, ExecCommandOrAuthResponse, string.Empty);
                    }
                    else if (packet.Type == ExecCommandOrAuthResponse && authenticated)
                    {
                        // Each reply goes out in one packet whatever its length, while Source RCON
                        // servers split replies that exceed 4096 bytes over several packets.
                        await WritePacketAsync(stream, packet.Id, ResponseValue, Execute(packet.Body));
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
            {
            }
        }
    }

    /// <summary>Runs one command against the server's state and gives the reply body.</summary>
    private string Execute(string command)
    {
        lock (_receivedCommands)
            _receivedCommands.Add(command);

        var space = command.IndexOf(' ');
        var verb = space < 0 ? command : command[..space];
        var argument = space < 0 ? string.Empty : command[(space + 1)..];
        // This stub knows only these four verbs, unlike a game server, which runs its full console
        // command set; every other command here gets an Unknown command reply.
        switch (verb.ToLowerInvariant())
        {
            case "plugins.load":
                lock (_loadedPlugins)
                    return _loadedPlugins.Add(argument) ? $"Plugin {argument} loaded." : $"Plugin {argument} is already loaded.";
            case "plugins.unload":
                lock (_loadedPlugins)
                    return _loadedPlugins.Remove(argument) ? $"Plugin {argument} unloaded." : $"Plugin {argument} is not loaded.";
            case "broadcast":
            case "serverchat":
                Console.WriteLine($"[{verb}] {argument}");
                return string.Empty;
            default:
                return $"Unknown command: {verb}";
        }
    }

    private static async Task<(int Id, int Type, string Body)?> ReadPacketAsync(NetworkStream stream)
    {
        var sizeBytes = new byte[4];
        if (!await ReadExactAsync(stream, sizeBytes))
            return null;

        var size = BinaryPrimitives.ReadInt32LittleEndian(sizeBytes);
        if (size < 10 || size > 4096)
            return null;

        var rest = new byte[size];
        if (!await ReadExactAsync(stream, rest))
            return null;

        return (
            BinaryPrimitives.ReadInt32LittleEndian(rest.AsSpan(0, 4)),
            BinaryPrimitives.ReadInt32LittleEndian(rest.AsSpan(4, 4)),
            Encoding.UTF8.GetString(rest, 8, size - 10));
    }

    private static async Task<bool> ReadExactAsync(NetworkStream stream, byte[] buffer)
    {
        var offset = 0;
        while (offset < buffer.Length)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(offset));
            if (read == 0)
                return false;
            offset += read;
        }

        return true;
    }

    private static Task WritePacketAsync(NetworkStream stream, int id, int type, string body)
    {
        var bodyBytes = Encoding.UTF8.GetBytes(body);
        var packet = new byte[4 + 10 + bodyBytes.Length];
        BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(0, 4), 10 + bodyBytes.Length);
        BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(4, 4), id);
        BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(8, 4), type);
        bodyBytes.CopyTo(packet, 12);
        return stream.WriteAsync(packet).AsTask();
    }
}
