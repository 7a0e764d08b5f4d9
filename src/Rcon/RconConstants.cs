/*
 * Declares RCON packet type codes and chat notification commands.
 */
namespace ConfigSync.Rcon
{
    internal enum RconPacketType
    {
        ResponseValue = 0,
        /// <summary>
        /// Source RCON uses 2 for both sent commands and auth replies.
        /// </summary>
        ExecCommandOrAuthResponse = 2,
        Auth = 3,
    }

    internal enum NotifyCommand
    {
        Broadcast,
        ServerChat,
    }
}
