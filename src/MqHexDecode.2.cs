/*
 * Converts strings to and from %XX hex escapes with the Uri helpers. Decode unescapes valid
 * escapes and copies other characters, while Encode escapes every character.
 */
using System;

namespace SolvoFen
{
    public class MqHexDecode
    {
        public MqHexDecode()
        {
        }

        public static string Decode(string source)
        {
            string sDest = string.Empty;
            int i = 0;

            while (i < source.Length)
            {
                if (Uri.IsHexEncoding(source, i) == true)
                {
                    // HexUnescape advances i past the escape it reads, so only the else branch
                    // increments i itself; a stray % without two hex digits is copied as is.
                    sDest += (Uri.HexUnescape(source, ref i)).ToString();
                }
                else
                {
                    sDest += source[i++];
                }
            }

            return sDest;
        }

        public static string Encode(string source)
        {
            string sDest = string.Empty;

            var sChars = source.ToCharArray();
            for (var index = 0; index < sChars.Length; index++)
            {
                var sChar = sChars[index];
                sDest += Uri.HexEscape(sChar);
            }

            return sDest;
        }
    }
}
