using System.Security.Cryptography;
using System.Text;

namespace ConfigSync.Rcon;

/// <summary>
/// Protects RCON passwords at rest using Windows DPAPI (CurrentUser scope).
/// Only the same Windows user account on the same machine can decrypt.
/// </summary>
internal static class PasswordProtector
{
    // Extra entropy that is mixed into DPAPI so that something only this tool can reproduce is required.
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("ConfigSync.Rcon.v1");

    /// <summary>Encrypts <paramref name="plaintext"/> and returns a Base64 string suitable for JSON storage.</summary>
    public static string Protect(string plaintext)
    {
        // UTF-8 here must match the decoding in Unprotect, or the round trip would not reproduce
        // the password.
        var plainBytes = Encoding.UTF8.GetBytes(plaintext);
        // The same Entropy bytes are required to decrypt, so changing the string makes every
        // stored password unreadable.
        var encryptedBytes = ProtectedData.Protect(plainBytes, Entropy, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(encryptedBytes);
    }

    /// <summary>Decrypts a Base64 string that was produced by <see cref="Protect"/>.</summary>
    public static string Unprotect(string encryptedBase64)
    {
        // Throws on input that is not valid Base64; Unprotect throws if the data was protected
        // under another user or different entropy.
        var encryptedBytes = Convert.FromBase64String(encryptedBase64);
        var plainBytes = ProtectedData.Unprotect(encryptedBytes, Entropy, DataProtectionScope.CurrentUser);
        return Encoding.UTF8.GetString(plainBytes);
    }
}
