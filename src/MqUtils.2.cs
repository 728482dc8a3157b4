/*
 * Static helpers that shorten a file name to a length limit without colliding with reserved names,
 * sample total processor usage, and read HKLM registry values. The CPU and registry helpers log
 * failures through MqEventLog and return 0 or null instead of throwing.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using ADODB;
using SolvoFen;
using Newtonsoft.Json;
using Scripting;

namespace SolvoFen
{
    public class MqUtils
    {
        public static string ShortenFilenameToCharLimit(int charLimit, string filenameWithExtension, ArrayList arrReservedFilenames)
        {
            string imgShortenedFilenameWithExtension = filenameWithExtension;
            string filenameOnly = Path.GetFileNameWithoutExtension(filenameWithExtension);
            string fileExtOnly = Path.GetExtension(filenameWithExtension);
            string newFilenameOnly = string.Empty;
            string extraTag = string.Empty;

            int originalImgFilenameLength = filenameWithExtension.Length;
            // Names exactly at the limit are shortened too. A zero or negative limit, or an empty
            // name, returns the input unchanged.
            if (originalImgFilenameLength > 0 && charLimit > 0 && originalImgFilenameLength >= charLimit)
            {
                int fileExtLength = Path.GetExtension(filenameWithExtension).Length;
                int remainingFilenameLength = originalImgFilenameLength - fileExtLength;  //eg. remaining filename length after removing extension
                // The extension's length, dot included, comes off the budget and Substring drops
                // one more character, so the result is one below the limit. The limit must be at
                // least the extension length plus one, or Substring throws. Example: limit 10 with
                // "abcdefghijkl.txt" gives 6, then "abcde" and "abcde.txt" (9 characters).
                charLimit -= fileExtLength;  //eg. 100 - /*extlength*/4 = 96
                newFilenameOnly = filenameOnly.Substring(0, charLimit - 1);
                imgShortenedFilenameWithExtension = newFilenameOnly + fileExtOnly;

                //if the shortened filename already exist, make it unique
                if (arrReservedFilenames != null)
                {
                    if (arrReservedFilenames.Contains(imgShortenedFilenameWithExtension))
                    {
                        int suffixNo = 2; //first duplication will be '2'
                        while (arrReservedFilenames.Contains(imgShortenedFilenameWithExtension))
                        {
                            extraTag = " (" + suffixNo.ToString() + ")";
                            if (extraTag.Length > newFilenameOnly.Length)
                            {
                                MqEventLog.LogError("ShortenFilenameToCharLimit() had to abort because the required unique tag (\'" + extraTag + "\') was longer than the shortened filename (\'" + newFilenameOnly + "\').");
                                imgShortenedFilenameWithExtension = filenameWithExtension; //use the unshortened filename otherwise it cause duplication in the next if contition below
                                break;
                            }
                            else
                            {
                                // The tag overwrites the tail of the shortened name, so the length
                                // stays the same. With "abcde.txt" reserved, " (2)" gives "a
                                // (2).txt", then " (3)" if that is reserved too. Contains compares
                                // the strings case-sensitively.
                                imgShortenedFilenameWithExtension = newFilenameOnly.Substring(0, newFilenameOnly.Length - extraTag.Length) + extraTag + fileExtOnly;
                                suffixNo++;
                            }
                        }
                    } //if (arrReservedFilenames.Contains(imgShortenedFilenameWithExtension))
                }  //if (arrReservedFilenames != null)        
            } //if (originalImgFilenameLength > 0 && charLimit > 0 && originalImgFilenameLength >= charLimit)

            return imgShortenedFilenameWithExtension;
        }

        public static float GetCurrentCPUUsageAverage()
        {
            try
            {
                PerformanceCounter myAppCpu = new PerformanceCounter();
                myAppCpu.CategoryName = "Processor";
                myAppCpu.CounterName = "% Processor Time";
                myAppCpu.InstanceName = "_Total";
                int i;
                float totalCPU = 0;

                // The first NextValue of a new counter has no earlier sample to compare with and
                // reads 0, so it is taken only to prime the counter.
                myAppCpu.NextValue();

                for (i = 1; i <= 3; i++)
                {
                    float myCounterValue = myAppCpu.NextValue();
                    totalCPU += myCounterValue;
                    // Three samples are taken with a 200 ms pause after each, so the call blocks
                    // about 600 ms. The result is their plain mean in percent.
                    System.Threading.Thread.Sleep(200);
                }
                return (totalCPU / 3);
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return 0;
            }
        }
        
        //used by clients to get the DataBaseName & RptDataBaseName from the registry
        public static object GetRegistryValue(string path, string keyName)
        {
            // Opens the key read-only under HKEY_LOCAL_MACHINE. A missing key, a missing value and
            // a logged exception all give null, so callers cannot tell these cases apart.
            try
            {
                Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path, false);
                object registryValue = null;

                if (registryKey != null)
                {
                    registryValue = registryKey.GetValue(keyName);
                }

                return (registryValue);

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return (null);
            }
        }        
    } //MqUtils
}
