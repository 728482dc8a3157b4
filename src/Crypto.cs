/*
 * Encrypts and decrypts strings with AES under a key derived from a shared secret, and hashes
 * strings with SHA-512. Encryption emits a base64 block laid out as a four-byte IV length, then
 * the IV, then the ciphertext. Decryption reads that layout back through ReadByteArray before
 * decrypting the rest. Both directions derive the key with the same static salt, so a ciphertext
 * decrypts only with the same secret and salt.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
namespace SolvoFen {
    public class Crypto {
        public const string VSalt = "{SALT_PLACEHOLDER}";
        // placeholder salt, set per deployment
        private static byte[] _salt = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        public static string Encrypt(string plainText, string sharedSecret) {
            return EncryptStringAES(plainText, sharedSecret);
        }
        public static string Decrypt(string cipherText, string sharedSecret) {
            return DecryptStringAES(cipherText, sharedSecret);
        }

        public static string EncryptStringAES(string plainText, string sharedSecret) {
            string outStr = "";
            // Empty text or an empty secret returns an empty string without encrypting anything.
            if (!string.IsNullOrEmpty(plainText) && !string.IsNullOrEmpty(sharedSecret)) {
                RijndaelManaged aesAlg = null;
                try {
                    Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);
                    aesAlg = new RijndaelManaged();
                    // KeySize is in bits, so the default of 256 asks PBKDF2 for 32 bytes. The IV
                    // is left as the random one that RijndaelManaged generates.
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                    using (MemoryStream msEncrypt = new MemoryStream()) {
                        // BitConverter writes the length in machine byte order, and ReadByteArray
                        // reads it back with the same converter. With the default 16-byte IV, the
                        // output starts with 4 + 16 header bytes.
                        msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, 4);
                        msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
                            using (StreamWriter swEncrpt = new StreamWriter(csEncrypt)) {
                                swEncrpt.Write(plainText);
                            }
                        }
                        // This is read only after the crypto stream is disposed, which writes the
                        // final padded block; ToArray still works on the closed memory stream.
                        outStr = Convert.ToBase64String(msEncrypt.ToArray());
                    }
                } finally {
                    if (aesAlg != null)
                        aesAlg.Clear();
                }
            }
            return outStr;
        }
        public static string DecryptStringAES(string cipherText, string sharedSecret) {
            string plaintext = "";
            // Any failure, such as bad base64, a wrong secret or a corrupt block, is logged and
            // leaves the result empty. Callers therefore get an empty string both on failure and
            // for empty input.
            if (!string.IsNullOrEmpty(cipherText) && !string.IsNullOrEmpty(sharedSecret)) {
                RijndaelManaged aesAlg = null;
                try {
                    Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);
                    byte[] bytes = Convert.FromBase64String(cipherText);
                    using (MemoryStream msDecrypt = new MemoryStream(bytes)) {
                        aesAlg = new RijndaelManaged();
                        aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                        aesAlg.IV = ReadByteArray(msDecrypt);
                        ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt)) {
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }

                    }
                } catch (Exception ex) {
                    MqEventLog.LogError(ex);
                } finally {
                    if (aesAlg != null)
                        aesAlg.Clear();
                }
            }
            return plaintext;
        }
        /// <summary>
        /// Reads a four-byte length prefix and then exactly that many bytes. A negative length, or
        /// one longer than what remains in a seekable stream, throws before anything is allocated;
        /// for example, with 36 bytes left, a prefix of 16 passes.
        /// </summary>
        private static byte[] ReadByteArray(Stream s) {
            var rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length) {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }
            int length = BitConverter.ToInt32(rawLength, 0);
            if (length < 0 || (s.CanSeek && length > s.Length - s.Position)) {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }
            var buffer = new byte[length];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length) {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }
        
        /// <summary>
        /// Returns the uppercase hex SHA-512 of the UTF-8 bytes with a 0x prefix. BitConverter
        /// gives AB-CD style pairs and the hyphens are removed, so the result is 2 + 128
        /// characters.
        /// </summary>
        public static string Hash_SHA512Hex(string data) {
            byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(data);
            using (System.Security.Cryptography.SHA512 shaM = System.Security.Cryptography.SHA512.Create()) {
                shaM.ComputeHash(dataBytes);
                return "0x" + BitConverter.ToString(shaM.Hash).Replace("-", "");
            }
        }
    }
}
