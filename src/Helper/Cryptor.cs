/*
 * Encrypts a UTF-8 string with AES and returns it as Base64, and Decrypt reverses that. Each call
 * builds a fresh Aes instance with the same class-level key and a 16-byte IV, so Decrypt can only
 * read text that Encrypt produced with this key.
 */
using System.Security.Cryptography;
using System.Text;

namespace PartyMix.Helper
{
    public class Cryptor
    {
        private static readonly string key = "KEY_PLACEHOLDER!";

        // Hard-coded IV (Avoid using this for sensitive data)
        public static string Encrypt(string plainText)
        {
            using (Aes aesAlg = Aes.Create())
            {
                // The key's UTF-8 bytes must come to 16, 24 or 32 bytes, or the Key setter throws.
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = new byte[16];

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                        csEncrypt.Write(plainBytes, 0, plainBytes.Length);
                        // Writes the padded last block; without this call ToArray would be missing
                        // the final cipher block.
                        csEncrypt.FlushFinalBlock();
                        return Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
            }
        }

        // Hard-coded IV (Avoid using this for sensitive data)
        public static string Decrypt(string cipherText)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = new byte[16];

                using (var msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        // Base64 text is longer than the bytes it encodes, and padded ciphertext
                        // is never shorter than the plaintext, so this buffer always fits. For
                        // example, 5 plain bytes pad to one 16-byte block, which is 24 Base64
                        // characters, so a 24-byte buffer gets 5 bytes filled.
                        byte[] decryptedBytes = new byte[cipherText.Length];
                        // The returned count limits the decode to the bytes actually read, so
                        // unused buffer bytes never reach the string.
                        int decryptedByteCount = csDecrypt.ReadAtLeast(decryptedBytes, decryptedBytes.Length, throwOnEndOfStream: false);
                        return Encoding.UTF8.GetString(decryptedBytes, 0, decryptedByteCount);
                    }
                }
            }
        }
    }
}
