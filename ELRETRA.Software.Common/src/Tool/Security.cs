/*
 * Encrypts and decrypts UTF-8 text with DES and carries the ciphertext as Base64. CreateDES
 * derives both the key and the IV from the same string, so decryption succeeds only with the key
 * string used to encrypt. Transform pushes the bytes through a CryptoStream in either direction.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ELRETRA.Software.Common.Tool
{
    /// <summary>
    /// DES加密解密, Base64 ciphertext
    /// </summary>
    public class Security
    {
        public static string EncryptDES(string text, string key)
        {
            using (DESCryptoServiceProvider des = CreateDES(key))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(Transform(des.CreateEncryptor(), data));
            }
        }

        public static string DecryptDES(string cipher, string key)
        {
            using (DESCryptoServiceProvider des = CreateDES(key))
            {
                byte[] data = Convert.FromBase64String(cipher);
                return Encoding.UTF8.GetString(Transform(des.CreateDecryptor(), data));
            }
        }

        /// <summary>
        /// The key's bytes cut or padded to DES's 8 bytes, used as key and IV
        /// </summary>
        private static DESCryptoServiceProvider CreateDES(string key)
        {
            // A key shorter than 8 bytes is filled with zero bytes, and a longer one is cut off.
            // For example, "abc" gives its 3 bytes followed by 5 zeros, and any two keys with the
            // same first 8 UTF-8 bytes act alike.
            byte[] keyBytes = new byte[8];
            byte[] source = Encoding.UTF8.GetBytes(key);
            Array.Copy(source, keyBytes, Math.Min(source.Length, keyBytes.Length));
            return new DESCryptoServiceProvider() { Key = keyBytes, IV = keyBytes };
        }

        private static byte[] Transform(ICryptoTransform transform, byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The CryptoStream must be disposed before ms.ToArray, because disposing it writes
                // the final padded block; reading the stream earlier would lose that block.
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }

                return ms.ToArray();
            }
        }
    }
}
