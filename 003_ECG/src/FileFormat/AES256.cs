/*
 * One shared instance holds the key, while EncryptText and DecryptText each create their own Aes
 * object per call, so calls share no cipher state.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ECG.FileFormat
{
    /// <summary>
    /// Encrypts the stored server passwords with AES-256 (CBC): the text becomes base64 of a
    /// random IV followed by the cipher text. Null, empty or unreadable text decrypts to "".
    /// </summary>
    public class AES256
    {
        public static AES256 Instance { get; } = new AES256();

        private readonly byte[] _key;

        private AES256()
        {
            // The SHA-256 of a fixed text is 32 bytes, the AES-256 key size, and is the same in
            // every run, so text encrypted earlier still decrypts.
            using var sha = SHA256.Create();
            _key = sha.ComputeHash(Encoding.UTF8.GetBytes("ECG.FileFormat.AES256"));
        }

        public string EncryptText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            using var aes = Aes.Create();
            aes.Key = _key;
            // A fresh IV per call makes equal texts encrypt differently; the IV travels in the
            // first 16 bytes.
            aes.GenerateIV();
            using var encryptor = aes.CreateEncryptor();
            var plain = Encoding.UTF8.GetBytes(text);
            var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            var result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return Convert.ToBase64String(result);
        }

        public string DecryptText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            try
            {
                var data = Convert.FromBase64String(text);
                using var aes = Aes.Create();
                aes.Key = _key;
                var iv = new byte[16];
                // Data shorter than 16 bytes throws ArgumentException here, which the filter below
                // turns into "".
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using var decryptor = aes.CreateDecryptor();
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentException)
            {
                return "";
            }
        }
    }
}
