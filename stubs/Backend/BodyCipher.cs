// Stand-in for the app's backend server: the cipher of request and reply bodies and the password hash, the same as the app's PelraVio.Sec (same key text).
using System;
using System.Security.Cryptography;
using System.Text;

namespace StandIn.Backend
{
    public static class BodyCipher
    {
        const string KeyText = "app-server-body-key-v1"; // the same text as in src/PelraVio/Sec.cs
        const int NonceSize = 12;
        const int TagSize = 16;
        static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes(KeyText));

        public static string Hash(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        public static byte[] Encrypt(string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            byte[] result = new byte[NonceSize + TagSize + plain.Length];
            RandomNumberGenerator.Fill(result.AsSpan(0, NonceSize));
            using (AesGcm aes = new AesGcm(key, TagSize))
                aes.Encrypt(result.AsSpan(0, NonceSize), plain, result.AsSpan(NonceSize + TagSize), result.AsSpan(NonceSize, TagSize));
            return result;
        }

        // Null for bytes that are not this cipher's text.
        public static string Decrypt(byte[] bytes)
        {
            if (bytes == null || bytes.Length < NonceSize + TagSize) return null;
            byte[] plain = new byte[bytes.Length - NonceSize - TagSize];
            try
            {
                using (AesGcm aes = new AesGcm(key, TagSize))
                    aes.Decrypt(bytes.AsSpan(0, NonceSize), bytes.AsSpan(NonceSize + TagSize), bytes.AsSpan(NonceSize, TagSize), plain);
            }
            catch (CryptographicException)
            {
                return null;
            }
            return Encoding.UTF8.GetString(plain);
        }
    }
}
