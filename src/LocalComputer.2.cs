using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;


namespace SolvoFen
{
    //Methods which use the computer where the code is running (useful when debugging/developing)
    public class LocalComputer
    {

        /// <summary>
        /// Cached after the first success; an empty result is not cached, so the DNS lookup repeats
        /// on every call until an IPv4 address appears.
        /// </summary>
        private static string _ipadd = "";
        public static string IPAddress()
        {
            if (String.IsNullOrEmpty(_ipadd))
            {
                IPHostEntry host;
                host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress ip in host.AddressList)
                {
                    // ... Get only IPv4 address.
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                       _ipadd = ip.ToString();
                        break;
                    }
                }
                if (String.IsNullOrEmpty(_ipadd)){
                    MqEventLog.LogWarning("No network adapters with an IPv4 address in the system!");
                }

            }
            
            return _ipadd;
        }

        /// <summary>
        /// Use para calcular la cantidad de espacio disponible en Disco
        /// </summary>
        /// <returns></returns>
        public static int GetFreeSpacePercentage(out decimal freeSpaceInGB)
        {
            int ret = 0;
            freeSpaceInGB = 0;
            try
            {
                // Only the drive holding the Windows system folder is measured; other drives are
                // ignored.
                string drive = Path.GetPathRoot(Environment.GetFolderPath(
                          Environment.SpecialFolder.System));
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                foreach (DriveInfo d in allDrives)
                {
                    if (d.Name == drive)
                    {
                        if (!d.IsReady)
                        {
                            break;
                        }
                        long freeSpace = d.AvailableFreeSpace;
                        // Multiplying by 100 before dividing keeps the whole-number percentage: 50
                        // of 200 units free gives 25.
                        ret = (int)((freeSpace * 100) / d.TotalSize);
                        // Integer division by 1024 cubed floors the result before the decimal
                        // conversion, so the value is whole gigabytes of free bytes.
                        freeSpaceInGB = (decimal)(freeSpace / (1024L * 1024 * 1024));
                        break;
                    }
                }


            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return ret;
        }

        public static float GetCPUUsagePercentage()
        {
            float ret = 0;
            try
            {
                using (PerformanceCounter cpuCounter = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total"))
                {
                    // A freshly created counter's first NextValue for this rate counter is 0, so
                    // it only primes the counter and the value is read after a 500 ms sample.
                    cpuCounter.NextValue();
                    System.Threading.Thread.Sleep(500);
                    ret = cpuCounter.NextValue();
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return ret;
        }

        public static float GetAvailableMemory()
        {
            float ret = 0;
            try
            {
                using (PerformanceCounter cpuCounter = new System.Diagnostics.PerformanceCounter("Memory", "Available MBytes"))
                {
                    ret = cpuCounter.NextValue();
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return ret;
        }

        public static string GetComputerInfo()
        {
            string info = "";
            try
            {
                info = "Host: " + Dns.GetHostName() + "| IP Address: " + LocalComputer.IPAddress();
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return info;
        }

    }
}
