using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace SolvoFen
{
    public class MqUtils
    {
        /// <summary>
        /// Shortens a filename to a character limit while preserving the file extension
        /// and optionally ensuring it doesn't clash with another filename (e.g. in a file list)
        /// NOTE: this replaces the MqFileUtils function fnShortenFilenameToCharLimit() as moving the function here 
        /// will remove VB6 dependencies when it is invoked from other managed libs.
        /// </summary>
        /// <param name="charLimit">Max chars the shortened file name can be including the file extension</param>
        /// <param name="filenameWithExtension">The original name of the file to be shortened (eg. 'c:\MY\DIR\ThisIsMyVeryLongFilename.ext'). The full file path can be included in case sorting is required (eg. 'c:\MY\DIR\ThisIsMyVeryLongFilename.ext')</param>
        /// <param name="arrReservedFilenames">Filenames that must be inspected for clashes to ensure the returned name will be unique</param>
        /// <returns>A filename  eg. ThisIsMyVery.ext</returns>
        public static string ShortenFilenameToCharLimit(int charLimit, string filenameWithExtension, ArrayList arrReservedFilenames)
        {
            // Default to no change
            string sNewFilename = filenameWithExtension;

            // The length test uses the file name alone, and only the bare name is cut. A shortened
            // result never includes the directory.
            var sFilenameWithoutExt = Path.GetFileNameWithoutExtension(filenameWithExtension);
            var sExtension = Path.GetExtension(filenameWithExtension);

            string strReducedFilename = string.Empty;
            string strIterationSuffix = string.Empty;

            int filenameLength = Path.GetFileName(filenameWithExtension).Length;

            // Verify a shortening is required
            if (filenameLength > 0 && charLimit > 0 && filenameLength >= charLimit)
            {
                // File extension is preserved
                int extLength = Path.GetExtension(filenameWithExtension).Length;
                // Example: limit 10 and "LongFilename.txt" (16 characters). The limit drops to 6
                // after the 4-character extension, the name is cut to 5 characters, and the result
                // is "LongF.txt", one character under the limit. The cut throws
                // ArgumentOutOfRangeException if the extension is at least as long as the limit.
                int filenameNoExtLength = filenameLength - extLength;

                // Shorten the filename not the extension
                charLimit -= extLength;

                // Truncate the filename only and then rebuild filename + extension
                strReducedFilename = sFilenameWithoutExt.Substring(0, charLimit - 1);
                sNewFilename = strReducedFilename + sExtension;

                // Verify the reduced filename is not in the reserved names (if any were supplied)
                if (arrReservedFilenames != null && arrReservedFilenames.Contains(sNewFilename))
                {
                    // Ensure uniqueness by appending an iteration number until unique
                    int iteration = 2;
                    // The suffix overwrites the end of the cut name, so the length stays the same:
                    // "LongF" with " (2)" gives "L (2).txt". Reserved names are matched with
                    // ArrayList.Contains, so letter case matters.
                    while (arrReservedFilenames.Contains(sNewFilename))
                    {
                        strIterationSuffix = " (" + iteration + ")";

                        // Major edge case: if for some reason the iteration suffix ("file (2)") is longer than the shortened 
                        //                  filename itself ("file"). we need to handle it or else the Substring call below will 
                        //                  throw an exception.  In an extended rendition we could cause the initial subString 
                        //                  call to be smaller to compensate.
                        if (strIterationSuffix.Length > strReducedFilename.Length)
                        {
                            MqEventLog.LogError("ShortenFilenameToCharLimit() had to abort because the required unique tag ('" + strIterationSuffix + $"') was longer than the shortened filename ('{strReducedFilename}').");
                            sNewFilename = filenameWithExtension;
                            break;  // nothing more can be done here
                        }

                        sNewFilename = strReducedFilename.Substring(0,
                            strReducedFilename.Length - strIterationSuffix.Length) + strIterationSuffix + sExtension;

                        iteration++;
                    }
                }
			}

            return sNewFilename;
        }

        public static float GetCurrentCPUUsageAverage()
        {
            try
            {
                using (PerformanceCounter cpuCounter = new PerformanceCounter())
                {
                    cpuCounter.CategoryName = "Processor";
                    cpuCounter.CounterName = "% Processor Time";
                    cpuCounter.InstanceName = "_Total";
                    int i;
                    float sum = 0;

                    // The first NextValue only primes the counter and returns 0. The next three
                    // samples, each taken 200 ms after the one before, are averaged, so each call
                    // blocks for about 600 ms.
                    cpuCounter.NextValue();
                    for (i = 1; i <= 3; i++)
                    {
                        Thread.Sleep(200);
                        float val = cpuCounter.NextValue();
                        sum += val;
                    }   
                    return sum / 3;
                }
            }
            catch (Exception ex)
            {
                // Returning 0 on failure looks the same as a fully idle machine.
                MqEventLog.LogError(ex);
                return 0;
            }

        }
		
		/// <summary>
		/// returns the value from the local machine registry.
		/// NOTES: Opens key without Write rights.
		/// path - the path to the registry key
		/// keyName - the name of the value in that registry key
		/// Example: referenceds(path) : @"Software\Microsoft\Windows NT\CurrentVersion"
		///          referencedsKey(keyName) : "CSDVersion"
		/// </summary>
		public static object GetRegistryValue(string path, string keyName)
		{
			try 
			{
				// Opens the key read-only, in the registry view that matches the running process,
				// so a 32-bit process reads the redirected 32-bit view. A null result means a
				// missing key or value, or an error that was logged.
				using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(path))
				{
					// it is possible the above won't be able to find the key - e.g. if we do not have right to the key
					object obj = null;
					if (rk != null)
						obj = rk.GetValue(keyName);

					return obj;
				}
			} 
			catch (Exception err) 
			{
				MqEventLog.LogError(err);
				return null;
			}
		}
	}
}
