/*
 * Parses a list of IP ranges separated by semicolons into NetTools IPAddressRange objects and
 * checks addresses against them. The constructor splits the text and passes each piece to Add, and
 * Add keeps only the entries that parse. IsInRange then scans the stored ranges in insertion
 * order. Parse failures are logged through MqEventLog instead of being thrown.
 */
using NetTools;
using System.Collections.Generic;

namespace SolvoFen
{
    /// <summary>
    /// Holds a pair of uint bounds that are set once in the constructor and exposed through
    /// read-only properties.
    /// </summary>
    class IPRangeEntry
    {
        uint from_IP;
        uint to_IP;

        public IPRangeEntry(uint fromIP, uint toIP)
        {
            this.from_IP = fromIP;
            this.to_IP = toIP;
        }

        public uint FromIP
        {
            get
            {
                return this.from_IP;
            }
        }

        public uint ToIP
        {
            get
            {
                return this.to_IP;
            }
        }
    }

    public class IPRange
    {
        const char IP_RANGES_SEPARATOR = ';';
        /// <summary>
        /// Filled only through Add, which puts duplicates in again; IsInRange reads it but never
        /// changes it.
        /// </summary>
        List<IPAddressRange> _ipRanges = new List<IPAddressRange>();

        public IPRange()
        {

        }

        public IPRange(string strIPRanges)
        {
            if (strIPRanges != null && strIPRanges.Length > 0 )
            {
                string[] address = strIPRanges.Split(IP_RANGES_SEPARATOR);
                foreach (var item in address)
                {
                    this.Add(item);
                }
            }
            else
            {
                MqEventLog.LogWarning("No IP range filter specified \r\n");
            }
        }

        public void Add(string ipRange)
        {
            // Each bad entry is caught and logged here, so one malformed piece does not stop the
            // constructor loop from adding the rest.
            try
            {
                if (!string.IsNullOrWhiteSpace(ipRange))
                {
                    MqEventLog.LogInformation("Adding IP range: " + ipRange, MqEventLog.EventLogLevel.Debug);
                    var temp = IPAddressRange.Parse(ipRange);
                    if (temp != null)
                        _ipRanges.Add(temp);
                }
            }
            catch (System.Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        public bool IsInRange(string ipAddress)
        {
            bool IsInRange = false;
            try
            {
                // The address is parsed as a range, so a single address becomes a one-address
                // range that Contains can test. Null or malformed input throws, is logged, and
                // gives false, the same result as no match or an empty list.
                IPAddressRange ip = IPAddressRange.Parse(ipAddress);
                foreach (var item in _ipRanges)
                {
                    if (item.Contains(ip))
                    {
                        IsInRange = true;
                        break;
                    }
                }

            }
            catch (System.Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return IsInRange;
        }

    }
};
