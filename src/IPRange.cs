/*
 * Keeps a list of IP address ranges parsed with NetTools' IPAddressRange and answers whether an
 * address falls in any of them. The string constructor splits a semicolon-separated list and
 * passes each piece to Add. Add skips blank pieces and logs parse failures instead of throwing, so
 * one bad entry does not drop the others. IsInRange returns true on the first range that contains
 * the address.
 */
using System;
using System.Collections.Generic;
using NetTools;

namespace SolvoFen
{
    internal class IPRangeEntry
    {
        private uint from_IP;
        private uint to_IP;

        public IPRangeEntry(uint fromIP, uint toIP)
        {
            from_IP = fromIP;
            to_IP = toIP;
        }

        // Returns From IP address
        public uint FromIP { get { return from_IP; } }

        // Returns To IP address
        public uint ToIP { get { return to_IP; } }

    }

    public class IPRange
    {
        private List<IPAddressRange> _ipRanges = new List<IPAddressRange>();
        private const char IP_RANGES_SEPARATOR = ';';
        public IPRange() { }

        public IPRange(string strIPRanges)
        {
            // A null or empty string leaves the list empty, so every later IsInRange call returns
            // false.
            if (strIPRanges != null && strIPRanges.Length > 0)
            {
                // Empty pieces from a trailing or doubled ';' are harmless because Add ignores
                // whitespace-only input.
                string[] allIPRanges = strIPRanges.Split(IP_RANGES_SEPARATOR);
                foreach (string ipR in allIPRanges)
                {
                    Add(ipR);
                }
            }
            else
            {
                MqEventLog.LogWarning("No IP range filter specified \r\n");
            }
        }

        public void Add(string ipRange)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(ipRange))
                {
                    MqEventLog.LogInformation("Adding IP range: " + ipRange);

                    var ipRng = IPAddressRange.Parse(ipRange);
                    if (ipRng != null)
                        _ipRanges.Add(ipRng);
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
        }

        public bool IsInRange(string ipAddress)
        {
            bool returnValue = false;
            try
            {
                var ipAddr = IPAddressRange.Parse(ipAddress);
                foreach (var ipRange in _ipRanges)
                {
                    if (ipRange.Contains(ipAddr))
                    {
                        returnValue = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
            return returnValue;
        }
    }
}
