/*
 * Tests for TestConnectionAsync, ReloadPluginAsync and SendMessageAsync on RconReloadService, run
 * against a local RconServer that records each command it receives, in order. xUnit builds a new
 * instance for each test, so every test gets a freshly started server on its own port, and Dispose
 * shuts it down. Endpoint aims at that server on loopback, with the password passed through
 * PasswordProtector.Protect as the service expects.
 */
using System.Net;
using System.Net.Sockets;
using ConfigSync.Rcon;
using RconServerStandIn;

namespace ConfigSync.Tests;

/// <summary>The RCON jobs, through RconReloadService as the dialogs call it, against the RCON stand-in.</summary>
public sealed class RconTests : IDisposable
{
    private const string Password = "s3cret";
    private readonly RconServer _server = new(Password);

    public RconTests() => _server.Start();

    public void Dispose() => _server.Dispose();

    private RconEndpoint Endpoint(string password = Password) => new("127.0.0.1", _server.Port, PasswordProtector.Protect(password));

    /// <summary>
    /// A wrong password still connects, but fails authentication with a fixed message.
    /// </summary>
    [Fact]
    public async Task ConnectionTestAuthenticatesAndReportsAWrongPassword()
    {
        var ok = await RconReloadService.TestConnectionAsync(Endpoint(), CancellationToken.None);
        var wrong = await RconReloadService.TestConnectionAsync(Endpoint("other"), CancellationToken.None);

        Assert.True(ok.IsSuccess, ok.Message);
        Assert.False(wrong.IsSuccess);
        Assert.Equal("RCON authentication failed. Check the RCON password.", wrong.Message);
    }

    /// <summary>
    /// An empty stored password and one that cannot be decrypted both fail before any command
    /// reaches the server.
    /// </summary>
    [Fact]
    public async Task MissingOrUnreadablePasswordFailsWithoutConnecting()
    {
        var none = await RconReloadService.TestConnectionAsync(new RconEndpoint("127.0.0.1", _server.Port, ""), CancellationToken.None);
        var altered = Convert.FromBase64String(PasswordProtector.Protect(Password));
        // Flipping the lowest bit of the last byte corrupts the protected password while keeping
        // it valid Base64.
        altered[^1] ^= 1;
        var unreadable = await RconReloadService.SendMessageAsync(
            new RconEndpoint("127.0.0.1", _server.Port, Convert.ToBase64String(altered)), "hi", NotifyCommand.Broadcast, CancellationToken.None);

        Assert.Equal("No RCON password is configured for this server.", none.Message);
        Assert.StartsWith("Could not decrypt the stored RCON password", unreadable.Message);
        Assert.Empty(_server.ReceivedCommands);
    }

    /// <summary>
    /// UnloadLoad sends unload, then load. Each answer is prefixed with its step and joined by a
    /// newline, and an unload answer of "not loaded" still counts as success.
    /// </summary>
    [Fact]
    public async Task UnloadLoadSendsUnloadThenLoadAndReportsBothAnswers()
    {
        var outcome = await RconReloadService.ReloadPluginAsync(Endpoint(), "Shop", PluginReloadMethodType.UnloadLoad, "", CancellationToken.None);

        Assert.True(outcome.IsSuccess);
        Assert.Equal(["plugins.unload Shop", "plugins.load Shop"], _server.ReceivedCommands);
        Assert.Equal("unload: Plugin Shop is not loaded." + Environment.NewLine + "load: Plugin Shop loaded.", outcome.Message);
    }

    /// <summary>
    /// A whitespace-only custom command falls back to "&lt;plugin&gt;.Reload". NotSupported fails
    /// without sending anything, which is why only one command is recorded.
    /// </summary>
    [Fact]
    public async Task CustomCommandFallsBackToPluginReloadAndNotSupportedNeverConnects()
    {
        var custom = await RconReloadService.ReloadPluginAsync(Endpoint(), "Shop", PluginReloadMethodType.CustomCommand, " ", CancellationToken.None);
        var notSupported = await RconReloadService.ReloadPluginAsync(Endpoint(), "Shop", PluginReloadMethodType.NotSupported, "", CancellationToken.None);

        Assert.True(custom.IsSuccess);
        Assert.False(notSupported.IsSuccess);
        Assert.Equal(["Shop.Reload"], _server.ReceivedCommands);
    }

    /// <summary>
    /// The message follows the command word, and both kinds return the same success outcome.
    /// </summary>
    [Fact]
    public async Task MessagesGoAsBroadcastOrServerChat()
    {
        var broadcast = await RconReloadService.SendMessageAsync(Endpoint(), "Restart soon", NotifyCommand.Broadcast, CancellationToken.None);
        var chat = await RconReloadService.SendMessageAsync(Endpoint(), "Back up", NotifyCommand.ServerChat, CancellationToken.None);

        Assert.Equal(["Broadcast Restart soon", "ServerChat Back up"], _server.ReceivedCommands);
        Assert.Equal(ReloadOutcome.Success("Message sent."), broadcast);
        Assert.Equal(ReloadOutcome.Success("Message sent."), chat);
    }

    /// <summary>
    /// Port 0 lets the system choose a free port. The peer sends only the four bytes of 20000 as a
    /// packet size and holds the connection open while the client reads it.
    /// </summary>
    [Fact]
    public async Task OversizedPacketIsAProtocolErrorAndAClosedPortAConnectionFailure()
    {
        var peer = new TcpListener(IPAddress.Loopback, 0);
        peer.Start();
        var port = ((IPEndPoint)peer.LocalEndpoint).Port;
        var answer = Task.Run(async () =>
        {
            using var client = await peer.AcceptTcpClientAsync();
            await client.GetStream().WriteAsync(BitConverter.GetBytes(20000));
            await Task.Delay(500);
        });

        var oversized = await RconReloadService.TestConnectionAsync(new RconEndpoint("127.0.0.1", port, PasswordProtector.Protect(Password)), CancellationToken.None);
        // The peer's task is awaited before Stop, so the second attempt meets a port with no
        // listener.
        await answer;
        peer.Stop();
        var closed = await RconReloadService.TestConnectionAsync(new RconEndpoint("127.0.0.1", port, PasswordProtector.Protect(Password)), CancellationToken.None);

        Assert.Equal("Received an invalid RCON packet size (20000).", oversized.Message);
        Assert.StartsWith($"Could not connect to 127.0.0.1:{port}", closed.Message);
    }
}
