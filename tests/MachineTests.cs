/*
 * Checks values read from the machine. It covers registry lookups and the install folders derived
 * from the CensusPath and InstallDir values that HostTest sets. It also reads the local address,
 * host info and CPU usage figures.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SolvoFen;
using Xunit;

namespace SolvoFen.Tests
{
    public class MachineTests : HostTest
    {
        [Fact]
        public void RegistryValuesAndInstallFolders()
        {
            // GetRegistryValue returns null for a missing value and likewise for a missing key,
            // not an exception.
            Assert.Equal(ServerFolder, MqUtils.GetRegistryValue(@"SOFTWARE\PelsaVik\CensusWeb", "CensusPath"));
            Assert.Null(MqUtils.GetRegistryValue(@"SOFTWARE\PelsaVik\CensusWeb", "NoSuchValue"));
            Assert.Null(MqUtils.GetRegistryValue(@"SOFTWARE\NoSuchKey", "CensusPath"));

            // ServerFolder keeps its trailing separator when returned. The web folders are all
            // built under ServerFolder plus CensusWeb, and the export and log folders under
            // ToolsFolder.
            Assert.Equal(ServerFolder, BRAVOVIOInstallationPaths.ServerFolder());
            Assert.Equal(ToolsFolder, BRAVOVIOInstallationPaths.ToolsFolder());
            string web = Path.Combine(ServerFolder, "CensusWeb");
            Assert.Equal(web, BRAVOVIOInstallationPaths.WebFolder());
            Assert.Equal(Path.Combine(web, "Templates"), BRAVOVIOInstallationPaths.WebTemplatesFolder());
            Assert.Equal(Path.Combine(web, "Views"), BRAVOVIOInstallationPaths.WebViewsFolder());
            Assert.Equal(Path.Combine(web, "Views", "CensusWebVD"), BRAVOVIOInstallationPaths.DefaultVDRootFolder());
            Assert.Equal(Path.Combine(web, "SPTemplates"), BRAVOVIOInstallationPaths.WebSPTemplatesFolder());
            Assert.Equal(Path.Combine(web, "Templates", "Project", "Localization"), BRAVOVIOInstallationPaths.WebTemplatesLocalizationFolder());
            Assert.Equal(Path.Combine(web, "CustomizedFiles"), BRAVOVIOInstallationPaths.WebCustFilesFolder());
            Assert.Equal(Path.Combine(ServerFolder, "Import"), BRAVOVIOInstallationPaths.ImportsFolder());
            Assert.Equal(Path.Combine(ServerFolder, "Import", "ExternalData"), BRAVOVIOInstallationPaths.ExternalImportsFolder());
            Assert.Equal(Path.Combine(ServerFolder, "Configuration", "Data", "Import Files"), BRAVOVIOInstallationPaths.ConfigurationImportsFolder());
            Assert.Equal(Path.Combine(ToolsFolder, "DataExport"), BRAVOVIOInstallationPaths.DataExportFolder());
            Assert.Equal(Path.Combine(ToolsFolder, "ImpMgrLogs"), BRAVOVIOInstallationPaths.ImpMgrLogsFolder());
            // BuildVNConfigToolsPath appends VNConfigUtils.exe to a folder under ToolsFolder. An
            // absolute folder such as /opt/x replaces ToolsFolder instead.
            Assert.Equal(Path.Combine(ToolsFolder, "MailSend", "VNConfigUtils.exe"), BRAVOVIOInstallationPaths.BuildVNConfigToolsPath(BRAVOVIOInstallationPaths.MAILSEND));
            Assert.Equal("/opt/x/VNConfigUtils.exe", BRAVOVIOInstallationPaths.BuildVNConfigToolsPath("/opt/x"));
        }

        [Fact]
        public void MachineFigures()
        {
            // IPAddress gives an IPv4 address or the empty string, so the address family is
            // checked only when an address came back.
            string address = LocalComputer.IPAddress();
            if (address != "")
            {
                Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(address).AddressFamily);
            }
            // GetComputerInfo joins the host name and the same address string, which may be empty,
            // with '| IP Address: '.
            Assert.Equal("Host: " + Dns.GetHostName() + "| IP Address: " + address, LocalComputer.GetComputerInfo());
            // Mono's "% Processor Time" counter can give values outside 0-100, which the library
            // passes on as read; -1 and NaN would mean no reading.
            Assert.False(float.IsNaN(MqUtils.GetCurrentCPUUsageAverage()));
            Assert.NotEqual(-1, VNProcess.GetCPU());
            // A busy-wait thread keeps a core loaded so the CPU percentage has something above
            // zero to read. The finally stops and joins it even when the assertion fails, so no
            // thread outlives the test.
            var stop = new ManualResetEventSlim();
            var spinner = new Thread(() => { while (!stop.IsSet) { } });
            spinner.Start();
            try
            {
                Assert.True(LocalComputer.GetCPUUsagePercentage() > 0);
            }
            finally
            {
                stop.Set();
                spinner.Join();
            }
        }
    }
}
