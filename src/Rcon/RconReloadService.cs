/*
 * Runs short RCON sessions for the tools window. Each public method decrypts the endpoint's stored
 * password, opens its own RconClient, authenticates and sends one or two commands. It then turns
 * the result into a ReloadOutcome. Password problems and RconException become failure outcomes
 * instead of being thrown, so callers only read IsSuccess and Message. No state is shared between
 * calls, and each client is disposed when its method returns.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ConfigSync.Rcon;

/// <summary>
/// Stateless helpers for the RCON tools window.
/// </summary>
internal static class RconReloadService
{
    /// <summary>
    /// The same timeout is passed to the connect call and to each command separately, so an
    /// UnloadLoad reload can take up to three of these periods.
    /// </summary>
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(6);

    /// <summary>
    /// Only connects and authenticates, with no command sent, to check the host, port and password;
    /// exceptions other than RconException are not caught here.
    /// </summary>
    public static async Task<ReloadOutcome> TestConnectionAsync(RconEndpoint endpoint, CancellationToken cancellationToken)
    {
        if (!TryDecryptPassword(endpoint, out var password, out var errorMessage))
        {
            return ReloadOutcome.Failure(errorMessage);
        }

        // The using declaration disposes the client when the method exits, whether it returns a
        // success or a failure.
        using var client = new RconClient();
        try
        {
            await client.ConnectAndAuthenticateAsync(endpoint.Host, endpoint.Port, password, DefaultTimeout, cancellationToken).ConfigureAwait(false);
            return ReloadOutcome.Success("Connected and authenticated successfully.");
        }
        catch (RconException ex)
        {
            return ReloadOutcome.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Runs the configured reload sequence for a single plugin. Plugins
    /// without a reload method are skipped so the server isn't crashed.
    /// </summary>
    public static async Task<ReloadOutcome> ReloadPluginAsync(
        RconEndpoint endpoint,
        string pluginName,
        PluginReloadMethodType method,
        string customCommand,
        CancellationToken cancellationToken)
    {
        // Checked before the password is decrypted or any socket is opened, so a NotSupported plugin never
        // reaches the server.
        if (method == PluginReloadMethodType.NotSupported)
        {
            return ReloadOutcome.Failure("Live reload is not supported for this plugin. Skipped to avoid crashing the server.");
        }

        if (!TryDecryptPassword(endpoint, out var password, out var errorMessage))
        {
            return ReloadOutcome.Failure(errorMessage);
        }

        using var client = new RconClient();
        try
        {
            await client.ConnectAndAuthenticateAsync(endpoint.Host, endpoint.Port, password, DefaultTimeout, cancellationToken).ConfigureAwait(false);

            // Both commands go over the same authenticated connection, unload first. The load is
            // still sent if the unload response reports an error, because only an RconException
            // stops the sequence.
            if (method == PluginReloadMethodType.UnloadLoad)
            {
                var unloadResponse = await client.ExecuteCommandAsync(
                    "plugins.unload " + pluginName,
                    DefaultTimeout,
                    cancellationToken)
                    .ConfigureAwait(false);

                var loadResponse = await client.ExecuteCommandAsync(
                    "plugins.load " + pluginName,
                    DefaultTimeout,
                    cancellationToken)
                    .ConfigureAwait(false);

                return ReloadOutcome.Success(FormatResponses(
                    ("unload", unloadResponse),
                    ("load", loadResponse)));
            }

            // Every method other than UnloadLoad reaches this line, since NotSupported returned
            // earlier. A blank custom command falls back to the plugin name plus ".Reload", so
            // "Kits" sends "Kits.Reload".
            var command = string.IsNullOrWhiteSpace(customCommand) ? pluginName + ".Reload" : customCommand;
            var response = await client.ExecuteCommandAsync(
                command,
                DefaultTimeout,
                cancellationToken)
                .ConfigureAwait(false);

            // The label is the command text itself, so the result reads like "Kits.Reload: OK".
            return ReloadOutcome.Success(FormatResponses((command, response)));
        }
        catch (RconException ex)
        {
            return ReloadOutcome.Failure(ex.Message);
        }
    }

    public static async Task<ReloadOutcome> SendMessageAsync(
        RconEndpoint endpoint,
        string message,
        NotifyCommand command,
        CancellationToken cancellationToken)
    {
        if (!TryDecryptPassword(endpoint, out var password, out var errorMessage))
        {
            return ReloadOutcome.Failure(errorMessage);
        }

        // Any value other than Broadcast maps to ServerChat. The message follows after one space,
        // so Broadcast with "restart soon" sends "Broadcast restart soon".
        var prefix = command == NotifyCommand.Broadcast ? "Broadcast" : "ServerChat";

        using var client = new RconClient();
        try
        {
            await client.ConnectAndAuthenticateAsync(endpoint.Host, endpoint.Port, password, DefaultTimeout, cancellationToken).ConfigureAwait(false);
            var response = await client.ExecuteCommandAsync(prefix + " " + message, DefaultTimeout, cancellationToken).ConfigureAwait(false);
            // Some commands return an empty response, so a blank response is replaced with a
            // generic confirmation.
            return ReloadOutcome.Success(string.IsNullOrWhiteSpace(response) ? "Message sent." : response);
        }
        catch (RconException ex)
        {
            return ReloadOutcome.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Reports a missing password, or a failed Base64 decode or decryption, as a user-facing error
    /// instead of throwing. Other exception types from PasswordProtector propagate.
    /// </summary>
    private static bool TryDecryptPassword(RconEndpoint endpoint, out string password, out string error)
    {
        if (string.IsNullOrEmpty(endpoint.EncryptedPasswordBase64))
        {
            password = null;
            error = "No RCON password is configured for this server.";
            return false;
        }

        try
        {
            password = PasswordProtector.Unprotect(endpoint.EncryptedPasswordBase64);
            error = null;
            return true;
        }
        catch (Exception ex) when (ex is FormatException or System.Security.Cryptography.CryptographicException)
        {
            password = null;
            error = "Could not decrypt the stored RCON password: " + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Writes one line per labelled response and shows a blank response as OK. For example,
    /// ("unload", "") and ("load", "Loaded") become "unload: OK" and "load: Loaded" on separate
    /// lines.
    /// </summary>
    private static string FormatResponses(params (string Label, string Text)[] parts) =>
        string.Join(Environment.NewLine, parts.Select(p =>
            string.IsNullOrWhiteSpace(p.Text) ? p.Label + ": OK" : p.Label + ": " + p.Text));
}
