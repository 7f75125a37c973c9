using System;
using System.Security.Cryptography;
using System.Text;

namespace TALTETRA.EncryptionUtility
{
    /// <summary>
    /// AES with a key fixed here, since the client that encrypts and the server that decrypts must
    /// agree on it. The text is Base64 of a random IV followed by the cipher text.
    /// </summary>
    public static class EncryptionUtility
    {
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("TALTETRA-Notification-Key-32Byte");

        public static string Encrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? string.Empty), aes.IV);
            var result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Null or empty text decrypts to an empty string, since fields left out of a request are
        /// still decrypted.
        /// </summary>
        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            var data = Convert.FromBase64String(text);
            using var aes = Aes.Create();
            aes.Key = Key;
            var iv = data.AsSpan(0, aes.BlockSize / 8);
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(iv.Length), iv));
        }
    }
}
