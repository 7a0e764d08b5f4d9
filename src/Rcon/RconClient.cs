using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ConfigSync.Rcon;

/// <summary>
/// Minimal RCON client implementing the Valve RCON protocol (little-endian TCP).
/// Connect → authenticate → execute commands → dispose.
/// </summary>
internal sealed class RconClient : IDisposable
{
    /// <summary>
    /// Upper bound on the length field of an incoming packet; larger values are treated as a
    /// protocol error instead of being allocated.
    /// </summary>
    private const int MaxPacketSize = 12800;

    private TcpClient? _tcp;
    private NetworkStream? _stream;
    /// <summary>
    /// IDs start at 1, so a real request never uses -1, which marks an auth failure.
    /// </summary>
    private int _nextId = 1;

    /// <summary>
    /// Opens a TCP connection and authenticates. Throws <see cref="RconConnectionException"/> on
    /// transport failures and <see cref="RconAuthenticationException"/> on wrong password.
    /// </summary>
    public async Task ConnectAndAuthenticateAsync(string host, int port, string password, TimeSpan timeout, CancellationToken cancellationToken)
    {
        _tcp = new TcpClient();
        // Each phase gets its own timeout, so connecting, sending and reading can each take up to
        // the full timeout.
        using var timeoutCts = new CancellationTokenSource(timeout);
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

        try
        {
            await _tcp.ConnectAsync(host, port, linkedCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested)
        {
            throw new RconConnectionException($"Connection to {host}:{port} timed out.");
        }
        catch (SocketException ex)
        {
            throw new RconConnectionException($"Could not connect to {host}:{port}: {ex.Message}", ex);
        }

        _stream = _tcp.GetStream();

        // Send auth request (SERVERDATA_AUTH).
        var id = NextId();
        await SendPacketAsync(id, (int)RconPacketType.Auth, password, timeout, cancellationToken).ConfigureAwait(false);

        // Some servers send an empty SERVERDATA_RESPONSE_VALUE before the auth response; skip it.
        // We read until we get a SERVERDATA_AUTH_RESPONSE, waiting up to 5 packets.
        RconPacket? authResponse = null;
        // At most five packets are read; anything that is not an auth response is discarded.
        for (var attempt = 0; attempt < 5; attempt++)
        {
            var packet = await ReadPacketAsync(timeout, cancellationToken).ConfigureAwait(false);
            if (packet.Type == (int)RconPacketType.ExecCommandOrAuthResponse) // SERVERDATA_AUTH_RESPONSE
            {
                authResponse = packet;
                break;
            }
            // Otherwise it is an empty RESPONSE_VALUE preamble — keep reading.
        }

        if (authResponse is null)
            throw new RconProtocolException("The server did not send an authentication response.");

        // The Valve spec signals auth failure with ID == -1.
        if (authResponse.Id == -1)
            throw new RconAuthenticationException("RCON authentication failed. Check the RCON password.");
    }

    /// <summary>
    /// Sends a command and returns the server's response body.
    /// </summary>
    public async Task<string> ExecuteCommandAsync(string command, TimeSpan timeout, CancellationToken cancellationToken)
    {
        if (_stream is null)
            throw new RconConnectionException("The RCON client is not connected.");

        var id = NextId();
        await SendPacketAsync(id, (int)RconPacketType.ExecCommandOrAuthResponse, command, timeout, cancellationToken).ConfigureAwait(false); // SERVERDATA_EXECCOMMAND
        var response = await ReadPacketAsync(timeout, cancellationToken).ConfigureAwait(false);
        return response.Body;
    }

    /// <summary>Returns the next packet ID and advances the counter.</summary>
    private int NextId()
    {
        return _nextId++;
    }

    private async Task SendPacketAsync(int id, int type, string body, TimeSpan timeout, CancellationToken cancellationToken)
    {
        if (_stream is null)
            throw new RconConnectionException("The RCON client is not connected.");

        var bodyBytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
        // Size counts id and type (4 bytes each), the body, and two null terminators; a 5-byte
        // body gives 8 + 5 + 2 = 15.
        var size = 8 + bodyBytes.Length + 1 + 1; // id(4) + type(4) + body + null + null

        // The leading four bytes hold the size field itself, which is not counted in size.
        var packet = new byte[4 + size];
        // BitConverter writes in machine byte order, which is little-endian on the Windows targets
        // this runs on.
        BitConverter.TryWriteBytes(packet.AsSpan(0, 4), size);
        BitConverter.TryWriteBytes(packet.AsSpan(4, 4), id);
        BitConverter.TryWriteBytes(packet.AsSpan(8, 4), type);
        bodyBytes.CopyTo(packet.AsSpan(12));
        // Two trailing null bytes are already zero from initialisation.

        using var timeoutCts = new CancellationTokenSource(timeout);
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);
        try
        {
            await _stream.WriteAsync(packet, linkedCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested)
        {
            throw new RconConnectionException("Timed out while sending an RCON command.");
        }
        catch (IOException ex)
        {
            throw new RconConnectionException($"Connection lost while sending an RCON command: {ex.Message}", ex);
        }
    }

    private async Task<RconPacket> ReadPacketAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        var sizeBuf = await ReadExactAsync(4, timeout, cancellationToken).ConfigureAwait(false);
        var size = BitConverter.ToInt32(sizeBuf);

        // The minimum of 10 is id, type and two nulls with an empty body.
        if (size < 10 || size > MaxPacketSize)
            throw new RconProtocolException($"Received an invalid RCON packet size ({size}).");

        var body = await ReadExactAsync(size, timeout, cancellationToken).ConfigureAwait(false);
        var id = BitConverter.ToInt32(body, 0);
        var type = BitConverter.ToInt32(body, 4);
        // Body bytes from index 8 up to (but not including) the two trailing null bytes.
        var stringLen = size - 8 - 2;
        var strBody = stringLen > 0 ? Encoding.UTF8.GetString(body, 8, stringLen) : string.Empty;

        return new RconPacket(id, type, strBody);
    }

    private async Task<byte[]> ReadExactAsync(int count, TimeSpan timeout, CancellationToken cancellationToken)
    {
        if (_stream is null)
            throw new RconConnectionException("The RCON client is not connected.");

        using var timeoutCts = new CancellationTokenSource(timeout);
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

        var buffer = new byte[count];
        var offset = 0;
        try
        {
            while (offset < count)
            {
                // One read can return fewer bytes than asked, so the loop runs until the buffer is
                // full or the stream ends.
                var read = await _stream.ReadAsync(buffer.AsMemory(offset, count - offset), linkedCts.Token).ConfigureAwait(false);
                // Zero bytes means the remote end closed the stream, which would otherwise loop
                // forever.
                if (read == 0)
                    throw new RconConnectionException("The connection was closed unexpectedly by the server.");
                offset += read;
            }
        }
        catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested)
        {
            throw new RconConnectionException("Timed out while waiting for an RCON response.");
        }
        catch (IOException ex)
        {
            throw new RconConnectionException($"Connection lost while reading an RCON response: {ex.Message}", ex);
        }

        return buffer;
    }

    public void Dispose()
    {
        _stream?.Dispose();
        _tcp?.Dispose();
    }
}
