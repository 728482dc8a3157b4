// Stand-in for Mqsysutils40, an outside COM library of string and number helpers that cannot be
// had. Only the members SolvoFen calls, doing the work through System.Web and
// System.Security.Cryptography.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Mqsysutils40
{
    public class CMqStringManipulation
    {
        private const string CIPHER_PASSPHRASE = "Mqsysutils40.CMqStringManipulation";
        private static readonly byte[] CIPHER_SALT = Encoding.ASCII.GetBytes("MqEncrypt");

        public string URLEncode(string stringToEncode)
        {
            return HttpUtility.UrlEncode(stringToEncode);
        }

        public string URLDecode(string stringToDecode)
        {
            return HttpUtility.UrlDecode(stringToDecode);
        }

        public string MqHtmlEncode(ref string stringToEncode)
        {
            return HttpUtility.HtmlEncode(stringToEncode);
        }

        /// <summary>
        /// With skipIfAlready, a string that already starts and ends with surroundString is
        /// returned as is.
        /// </summary>
        public string SurroundString(string stringToSurround, string surroundString, ref bool skipIfAlready)
        {
            string value = stringToSurround ?? "";
            if (skipIfAlready && value.Length >= 2 * surroundString.Length && value.StartsWith(surroundString) && value.EndsWith(surroundString))
            {
                return value;
            }
            return surroundString + value + surroundString;
        }

        /// <summary>
        /// AES with a random IV placed before the cipher text, as Base64.
        /// </summary>
        public string MqEncrypt(ref string stringToEncrypt)
        {
            using (Aes aes = CreateAes())
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(stringToEncrypt ?? "");
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public string MqDecrypt(ref string stringToDecrypt)
        {
            byte[] data = Convert.FromBase64String(stringToDecrypt);
            using (Aes aes = CreateAes())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var crypto = new CryptoStream(new MemoryStream(data, iv.Length, data.Length - iv.Length), aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (var keyBytes = new Rfc2898DeriveBytes(CIPHER_PASSPHRASE, CIPHER_SALT, 1000))
            {
                aes.Key = keyBytes.GetBytes(32);
            }
            return aes;
        }
    }

    /// <summary>
    /// Created by MqCenUtils; none of its members is called.
    /// </summary>
    public class CMqNumberManipulation
    {
    }
}
