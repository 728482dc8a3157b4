using System;
using System.IO;
using SolvoFen;

namespace SolvoFen.Example
{
    /// <summary>
    /// Calls the library as a caller does: parses the location path given on the command line,
    /// compares two versions, and writes the results through MqFileLog.
    /// Usage: SolvoFen.Example.exe [location path] [version 1] [version 2]
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : "UK\\London\\HQ\\3\\301";
            string version1 = args.Length > 1 ? args[1] : "10.2.1";
            string version2 = args.Length > 2 ? args[2] : "10.10.0";

            LocationBase location = LocationBase.ParseLocation(path);
            bool greater = SolvoFen.Version.IsVersionGreater(version1, version2);

            string logFile = Path.Combine(Path.GetTempPath(), "SolvoFen.Example.log");
            using (MqFileLog log = new MqFileLog(logFile, false, false, false))
            {
                log.Log("Location: country={0}, city={1}, building={2}, floor={3}, room={4}", location.Country, location.City, location.Building_School, location.Floor, location.Room);
                log.Log("Version {0} is greater than {1}: {2}", version1, version2, greater);
            }

            Console.Write(File.ReadAllText(logFile));
            Console.WriteLine("Written to " + logFile);
            return 0;
        }
    }
}
