namespace ConfigSync.Rcon;

/// <summary>
/// Immutable snapshot of everything needed to open an RCON connection to a server.
/// </summary>
internal sealed record RconEndpoint(string Host, int Port, string EncryptedPasswordBase64);
