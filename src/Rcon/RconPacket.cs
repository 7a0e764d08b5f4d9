namespace ConfigSync.Rcon;

/// <summary>
/// A received RCON packet, parsed into its component fields.
/// </summary>
/// <param name="Id">Packet ID echoed back by the server (-1 signals authentication failure on an auth response).</param>
/// <param name="Type">Raw type integer from the wire.</param>
/// <param name="Body">The UTF-8 string body of the packet, or empty string if there is none.</param>
internal sealed record RconPacket(int Id, int Type, string Body);

/// <summary>Base class for all RCON failures.</summary>
internal abstract class RconException : Exception
{
    /// <summary>
    /// The inner exception is optional, so wrapped socket or IO errors keep their original cause.
    /// </summary>
    protected RconException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>Thrown when the TCP connection or socket read/write fails.</summary>
internal sealed class RconConnectionException : RconException
{
    /// <summary>
    /// Raised for timeouts, closed streams, socket and IO errors, and use before connecting.
    /// </summary>
    public RconConnectionException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>Thrown when the RCON password is incorrect.</summary>
internal sealed class RconAuthenticationException : RconException
{
    /// <summary>
    /// Raised only when the auth response carries ID -1.
    /// </summary>
    public RconAuthenticationException(string message) : base(message) { }
}

/// <summary>Thrown when the TCP stream produces data that violates the RCON protocol.</summary>
internal sealed class RconProtocolException : RconException
{
    /// <summary>
    /// Raised for an out-of-range size field or a missing auth response within the read limit.
    /// </summary>
    public RconProtocolException(string message) : base(message) { }
}
