// Stand-in for the outside package NetTools.IPAddressRange (not served here). Parses a single
// address, "begin-end" and CIDR "address/bits", for IPv4 and IPv6.
using System;
using System.Net;

namespace NetTools
{
    public class IPAddressRange
    {
        /// <summary>
        /// Unlike the NetTools class, which throws ArgumentException when the two addresses differ
        /// in family or begin lies above end, this stub takes any pair as given.
        /// </summary>
        public IPAddressRange(IPAddress begin, IPAddress end)
        {
            Begin = begin;
            End = end;
        }

        public IPAddress Begin { get; }

        public IPAddress End { get; }

        /// <summary>
        /// Throws FormatException when the text is not an address, a range or a CIDR block.
        /// </summary>
        public static IPAddressRange Parse(string ipRangeString)
        {
            string text = ipRangeString.Trim();
            int dash = text.IndexOf('-');
            if (dash > 0)
            {
                return new IPAddressRange(IPAddress.Parse(text.Substring(0, dash).Trim()), IPAddress.Parse(text.Substring(dash + 1).Trim()));
            }
            int slash = text.IndexOf('/');
            if (slash > 0)
            {
                byte[] address = IPAddress.Parse(text.Substring(0, slash).Trim()).GetAddressBytes();
                int bits = int.Parse(text.Substring(slash + 1).Trim());
                if (bits < 0 || bits > address.Length * 8)
                {
                    throw new FormatException("Invalid prefix length: " + text);
                }
                byte[] begin = new byte[address.Length];
                byte[] end = new byte[address.Length];
                for (int i = 0; i < address.Length; i++)
                {
                    int maskBits = Math.Max(0, Math.Min(8, bits - i * 8));
                    byte mask = (byte)(0xFF << (8 - maskBits));
                    begin[i] = (byte)(address[i] & mask);
                    end[i] = (byte)(address[i] | ~mask);
                }
                return new IPAddressRange(new IPAddress(begin), new IPAddress(end));
            }
            IPAddress single = IPAddress.Parse(text);
            return new IPAddressRange(single, single);
        }

        public bool Contains(IPAddressRange range)
        {
            return Compare(Begin, range.Begin) <= 0 && Compare(range.End, End) <= 0;
        }

        /// <summary>
        /// Addresses of different families never compare as inside each other.
        /// </summary>
        private static int Compare(IPAddress left, IPAddress right)
        {
            byte[] a = left.GetAddressBytes();
            byte[] b = right.GetAddressBytes();
            if (a.Length != b.Length)
            {
                return int.MaxValue;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return 0;
        }
    }
}
