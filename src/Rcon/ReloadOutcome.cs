/*
 * Immutable success-or-failure result with a user-facing message, created through two factories.
 */
namespace ConfigSync.Rcon;

internal sealed record ReloadOutcome(bool IsSuccess, string Message)
{
    public static ReloadOutcome Success(string message) => new(true, message);

    public static ReloadOutcome Failure(string message) => new(false, message);
}
