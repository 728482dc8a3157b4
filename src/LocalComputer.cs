/*
 * Reports facts about the machine the process runs on: its first IPv4 address, free space on the
 * system drive, total CPU load, available memory and a host summary string. All members are
 * static. The IP address is looked up once and cached in a static field, while the other values
 * are sampled on each call. Except for IPAddress, each method logs exceptions and returns 0 or an
 * empty string instead of throwing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Management;

namespace SolvoFen
{
    public class LocalComputer
    {
        #region public methods
        /// <summary>
        /// Stays empty until a lookup finds an IPv4 address; if none is found, the DNS lookup is
        /// repeated on every later call.
        /// </summary>
        private static string _ipadd = "";

        public static string IPAddress()
        {
            if (string.IsNullOrEmpty(_ipadd))
            {
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress ip in host.AddressList)
                {
                    // Only IPv4 addresses are taken, the first in the order DNS returns them; IPv6
                    // entries are skipped.
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        _ipadd = ip.ToString();
                        break;
                    }
                }
                if (string.IsNullOrEmpty(_ipadd))
                {
                    MqEventLog.LogWarning("No network adapters with an IPv4 address in the system!");
                }
            }
            return _ipadd;
        }

        public static int GetFreeSpacePercentage(out decimal freeSpaceInGB)
        {
            int result = 0;
            freeSpaceInGB = 0;
            try
            {
                // The system drive is found by matching the root of the System folder path, e.g.
                // "C:\", against each DriveInfo.Name.
                string systemDriveName = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    if (drive.Name == systemDriveName)
                    {
                        // A system drive that is not ready leaves both results at 0.
                        if (!drive.IsReady)
                        {
                            break;
                        }

                        long spaceInBytes = drive.AvailableFreeSpace;
                        // Multiplying by 100 before dividing keeps integer division from
                        // truncating to 0; e.g. 50 GB free of 200 GB gives 25. The GB figure below
                        // is also computed with long division before becoming decimal, so 1.9 GB
                        // free reports 1.
                        result = (int)(spaceInBytes * 100 / drive.TotalSize);
                        //convert them to GB
                        freeSpaceInGB = spaceInBytes / (1024L * 1024 * 1024);
                        //we should find a single system drive, so break before finishing.
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return result;
        }

        public static float GetCPUUsagePercentage()
        {
            float result = 0;

            try
            {
                // A fresh rate counter's first NextValue only primes it, so the value is read
                // after a 500 ms sample.
                using (PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total"))
                {
                    cpuCounter.NextValue();
                    System.Threading.Thread.Sleep(500);
                    result = cpuCounter.NextValue();
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return result;
        }

        public static float GetAvailableMemory()
        {
            float result = 0;

            try
            {
                // Available MBytes is not a rate counter, so a single read gives the current value
                // in megabytes.
                using (PerformanceCounter ramCounter = new PerformanceCounter("Memory", "Available MBytes"))
                {
                    result = ramCounter.NextValue();
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return result;
        }

        public static string GetComputerInfo()
        {
            string result = "";
            try
            {
                // IPAddress itself does not catch DNS failures, so they are logged here and an
                // empty string is returned.
                result = "Host: " + Dns.GetHostName() + "| IP Address: " + LocalComputer.IPAddress();
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return result;
        }
        #endregion
    }
}
