/*
 * Converts between text and %XX hex escapes using System.Uri. Encode escapes every character;
 * Decode unescapes each valid %XX triplet and copies the other characters unchanged, so
 * Decode(Encode(s)) returns s for characters up to 0xFF.
 */
using System;

namespace SolvoFen
{
    public class MqHexDecode
    {
        public MqHexDecode() { }
        //---------------------------------------
        public static string Decode(string source)
        {
            string dest = string.Empty;
            int i = 0;
            do
            {
                if (System.Uri.IsHexEncoding(source, i))
                    dest += System.Uri.HexUnescape(source, ref i);
                else
                    dest += source[i++];
            }
            while (i < source.Length);

            return dest;
        }
        //---------------------------------------
        public static string Encode(string source)
        {
            string dest = string.Empty;
            foreach (var c in source)
                dest += System.Uri.HexEscape(c);
            return dest;
        }
    }
}
