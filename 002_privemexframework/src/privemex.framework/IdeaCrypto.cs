/*
 * Encrypts a string with AES and decrypts it again, storing the 16-byte IV in front of the
 * ciphertext so DecryptAes needs only the key. Invalid arguments show a message box and return
 * null instead of throwing.
 */
using Privemex.Framework;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Privemex.Framework
{
	public class IdeaCrypto
	{
        /// <summary>
        /// The key must be 32 bytes (AES-256) and the IV 16 bytes; the text goes through a
        /// StreamWriter, so it is encoded as UTF-8.
        /// </summary>
        public byte[] EncryptAes(string plainText, byte[] Key, byte[] IV)
        {
            byte[] encrypted = null;
            if (plainText == null || plainText.Length <= 0)
            {
                System.Windows.MessageBox.Show("EncryptAes Data to encrypt cannot be empty");
                return null;
            }
            if (Key == null || Key.Length != 32)
            {
                System.Windows.MessageBox.Show("EncryptAes Key should be 32 bytes");
                return null;
            }
            if (IV == null || IV.Length != 16)
            {
                System.Windows.MessageBox.Show("EncryptAes IV should be 16 bytes");
                return null;
            }
            byte[] cipher;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // ToArray runs only after the StreamWriter is disposed, which also closes
                        // the CryptoStream and writes the final padded block.
                        cipher = msEncrypt.ToArray();
                    }
                }
                // Resizing the null array allocates the output, the IV followed by the ciphertext;
                // a 20-byte text gives 16 + 32 bytes.
                Array.Resize(ref encrypted, cipher.Length + aesAlg.IV.Length);
                Array.Copy(aesAlg.IV, 0, encrypted, 0, aesAlg.IV.Length);
                Array.Copy(cipher, 0, encrypted, aesAlg.IV.Length, cipher.Length);
            }
            return encrypted;
        }

        public string DecryptAes(byte[] cipherText, byte[] Key)
        {
            if (cipherText == null || cipherText.Length == 0)
            {
                System.Windows.MessageBox.Show("EncryptAes cipherText to decrypt cannot be empty");
                return null;
            }
            if (Key == null || Key.Length != 32)
            {
                System.Windows.MessageBox.Show("EncryptAes Key should be 32 bytes");
                return null;
            }
            string plaintext = null;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.Key = Key;
                // The first 16 bytes are the IV that EncryptAes wrote, and the rest is ciphertext.
                // A wrong key usually shows up as a CryptographicException during the read, which
                // propagates to the caller.
                aesAlg.IV = cipherText.Take(16).ToArray();
                cipherText = cipherText.Skip(16).Take(cipherText.Length - 16).ToArray();
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }
    }
}
