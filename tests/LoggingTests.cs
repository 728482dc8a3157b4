/*
 * Exercises the library's logging. MqEventLog writes to the Windows Application event log or to a
 * daily file, filtered by level masks read from the registry. MqFileLog writes plain files, and
 * MqFileLogger keeps numbered logs. BaseLogger logs in memory, Profiler is switched on from the
 * registry, and attachment lists are converted between full and simple forms. The tests share
 * static MqEventLog state (level and output target) and registry values under REG_MQ. So the
 * constructor resets the level, and Dispose restores system-log output and deletes the values a
 * test may set. Event log entries are found afterwards by a GUID marker that is fresh for each
 * test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SolvoFen;
using Xunit;

namespace SolvoFen.Tests
{
    /// <summary>
    /// Implements IDisposable so xUnit calls Dispose after each test. That undoes the level, output
    /// and registry changes the test leaves behind on static and machine-wide state.
    /// </summary>
    public class LoggingTests : HostTest, IDisposable
    {
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE where tests set EventLogLevel and ProfilerOn; Dispose
        /// deletes those two values but keeps the key itself.
        /// </summary>
        private const string REG_MQ = @"Software\Pelsavik";

        public LoggingTests()
        {
            // CurrentLogLevel is static, so each test starts from level 0 rather than whatever the
            // previous test left.
            MqEventLog.CurrentLogLevel = 0;
        }

        public void Dispose()
        {
            // Tests expect system event log output by default, and DailyLogFileAndSources switches
            // to file output.
            MqEventLog.LogOutput = MqEventLog.LogOutputType.SystemLog;
            MqEventLog.CurrentLogLevel = 0;
            // OpenSubKey returns null when the key is absent, hence the null-conditional calls.
            // Passing false to DeleteValue makes a missing value no error.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_MQ, true))
            {
                key?.DeleteValue("EventLogLevel", false);
                key?.DeleteValue("ProfilerOn", false);
            }
        }

        /// <summary>
        /// Scans every entry of the Application event log and keeps the messages containing marker,
        /// so a test counts only what it wrote itself. An empty array means nothing matched.
        /// </summary>
        private static string[] EventLogMessages(string marker)
        {
            using (var log = new EventLog("Application"))
            {
                return log.Entries.Cast<EventLogEntry>().Where(e => e.Message.Contains(marker)).Select(e => e.Message).ToArray();
            }
        }

        [Fact]
        public void EventLogLevelsAndMasks()
        {
            // Stores the combined Warnings and NormalHighlights mask, which GetEventLogLevel reads
            // back as 24. The five writes below are filtered against that mask.
            SetRegistry(REG_MQ, "EventLogLevel", (int)(MqEventLog.EventLogLevel.Warnings | MqEventLog.EventLogLevel.NormalHighlights));
            Assert.Equal(24, MqEventLog.GetEventLogLevel());
            Assert.Equal("Pelsavik", MqEventLog.Source);
            // The 'N' format gives 32 hex digits with no dashes, a marker unlikely to occur in any
            // other entry.
            string marker = Guid.NewGuid().ToString("N");
            MqEventLog.LogWarning("warning " + marker, MqEventLog.EventLogLevel.Warnings);
            MqEventLog.LogInformation("highlight " + marker, MqEventLog.EventLogLevel.NormalHighlights);
            MqEventLog.LogInformationDebug("debug " + marker);
            MqEventLog.LogError("error " + marker);
            MqEventLog.LogError(new InvalidOperationException("exception " + marker), MqEventLog.EventLogLevel.Debug);
            // Three of the five calls get through: the warning, the highlight and the error.
            // LogError without a level is written as given. The debug message and the exception
            // logged at Debug level are dropped at this mask.
            string[] written = EventLogMessages(marker);
            Assert.Equal(3, written.Length);
            Assert.Contains("error " + marker, written);
            // The warning is only checked as a suffix, since the written entry may carry text
            // before it.
            Assert.Contains(written, m => m.EndsWith("warning " + marker));
            Assert.DoesNotContain(written, m => m.Contains("debug ") || m.Contains("exception "));

            // PushLevel raises the level to DebugVerbose just for the next write, so this debug
            // message passes. PopLevel restores 24, and the entry count goes from three to four.
            MqEventLog.PushLevel((int)MqEventLog.CommonLogLevels.DebugVerbose);
            MqEventLog.LogInformationDebug("debug " + marker);
            MqEventLog.PopLevel();
            Assert.Equal(24, MqEventLog.CurrentLogLevel);
            Assert.Equal(4, EventLogMessages(marker).Length);

            // SetLogLevel persists the level: both GetEventLogLevel and the raw EventLogLevel
            // registry value read 5 afterwards.
            MqEventLog.SetLogLevel(5);
            Assert.Equal(5, MqEventLog.GetEventLogLevel());
            Assert.Equal(5, Registry.LocalMachine.OpenSubKey(REG_MQ).GetValue("EventLogLevel"));
        }

        [Fact]
        public void LongEntriesAreSplitIntoNumberedParts()
        {
            string marker = Guid.NewGuid().ToString("N");
            // The marker is at the start of a 20000-character message, so it lands in part 1 only.
            // Later parts are found by their 'PART #2' header instead.
            MqEventLog.LogError(marker + new string('x', 20000));
            // Distinct drops a message that both searches return.
            string[] parts = EventLogMessages(marker).Concat(EventLogMessages("PART #2")).Distinct().ToArray();
            Assert.Contains(parts, p => p.StartsWith("*** LOG ENTRY SPLITTED BECAUSE TOO LARGE - PART #1") && p.Contains(marker));
            // Part 2 holds the remainder and is asserted to be shorter than 4000 characters.
            Assert.Contains(parts, p => p.StartsWith("*** LOG ENTRY SPLITTED BECAUSE TOO LARGE - PART #2") && p.Length < 4000);
        }

        [Fact]
        public void DailyLogFileAndSources()
        {
            // The daily file is VZ plus today's date under the server folder's logs directory. It
            // is created first with 'earlier run' to stand for a previous run's file.
            string logFile = Path.Combine(ServerFolder, "logs", "VZ" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            Directory.CreateDirectory(Path.GetDirectoryName(logFile));
            File.WriteAllText(logFile, "earlier run");
            MqEventLog.LogOutput = MqEventLog.LogOutputType.File;
            // PrepareNewLogFile moves the existing file for today aside: a VZ*_*.log file still
            // holding 'earlier run' is expected afterwards.
            MqEventLog.PrepareNewLogFile();
            string marker = Guid.NewGuid().ToString("N");
            MqEventLog.LogError("file entry " + marker);
            // NormalMed is outside the current level, so this message must not reach the file,
            // while the LogError entry above must.
            MqEventLog.LogInformation("not at this level " + marker, MqEventLog.EventLogLevel.NormalMed);
            Assert.Contains("file entry " + marker, File.ReadAllText(logFile));
            Assert.DoesNotContain("not at this level", File.ReadAllText(logFile));
            Assert.Contains(Directory.GetFiles(Path.GetDirectoryName(logFile), "VZ*_*.log"), f => File.ReadAllText(f) == "earlier run");
            // Switched back before the source checks; Dispose would also do it if an assertion
            // failed first.
            MqEventLog.LogOutput = MqEventLog.LogOutputType.SystemLog;

            IMqEventLog eventLog = new MqEventLog();
            // CreateSource registers the event source, which SourceExists then confirms; an empty
            // name also returns true.
            Assert.True(eventLog.CreateSource("SolvoFenTests"));
            Assert.True(EventLog.SourceExists("SolvoFenTests"));
            Assert.True(eventLog.CreateSource(""));
        }

        [Fact]
        public void FileLogs()
        {
            string file = Path.Combine(NewFolder("filelog"), "run.log");
            // The third constructor argument selects append (true) or truncate (false), as the
            // later reopenings of the same file show.
            using (var log = new MqFileLog(file, false, false, false))
            {
                // With Level 2, the level-3 entry is dropped, the level-2 formatted entry is
                // written, and the overloads without a level are written.
                log.Level = 2;
                log.Log("first");
                log.Log(3, "too detailed");
                log.Log(2, "value {0}", 42);
                // The bool overload prefixes a 'yyyy-MM-dd HH:mm:ss : ' timestamp.
                log.Log(true, "stamped");
            }
            string[] lines = File.ReadAllLines(file);
            Assert.Equal("first", lines[0]);
            Assert.Equal("value 42", lines[1]);
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} : stamped$", lines[2]);
            Assert.Equal(3, lines.Length);

            // Append mode adds a fourth line to the three already there.
            using (var append = new MqFileLog(file, false, true, false))
            {
                append.Log("appended");
            }
            Assert.Equal(4, File.ReadAllLines(file).Length);
            using (var truncate = new MqFileLog(file, false, false, false))
            {
                // Reopened with append false, the file is truncated. The embedded CRLF comes out
                // as two lines, each ended with Environment.NewLine.
                truncate.Log("only\r\nnext");
            }
            Assert.Equal("only" + Environment.NewLine + "next" + Environment.NewLine, File.ReadAllText(file));

            var named = new MqFileLog(Path.Combine(NewFolder("filelog"), "named.log"), false);
            // MqFileLogger keeps logs by number. GetLog returns null for an unused number, and the
            // Log property reads and writes number 0.
            MqFileLogger.SetLog(7, named);
            Assert.Same(named, MqFileLogger.GetLog(7));
            Assert.Null(MqFileLogger.GetLog(8));
            Assert.NotNull(MqFileLogger.Log);
            MqFileLogger.Log = named;
            Assert.Same(named, MqFileLogger.GetLog(0));
            // Not in a using block, so it is disposed explicitly.
            named.Dispose();
        }

        [Fact]
        public void InMemoryRequestLog()
        {
            // BaseLogger collects messages in memory. At NormalHighlights it keeps the message
            // without a level and the NormalHighlights one, and drops the Debug one. The split
            // discards any blank line the empty message may add.
            ILogger logger = new BaseLogger { CurrentLogLevel = (int)MqEventLog.EventLogLevel.NormalHighlights };
            logger.LogInformation("always");
            logger.LogInformation("detail", MqEventLog.EventLogLevel.Debug);
            logger.LogInformation("highlight", MqEventLog.EventLogLevel.NormalHighlights);
            logger.LogInformation("");
            Assert.Equal(new[] { "always", "highlight" }, logger.GetContents().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            var baseLogger = (BaseLogger)logger;
            // ExtraLogging is true at the NormalHighlights level and false once the level is 5.
            Assert.True(baseLogger.ExtraLogging);
            baseLogger.CurrentLogLevel = 5;
            Assert.False(baseLogger.ExtraLogging);
            // Clear leaves the contents as the empty string.
            baseLogger.Clear();
            Assert.Equal("", logger.GetContents());
        }

        [Fact]
        public void ProfilerReport()
        {
            // IsProfilerOn reads two registry values. It is off with neither set or with
            // EventLogLevel 1, and on with ProfilerOn 1. It is also on with ProfilerOn 0 when
            // EventLogLevel is 32, so either value can switch it on.
            Assert.False(Profiler.IsProfilerOn());
            SetRegistry(REG_MQ, "EventLogLevel", 1);
            Assert.False(Profiler.IsProfilerOn());
            SetRegistry(REG_MQ, "ProfilerOn", 1);
            Assert.True(Profiler.IsProfilerOn());
            SetRegistry(REG_MQ, "ProfilerOn", 0);
            SetRegistry(REG_MQ, "EventLogLevel", 32);
            Assert.True(Profiler.IsProfilerOn());

            string marker = Guid.NewGuid().ToString("N");
            // The profiler gathers Start and Message calls and writes them as one event log entry
            // on Finish. Each Start appears as 'Calling: name', each Message carries a time in
            // parentheses, and finish and total elapsed lines are added.
            var profiler = new Profiler();
            profiler.Start("first" + marker);
            profiler.Message("note");
            profiler.Start("second");
            profiler.Finish();
            string report = Assert.Single(EventLogMessages("first" + marker));
            Assert.Matches(@"Calling: first\w+\r\nnote \(\d\d:\d\d:\d\d[.\d]*\)\r\nCalling: second \(", report);
            Assert.Contains("Finished Profiling: ", report);
            Assert.Contains("Total Elapse Time: ", report);

            // With EventLogLevel 1 and ProfilerOn 0 the profiler is off, so Finish writes no
            // entry.
            SetRegistry(REG_MQ, "EventLogLevel", 1);
            var off = new Profiler();
            off.Start("silent" + marker);
            off.Finish();
            Assert.Empty(EventLogMessages("silent" + marker));
        }

        [Fact]
        public void AttachmentLists()
        {
            string folder = NewFolder("attachments");
            string a = Path.Combine(folder, "a.txt");
            File.WriteAllText(a, "a");
            // FullToSimple reduces the first path to its file name and returns its folder as path.
            // The second path, elsewhere and nonexistent, stays as given.
            MqCenUtils.ConvertAttachmentList_FullToSimple(a + ";/missing/b.txt", out string files, out string path);
            Assert.Equal("a.txt;/missing/b.txt", files);
            Assert.Equal(folder, path);
            // Empty input gives empty output with any separator; null input throws MqException.
            MqCenUtils.ConvertAttachmentList_FullToSimple("", out files, out path, '|');
            Assert.Equal("", files);
            Assert.Throws<MqException>(() => MqCenUtils.ConvertAttachmentList_FullToSimple(null, out files, out path));
            // SimpleToFull joins each bare name with the folder, while an absolute entry such as
            // /abs/c.txt is left unchanged; the last argument picks the separator.
            Assert.Equal(Path.Combine(folder, "a.txt") + ";" + Path.Combine(folder, "b.txt"), MqCenUtils.ConvertAttachmentList_SimpleToFull("a.txt;b.txt", folder));
            Assert.Equal("/abs/c.txt|" + Path.Combine(folder, "d"), MqCenUtils.ConvertAttachmentList_SimpleToFull("/abs/c.txt|d", folder, '|'));
        }
    }
}
