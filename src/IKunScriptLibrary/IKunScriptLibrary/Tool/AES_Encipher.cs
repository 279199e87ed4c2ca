/*
 * Encrypts and decrypts UTF-8 text with AES, carrying ciphertext as Base64. Both methods build the
 * cipher through CreateAes, so the same key and iv strings always derive the same key and vector.
 * A round trip works only with the same pair on both sides.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace IKunScriptLibrary
{
    /// <summary>
    /// AES加密解密 (CBC, PKCS7)，密文为Base64
    /// </summary>
    public class AES_Encipher
    {
        public static string Encrypt(string text, string key, string iv = null)
        {
            using (Aes aes = CreateAes(key, iv))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                // PKCS7 pads to whole 16-byte blocks, so the 5-byte "hello" encrypts to 16 bytes,
                // which is 24 Base64 characters.
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string text, string key, string iv = null)
        {
            using (Aes aes = CreateAes(key, iv))
            {
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// 密钥为key的SHA-256，向量为iv的SHA-256前16字节，没有iv时为16个0
        /// </summary>
        private static Aes CreateAes(string key, string iv)
        {
            // Only the hasher is disposed here; the returned Aes belongs to the caller, which
            // disposes it with using.
            using (SHA256 sha256 = SHA256.Create())
            {
                Aes aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(key));
                byte[] ivBytes = new byte[16];
                if (iv != null)
                {
                    Array.Copy(sha256.ComputeHash(Encoding.UTF8.GetBytes(iv)), ivBytes, 16);
                }
                aes.IV = ivBytes;
                return aes;
            }
        }
    }
}
