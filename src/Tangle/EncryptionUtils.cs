/*
 * String encryption with a key derived from a shared secret. Both directions run
 * Rfc2898DeriveBytes over the secret and the fixed salt, sized to the Rijndael key length, so both
 * ends must use the same secret and salt. Encryption writes a 4-byte IV length, the IV and then
 * the cipher text into one buffer and returns it as Base64. Decryption reads that layout back
 * through ReadByteArray before decrypting the rest. A null or empty text or secret returns null
 * instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Tangle
{
    public static class EncryptionUtils
    {
        public static string SharedSecret = "<shared-secret>";
        
        private static byte[] _salt = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 }; //Must have length >= 8
        public static bool UseEncryption = false;

        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(plainText) || string.IsNullOrEmpty(sharedSecret))
            {
                return null;
            }

            string cipherText = null;
            RijndaelManaged rijndaelCipher = null;

            try
            {
                Rfc2898DeriveBytes secretKey = new Rfc2898DeriveBytes(sharedSecret, _salt);
                rijndaelCipher = new RijndaelManaged();
                
                // KeySize is in bits, so dividing by 8 gives bytes; with the default 256-bit key
                // that is 32. The IV is the cipher instance's own, which is why it travels with
                // the cipher text.
                rijndaelCipher.Key = secretKey.GetBytes(rijndaelCipher.KeySize / 8);
                var encryptor = rijndaelCipher.CreateEncryptor(rijndaelCipher.Key, rijndaelCipher.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The prefix uses BitConverter's int encoding, which ReadByteArray decodes the
                    // same way. With the default 128-bit block the prefix holds 16, followed by 16
                    // IV bytes.
                    memoryStream.Write(BitConverter.GetBytes(rijndaelCipher.IV.Length), 0, 4);
                    memoryStream.Write(rijndaelCipher.IV, 0, rijndaelCipher.IV.Length);
                    
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        // Disposing the writer and crypto stream flushes the final padded block
                        // into memoryStream, so ToArray must come after these blocks close.
                        // ToArray still works once the MemoryStream is closed.
                        using (StreamWriter stream = new StreamWriter(cryptoStream))
                        {
                            stream.Write(plainText);
                        }
                    }

                    cipherText = Convert.ToBase64String(memoryStream.ToArray());
                }
            }
            finally
            {
                // Clear runs even when encryption throws, releasing the cipher's key material.
                rijndaelCipher?.Clear();
            }
            
            return cipherText;
        }

        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(sharedSecret)) { return null; }

            RijndaelManaged rijndaelCipher = null;
            string content = null;
            try
            {
                Rfc2898DeriveBytes secretKey = new Rfc2898DeriveBytes(sharedSecret, _salt);
                // Invalid Base64 throws FormatException here rather than returning null; only null
                // or empty inputs get the null result.
                byte[] numByteEncryptedData = Convert.FromBase64String(cipherText);
                using (MemoryStream memoryStream = new MemoryStream(numByteEncryptedData))
                {
                    rijndaelCipher = new RijndaelManaged();
                    rijndaelCipher.Key = secretKey.GetBytes(rijndaelCipher.KeySize / 8);
                    // Reads the length prefix and IV, which leaves the stream at the start of the
                    // cipher text that the CryptoStream then reads.
                    rijndaelCipher.IV = ReadByteArray(memoryStream);
                    
                    ICryptoTransform decryptor = rijndaelCipher.CreateDecryptor(rijndaelCipher.Key, rijndaelCipher.IV);
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader stream = new StreamReader(cryptoStream))
                        {
                            content = stream.ReadToEnd();
                        }
                    }
                }
            }
            finally
            {
                rijndaelCipher?.Clear();
            }
            
            return content;
        }

        // helper functions
        private static byte[] ReadByteArray(Stream s)
        {
            // Expects a 4-byte length as written by BitConverter, then exactly that many bytes; a
            // short read of either part throws SystemException.
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }
     
            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }
     
            return buffer;
        }
    }
}
