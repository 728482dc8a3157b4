/*
 * Tests the Windows-facing helpers as they behave on this host: INI files, process launch and
 * lookup, services kept in the registry, scheduled tasks, domain sign-in and service registration.
 * Process lookup reads /proc, so the Sleep helper waits until a started child shows its real
 * command line before handing it back. Tests that create registry keys, scheduled tasks or account
 * files remove them in finally blocks so later runs start clean. The service names get a random
 * suffix so repeated runs don't collide.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SolvoFen;
using Xunit;

namespace SolvoFen.Tests
{
    public class WindowsHostTests : HostTest
    {
        /// <summary>
        /// Registry path under HKLM where each service's settings, including its Start value, are
        /// kept.
        /// </summary>
        private const string SERVICES = @"System\CurrentControlSet\services\";

        /// <summary>
        /// Starts /usr/bin/sleep and polls /proc for up to 50 × 20 ms, about one second, so callers
        /// that look up the process by its command line find it.
        /// </summary>
        private static Process Sleep(string seconds)
        {
            Process process = Process.Start(new ProcessStartInfo("/usr/bin/sleep", seconds) { UseShellExecute = false });
            // Until the child has run exec, /proc shows the forked test host instead.
            for (int i = 0; i < 50 && !File.ReadAllText("/proc/" + process.Id + "/cmdline").StartsWith("/usr/bin/sleep"); i++)
            {
                System.Threading.Thread.Sleep(20);
            }
            return process;
        }

        /// <summary>
        /// Kills the child only if it is still running, then waits so the process is gone from
        /// /proc before later assertions.
        /// </summary>
        private static void Stop(Process process)
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
        }

        [Fact]
        public void IniFiles()
        {
            string file = Path.Combine(NewFolder("ini"), "settings.ini");
            var ini = new VNIniMgr(file);
            ini.Write("Server", "db01", "Database");
            ini.Write("Port", "1433", "Database");
            ini.Write("Theme", "dark", "UI");
            // Section and key names are matched without regard to case, so this overwrites Server
            // in Database rather than adding new entries.
            ini.Write("server", "db02", "DATABASE");
            Assert.Equal("db02", ini.Read("SERVER", "database"));
            Assert.Equal("1433", ini.Read("Port", "Database"));
            // Surrounding double quotes are stripped on read, keeping the spaces inside them.
            ini.Write("Title", "\"  Quarterly report \"", "Database");
            Assert.Equal("  Quarterly report ", ini.Read("Title", "Database"));
            Assert.True(ini.KeyExists("Theme", "UI"));
            // A missing key reads as an empty string, not null.
            Assert.Equal("", ini.Read("Missing", "Database"));
            Assert.False(ini.KeyExists("Theme", "Database"));

            ini.DeleteKey("Port", "Database");
            Assert.False(ini.KeyExists("Port", "Database"));
            Assert.Equal("db02", ini.Read("Server", "Database"));
            ini.sDeleteSection("Database");
            Assert.Equal("", ini.Read("Server", "Database"));
            Assert.Equal("dark", ini.Read("Theme", "UI"));
            // After the deletes, the file holds only the UI section, with no blank lines or
            // leftover Database header.
            Assert.Equal(new[] { "[UI]", "Theme=dark" }, File.ReadAllLines(file));
        }

        [Fact]
        public void RunAndFindProcesses()
        {
            IVNProcess runner = new VNProcess();
            var watch = Stopwatch.StartNew();
            // With the wait flag set, the call blocks until the child ends, so at least the 0.3 s
            // sleep has passed.
            Assert.True(runner.RunCommand("/bin/sleep", "0.3", true, false));
            Assert.True(watch.ElapsedMilliseconds >= 300);
            watch.Restart();
            // The last argument is a wait limit in milliseconds. The 5 s sleep is left behind
            // after about 200 ms and the call still returns true.
            Assert.True(runner.RunCommand("/bin/sleep", "5", true, false, 200));
            Assert.True(watch.ElapsedMilliseconds < 4000);
            // A program that cannot be started makes RunCommand return false instead of throwing.
            Assert.False(runner.RunCommand("/no/such/program", "", false, false));

            Process running = Sleep("30");
            try
            {
                string path = running.MainModule.FileName;
                // The command line is the executable's full path plus its arguments, separated by
                // one space.
                Assert.Equal(path + " 30", VNProcess.GetRunningProcessCommandLine(running.Id));
                Assert.Equal("30", VNProcess.GetProcessCommandLineArguments(running.Id));
                Assert.Equal(running.Id, VNProcess.FindSameProcessRunningInstance(path, "30", true).Id);
                Assert.Null(VNProcess.FindSameProcessRunningInstance(path, "31", true));
                // With the last flag false, arguments are ignored and any instance of that
                // executable matches.
                Assert.Equal(path, VNProcess.FindSameProcessRunningInstance(path, "", false).MainModule.FileName);

                // With the last flag set, the run is refused while the same path and arguments are
                // already running. Different arguments are still started.
                Assert.False(runner.RunCommand(path, "30", false, true));
                Assert.True(runner.RunCommand(path, "0.1", true, true));

                Scripting.Dictionary processes = runner.GetProcesses(path);
                // Keys and Items come back as parallel arrays, so a process id's position in Keys
                // gives its command line in Items.
                int index = Array.IndexOf((object[])processes.Keys(), running.Id);
                Assert.True(index >= 0);
                Assert.Equal(path + " 30", ((object[])processes.Items())[index]);
                // An empty path matches no process.
                Assert.Equal(0, runner.GetProcesses("").Count);
            }
            finally
            {
                Stop(running);
            }
            Assert.Equal("", VNProcess.GetRunningProcessCommandLine(running.Id));
            // With no arguments the lookup is expected to find no second instance of the running
            // test host.
            Assert.Null(VNProcess.FindSameProcessRunningInstance());

            string marker = Path.Combine(NewFolder("start"), "started");
            VNProcess.Start("/bin/touch", marker);
            // Start does not wait for the child, so the test polls for up to 50 × 100 ms for the
            // marker file to appear.
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(File.Exists(marker));
            // Unlike RunCommand, Start lets a failed launch surface as an exception.
            Assert.ThrowsAny<Exception>(() => VNProcess.Start("/no/such/program", ""));

            VNProcess.ChangePriority(ProcessPriorityClass.Normal);
            Assert.Equal(Process.GetCurrentProcess().MainModule.FileName, VNProcess.GetCurrentVNConfigProcessPath());
        }

        [Fact]
        public void WindowsServices()
        {
            string name = "SolvoFenTest" + Guid.NewGuid().ToString("N").Substring(0, 6);
            string manual = name + "Manual";
            // The services exist only as registry entries with a Start value, created here and
            // removed in the finally block.
            SetRegistry(SERVICES + name, "Start", (int)WindowsService.StartUpMode.Automatic);
            SetRegistry(SERVICES + manual, "Start", (int)WindowsService.StartUpMode.Manual);
            try
            {
                var service = new WindowsService(name);
                Assert.True(service.IsAutomatic());
                Assert.Equal(WindowsService.StartUpMode.Manual, WindowsService.GetStartupMode(manual));
                var wait = TimeSpan.FromSeconds(1);
                // Starting a service that is already running still reports success.
                Assert.True(service.Start(wait, true));
                Assert.True(service.Start(wait, true));
                // With the last flag true, a service set to Manual is not started and the call
                // returns false. With the flag false, as in the later call, it starts.
                Assert.False(WindowsService.Start(manual, wait, true));
                Assert.True(service.Stop(wait, true));
                Assert.True(new WindowsService(manual).Stop(wait, false));

                // StartServices starts only the automatic service and leaves the manual one
                // stopped.
                WindowsService.StartServices(new[] { name, manual });
                Assert.Equal(System.ServiceProcess.ServiceControllerStatus.Running, new System.ServiceProcess.ServiceController(name).Status);
                Assert.Equal(System.ServiceProcess.ServiceControllerStatus.Stopped, new System.ServiceProcess.ServiceController(manual).Status);
                Assert.True(WindowsService.Start(manual, wait, false));
                WindowsService.StopServices(new[] { name, manual });
                Assert.Equal(System.ServiceProcess.ServiceControllerStatus.Stopped, new System.ServiceProcess.ServiceController(name).Status);
                Assert.Equal(System.ServiceProcess.ServiceControllerStatus.Stopped, new System.ServiceProcess.ServiceController(manual).Status);

                new WindowsService(manual).SetStartupMode(WindowsService.StartUpMode.Disabled);
                // SetStartupMode writes straight to the registry, where Disabled is stored as 4.
                Assert.Equal(4, Registry.LocalMachine.OpenSubKey(SERVICES + manual).GetValue("Start"));
                Assert.False(WindowsService.Start(manual, wait, false));
                Assert.Equal(System.ServiceProcess.ServiceControllerStatus.Stopped, new System.ServiceProcess.ServiceController(manual).Status);
                // An unknown service name makes Start return false, but GetStartupMode throws.
                Assert.False(WindowsService.Start("NoSuchService" + name, wait, false));
                Assert.Throws<NullReferenceException>(() => WindowsService.GetStartupMode("NoSuchService" + name));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(SERVICES + name);
                Registry.LocalMachine.DeleteSubKeyTree(SERVICES + manual);
            }
        }

        [Fact]
        public void ScheduledTasks()
        {
            // The fake executable sits in the tools folder. The other program lives elsewhere, so
            // tasks can be told apart by where their program is.
            string exe = Path.Combine(ToolsFolder, "MailSend", "MailSend.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            File.WriteAllText(exe, "");
            string other = Path.Combine(NewFolder("elsewhere"), "Other.exe");
            File.WriteAllText(other, "");
            try
            {
                WindowsScheduledTaskHelper.CreateScheduledTask_RunEveryMinutes("Mail Sender", 3, other, "-run", true);
                WindowsScheduledTaskHelper.CreateScheduledTask_RunOnceDaily("Tools Job", 2, 30, exe, "");
                WindowsScheduledTaskHelper.CreateScheduledTask_RunOnceDaily("Unrelated Job", 4, 0, other, "", true);
                // An hour past 23 or a program file that does not exist means no task is created,
                // and neither call throws.
                WindowsScheduledTaskHelper.CreateScheduledTask_RunOnceDaily("Bad Hour", 25, 0, other, "");
                WindowsScheduledTaskHelper.CreateScheduledTask_RunEveryMinutes("No Program", 3, other + ".missing", "", true);
                // Task names are looked up without regard to case.
                Assert.True(WindowsScheduledTaskHelper.ExistTask("mail sender"));
                Assert.True(WindowsScheduledTaskHelper.ExistTask("Tools Job"));
                Assert.False(WindowsScheduledTaskHelper.ExistTask("Bad Hour"));
                Assert.False(WindowsScheduledTaskHelper.ExistTask("No Program"));

                var mail = WindowsScheduledTaskHelper.FindTasksByNameContains("SENDER").Single();
                Assert.True(mail.Enabled);
                Assert.Equal("-run", mail.Definition.Actions.Single().Arguments);
                Assert.Equal(TimeSpan.FromMinutes(3), mail.Definition.Triggers.Single().Repetition.Interval);
                Assert.Empty(WindowsScheduledTaskHelper.FindTasksByNameContains(" "));

                // TurnoffTasks disables Mail Sender and Tools Job but leaves Unrelated Job
                // enabled. The mail object reflects the change without being looked up again.
                WindowsScheduledTaskHelper.TurnoffTasks();
                Assert.False(mail.Enabled);
                Assert.False(WindowsScheduledTaskHelper.FindTasksByNameContains("Tools Job").Single().Enabled);
                Assert.True(WindowsScheduledTaskHelper.FindTasksByNameContains("Unrelated").Single().Enabled);
                // Re-enabling for SP11 turns Mail Sender back on but not Tools Job.
                WindowsScheduledTaskHelper.ReEnableTask(WindowsScheduledTaskHelper.TaskGeneration.SP11);
                Assert.True(mail.Enabled);
                Assert.False(WindowsScheduledTaskHelper.FindTasksByNameContains("Tools Job").Single().Enabled);
                var task = WindowsScheduledTaskHelper.FindTasksByNameContains("Unrelated").Single();
                WindowsScheduledTaskHelper.TurnOffOneTask(task);
                Assert.False(task.Enabled);

                // These counts are the sizes of the built-in known-task lists for each generation
                // and action. SP12 has no entries.
                Assert.Equal(22, WindowsScheduledTaskHelper.GetListOfKnownTasks().Count);
                Assert.Equal(20, WindowsScheduledTaskHelper.GetListOfKnownTasks(WindowsScheduledTaskHelper.TaskGeneration.SP10, WindowsScheduledTaskHelper.TaskAction.Delete).Count);
                Assert.DoesNotContain("Health-Monitor", WindowsScheduledTaskHelper.GetListOfKnownTasks(WindowsScheduledTaskHelper.TaskGeneration.SP10, WindowsScheduledTaskHelper.TaskAction.Delete));
                Assert.Empty(WindowsScheduledTaskHelper.GetListOfKnownTasks(WindowsScheduledTaskHelper.TaskGeneration.SP12));

                WindowsScheduledTaskHelper.DeleteScheduledTask("Tools Job");
                // Deleting a task that no longer exists does nothing and does not throw.
                WindowsScheduledTaskHelper.DeleteScheduledTask("Tools Job");
                Assert.False(WindowsScheduledTaskHelper.ExistTask("Tools Job"));
                // Deletion by name fragment ignores case, so "job" removes Unrelated Job but
                // leaves Mail Sender.
                WindowsScheduledTaskHelper.DeleteScheduledTaskByNameContains("job");
                Assert.False(WindowsScheduledTaskHelper.ExistTask("Unrelated Job"));
                Assert.True(WindowsScheduledTaskHelper.ExistTask("Mail Sender"));
            }
            finally
            {
                WindowsScheduledTaskHelper.DeleteScheduledTaskByNameContains("Mail Sender");
                WindowsScheduledTaskHelper.DeleteScheduledTaskByNameContains("Job");
            }
        }

        [Fact]
        public void DomainSignIn()
        {
            string accounts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PrincipalContext.ACCOUNTS_FILE);
            File.WriteAllLines(accounts, new[] { @"CORP\ann=S3cret!", @"CORP\bob=other" });
            try
            {
                var auth = new WindowsAuthentication();
                // User and domain names match without regard to case, but the password must match
                // exactly.
                Assert.True(auth.AuthenticateUser("ANN", "S3cret!", "corp"));
                Assert.False(auth.AuthenticateUser("ann", "s3cret!", "CORP"));
                Assert.False(auth.AuthenticateUser("carl", "S3cret!", "CORP"));
                // A domain with no entries in the file is treated as an unreachable server and
                // throws, rather than returning false.
                Assert.Throws<PrincipalServerDownException>(() => auth.AuthenticateUser("ann", "S3cret!", "ELSEWHERE"));
                // The SSPI path rejects even credentials that the file-based check accepts.
                Assert.False(auth.AuthenticateUser_SSPI("ann", "S3cret!", "CORP"));
            }
            finally
            {
                File.Delete(accounts);
            }
        }

        [Fact]
        public void RegisterADotNetServiceLogsTheMissingInstallUtil()
        {
            // A unique, nonexistent executable name, so the registration calls fail.
            string marker = "SolvoFenService" + Guid.NewGuid().ToString("N") + ".exe";
            DotNetFramework.RegisterService32(marker);
            DotNetFramework.UnregisterService32(marker);
            using (var log = new EventLog("Application"))
            {
                // The test expects the failure to show up as an Error entry in the Application
                // event log that names InstallUtil.
                Assert.Contains(log.Entries.Cast<EventLogEntry>(), e => e.EntryType == EventLogEntryType.Error && e.Message.Contains("InstallUtil"));
            }
        }
    }
}
