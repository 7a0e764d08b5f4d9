// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData), for the test build on Linux
// only, where DPAPI throws PlatformNotSupportedException; the program itself keeps the real DPAPI.
// AES-GCM with a key derived from the user (or machine) and the entropy: other entropy, another user
// or altered data fail with a CryptographicException.
using System.Text;

namespace System.Security.Cryptography;

public enum DataProtectionScope
{
    CurrentUser,
    LocalMachine,
}

public static class ProtectedData
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        var protectedData = new byte[NonceSize + TagSize + userData.Length];
        var nonce = protectedData.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(DeriveKey(optionalEntropy, scope), TagSize);
        aes.Encrypt(nonce, userData, protectedData.AsSpan(NonceSize + TagSize), protectedData.AsSpan(NonceSize, TagSize));
        return protectedData;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        if (encryptedData.Length < NonceSize + TagSize)
            throw new CryptographicException("The data is too short to have been protected.");

        var userData = new byte[encryptedData.Length - NonceSize - TagSize];
        using var aes = new AesGcm(DeriveKey(optionalEntropy, scope), TagSize);
        aes.Decrypt(
            encryptedData.AsSpan(0, NonceSize),
            encryptedData.AsSpan(NonceSize + TagSize),
            encryptedData.AsSpan(NonceSize, TagSize),
            userData);
        return userData;
    }

    private static byte[] DeriveKey(byte[]? entropy, DataProtectionScope scope)
    {
        var owner = scope == DataProtectionScope.CurrentUser
            ? Environment.MachineName + "\\" + Environment.UserName
            : Environment.MachineName;
        return HMACSHA256.HashData(Encoding.UTF8.GetBytes(owner), entropy ?? []);
    }
}
