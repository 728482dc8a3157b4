using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace SolvoFen.Tests
{
    /// <summary>
    /// What the host machine would have set up: the server and tools folders in the registry,
    /// under a temporary root. BRAVOVIOInstallationPaths caches both for the process, so every
    /// test class sets this up before its first call; the keys are removed when the run ends.
    /// </summary>
    public abstract class HostTest
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "solvofen-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string ServerFolder = Path.Combine(Root, "server") + Path.DirectorySeparatorChar;
        public static readonly string ToolsFolder = Path.Combine(Root, "tools");

        static HostTest()
        {
            Directory.CreateDirectory(ServerFolder);
            Directory.CreateDirectory(ToolsFolder);
            SetRegistry(@"SOFTWARE\PelsaVik\CensusWeb", "CensusPath", ServerFolder);
            SetRegistry(@"SOFTWARE\PelsaVik\CensusWeb\WebViewEditor\1.0", "InstallDir", ToolsFolder);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\PelsaVik\CensusWeb", false);
                Directory.Delete(Root, true);
            };
        }

        public static void SetRegistry(string keyPath, string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// A new empty folder under the run's temporary root.
        /// </summary>
        public static string NewFolder(string name)
        {
            string folder = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
