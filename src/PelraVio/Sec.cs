using System;
using System.Security.Cryptography;
using System.Text;

namespace PelraVio
{
    /// <summary>
    /// Password hash, and the cipher of the bodies sent to and from the server (AES-GCM: nonce,
    /// tag, cipher text). The backend stand-in (stubs/Backend) holds the same key and hash.
    /// </summary>
    public static class Sec
    {
        const string KeyText = "app-server-body-key-v1";
        const int NonceSize = 12;
        const int TagSize = 16;
        static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes(KeyText));

        // Lower-case hex SHA-256 of the UTF-8 text.
        public static string GetHashString(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        public static byte[] encryptToBytes(string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            byte[] result = new byte[NonceSize + TagSize + plain.Length];
            Span<byte> nonce = result.AsSpan(0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            using (AesGcm aes = new AesGcm(key, TagSize))
            {
                aes.Encrypt(nonce, plain, result.AsSpan(NonceSize + TagSize), result.AsSpan(NonceSize, TagSize));
            }
            return result;
        }

        // Null for bytes that are not this cipher's text (too short, or the tag does not check).
        public static string decryptToString(byte[] bytes)
        {
            if (bytes == null || bytes.Length < NonceSize + TagSize)
            {
                return null;
            }
            byte[] plain = new byte[bytes.Length - NonceSize - TagSize];
            try
            {
                using (AesGcm aes = new AesGcm(key, TagSize))
                {
                    aes.Decrypt(bytes.AsSpan(0, NonceSize), bytes.AsSpan(NonceSize + TagSize), bytes.AsSpan(NonceSize, TagSize), plain);
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
            return Encoding.UTF8.GetString(plain);
        }
    }
}
