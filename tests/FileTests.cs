/*
 * Runs MqFileUtils and MqUtils against real folders. It covers conditional folder copies,
 * timestamped backups, moving, deleting and renaming, building and shortening names, pruning old
 * logs, re-encoding, and writing a text file and then opening it. Write is the shared helper: it
 * creates the parent folder, writes the text and can stamp a UTC last-write time, which the copy
 * and prune checks compare. Backups and temporary files are expected beside or under a name of the
 * form original_date_time with a .bak or .tmp ending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SolvoFen;
using Xunit;

namespace SolvoFen.Tests
{
    public class FileTests : HostTest
    {
        private static string Write(string folder, string name, string content, DateTime? lastWrite = null)
        {
            string path = Path.Combine(folder, name);
            // Creating the parent first lets a nested name such as sub/deep.txt be written in one
            // call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            if (lastWrite.HasValue)
            {
                // The time is set after writing because writing the file updates it.
                File.SetLastWriteTimeUtc(path, lastWrite.Value);
            }
            return path;
        }

        [Fact]
        public void CopyAFolderConditionally()
        {
            // Every source file gets this one stamp, so only the target stamps decide the outcome
            // of each condition.
            DateTime now = DateTime.UtcNow.AddMinutes(-1);
            string source = NewFolder("copy-src");
            Write(source, "newer.txt", "source", now);
            Write(source, "older.txt", "source", now);
            Write(source, "same.txt", "source", now);
            Write(source, Path.Combine("sub", "deep.txt"), "source", now);
            IMqFileUtils utils = new MqFileUtils();

            // Each condition against the same three targets: newer, older and same time as the source.
            var expected = new Dictionary<copyCondition, string[]>
            {
                { copyCondition.dontOverwrite, new[] { "target", "target", "target" } },
                { copyCondition.overwriteTargetIfDifferent, new[] { "source", "source", "target" } },
                { copyCondition.overwriteTargetIfTargetNewer, new[] { "source", "target", "target" } },
                { copyCondition.overwriteTargetIfTargetOlder, new[] { "target", "source", "target" } },
            };
            // Each condition gets a fresh target that holds a newer, an older and an equal-time
            // copy. deep.txt exists only in the source, so it is expected to arrive under all four
            // conditions.
            foreach (var condition in expected)
            {
                string target = NewFolder("copy-tgt");
                Write(target, "newer.txt", "target", now.AddHours(1));
                Write(target, "older.txt", "target", now.AddHours(-1));
                Write(target, "same.txt", "target", now);
                Assert.True(utils.ConditionallyCopyFolder(source, target, condition.Key));
                // The contents are read in the same order as the expected arrays: newer, older,
                // same.
                string[] contents = new[] { "newer.txt", "older.txt", "same.txt" }.Select(n => File.ReadAllText(Path.Combine(target, n))).ToArray();
                Assert.Equal(condition.Value, contents);
                Assert.Equal("source", File.ReadAllText(Path.Combine(target, "sub", "deep.txt")));
            }

            string fresh = Path.Combine(NewFolder("copy-new"), "made");
            // The target does not exist yet. It is created and receives all four files, including
            // the nested one.
            Assert.True(utils.ConditionallyCopyFolder(source, fresh));
            Assert.Equal(4, Directory.GetFiles(fresh, "*", SearchOption.AllDirectories).Length);
            // A second copy with explicit default options still succeeds and leaves Log empty.
            Assert.True(utils.ConditionallyCopyFolder(source, fresh, copyCondition.overwriteTargetIfDifferent, default(copyOptions)));
            Assert.Equal("", utils.Log);
        }

        [Fact]
        public void MissingSourceOrDirectoryInTheWayFails()
        {
            var utils = new MqFileUtils();
            // A missing source returns false.
            Assert.False(utils.ConditionallyCopyFolder(Path.Combine(Root, "no-such-source"), NewFolder("copy-none")));
            string source = NewFolder("copy-src");
            Write(source, "clash", "file");
            string target = NewFolder("copy-tgt");
            Directory.CreateDirectory(Path.Combine(target, "clash"));
            // A source file whose name is taken by a directory in the target is not copied over
            // it. The call still reports success and the directory stays.
            Assert.True(utils.ConditionallyCopyFolder(source, target, copyCondition.overwriteTargetIfDifferent));
            Assert.True(Directory.Exists(Path.Combine(target, "clash")));
        }

        [Fact]
        public void BackUpFiles()
        {
            string folder = NewFolder("backup");
            string one = Write(folder, "data.xml", "1");
            // Backup moves the file to its timestamped .bak name in the same folder, so the backup
            // is the only file left.
            MqFileUtils.Backup(one);
            string backup = Assert.Single(Directory.GetFiles(folder));
            Assert.Matches(@"data\.xml_\d{4}-\d{2}-\d{2}_\d{2}\.\d{2}\.\d{2}\.bak$", backup);

            string moved = Write(folder, "moved-" + Guid.NewGuid().ToString("N") + ".cfg", "2");
            // With true, the backup goes to the Backup folder under ServerFolder instead and the
            // original is removed. The GUID keeps the name from matching backups already in that
            // shared folder.
            MqFileUtils.Backup(moved, true);
            Assert.False(File.Exists(moved));
            Assert.Single(Directory.GetFiles(ServerFolder + "Backup", Path.GetFileName(moved) + "_*.bak"));

            string listFolder = NewFolder("backup-list");
            var list = new List<string> { Write(listFolder, "a.log", "a"), Write(listFolder, "b.log", "b") };
            // The list form reports true after backing up each file, and false for a null list.
            Assert.True(MqFileUtils.Backup(list));
            Assert.Equal(2, Directory.GetFiles(listFolder, "*.bak").Length);
            Assert.False(MqFileUtils.Backup((List<string>)null));

            string patternFolder = NewFolder("backup-files");
            Write(patternFolder, "c.log", "c");
            Write(patternFolder, "keep.txt", "k");
            // Only files matching the pattern are backed up, and other files stay in place.
            MqFileUtils.BackupFiles(patternFolder, "*.log", SearchOption.TopDirectoryOnly);
            Assert.Equal(new[] { "keep.txt" }, Directory.GetFiles(patternFolder, "*.txt").Select(Path.GetFileName));
            Assert.Single(Directory.GetFiles(patternFolder, "c.log_*.bak"));
        }

        [Fact]
        public void MoveAndDeleteFiles()
        {
            string source = NewFolder("move-src");
            string target = NewFolder("move-tgt");
            Write(source, "top.txt", "new top");
            Write(source, Path.Combine("keep", "k.txt"), "k");
            Write(source, Path.Combine("skip", "s.txt"), "s");
            Write(source, "other.dat", "o");
            Write(target, "top.txt", "old top");
            // Matching files move with their subfolder layout. The exclusion entry differs in case
            // from the real folder and still excludes it. The target's existing top.txt is not
            // overwritten: it keeps its old text, and one extra file matching top_*.txt appears
            // beside it.
            MqFileUtils.MoveFiles(source, target, "*.txt", SearchOption.AllDirectories, new List<string> { Path.Combine(source, "SKIP") });
            Assert.True(File.Exists(Path.Combine(target, "keep", "k.txt")));
            Assert.True(File.Exists(Path.Combine(source, "skip", "s.txt")));
            Assert.True(File.Exists(Path.Combine(source, "other.dat")));
            Assert.Equal("old top", File.ReadAllText(Path.Combine(target, "top.txt")));
            Assert.Single(Directory.GetFiles(target, "top_*.txt"));

            MqFileUtils.MoveFiles(source, target, "*.dat", SearchOption.TopDirectoryOnly);
            Assert.True(File.Exists(Path.Combine(target, "other.dat")));

            string deleting = NewFolder("delete");
            string readOnly = Write(deleting, "r.tmp", "r");
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);
            Write(deleting, Path.Combine("sub", "s.tmp"), "s");
            Write(deleting, "a.one", "a");
            Write(deleting, "b.two", "b");
            Write(deleting, "c.keep", "c");
            // Read-only files are deleted too, and AllDirectories reaches the subfolder.
            MqFileUtils.DeleteFiles(deleting, "*.tmp", SearchOption.AllDirectories);
            Assert.Empty(Directory.GetFiles(deleting, "*.tmp", SearchOption.AllDirectories));
            // Several patterns can be given in one call.
            MqFileUtils.DeleteFiles(deleting, new[] { "*.one", "*.two" }, SearchOption.TopDirectoryOnly);
            Assert.Equal(new[] { "c.keep" }, Directory.GetFiles(deleting).Select(Path.GetFileName));

            MqFileUtils.RenameFile(Path.Combine(deleting, "c.keep"), Path.Combine(deleting, "renamed.keep"));
            Assert.True(File.Exists(Path.Combine(deleting, "renamed.keep")));
            MqFileUtils.DeleteFolder(deleting);
            Assert.False(Directory.Exists(deleting));
            // Deleting a folder that is already gone does not throw.
            MqFileUtils.DeleteFolder(deleting);
        }

        [Fact]
        public void FileNames()
        {
            // Each invalid character here, the ampersand included, becomes an underscore.
            Assert.Equal("a_b_c_.txt", MqFileUtils.GetValidFileName("a:b?c&.txt"));
            string folder = NewFolder("names");
            string file = Path.Combine(folder, "File.pdf");
            // The path comes back unchanged while it is free. After that, (2) and then (3) are
            // placed before the extension, counting past names already taken.
            Assert.Equal(file, MqFileUtils.GetUniqueFileName(file));
            File.WriteAllText(file, "");
            string second = MqFileUtils.GetUniqueFileName(file);
            Assert.Equal(Path.Combine(folder, "File (2).pdf"), second);
            File.WriteAllText(second, "");
            Assert.Equal(Path.Combine(folder, "File (3).pdf"), MqFileUtils.GetUniqueFileName(file));

            // TmpFile creates a timestamped .tmp file beside the original. With true it maps a
            // .tmp path back and returns the original name, and a blank path gives an empty
            // string.
            string tmp = MqFileUtils.TmpFile(file);
            Assert.Matches(@"File\.pdf_\d{4}-\d{2}-\d{2}_\d{2}\.\d{2}\.\d{2}\.tmp$", tmp);
            Assert.True(File.Exists(tmp));
            Assert.Equal(file, MqFileUtils.TmpFile(tmp, true));
            Assert.True(File.Exists(file));
            Assert.Equal("", MqFileUtils.TmpFile(" "));

            // With a limit of 10, the base name is cut to LongF. When that name is taken, the base
            // is cut further to fit a counter, giving L (2).txt and then L (3).txt.
            Assert.Equal("LongF.txt", MqUtils.ShortenFilenameToCharLimit(10, "LongFilename.txt", null));
            Assert.Equal("L (2).txt", MqUtils.ShortenFilenameToCharLimit(10, "LongFilename.txt", new ArrayList { "LongF.txt" }));
            Assert.Equal("L (3).txt", MqUtils.ShortenFilenameToCharLimit(10, "LongFilename.txt", new ArrayList { "LongF.txt", "L (2).txt" }));
            Assert.Equal("short.txt", MqUtils.ShortenFilenameToCharLimit(20, "short.txt", null));
            // A name that contains folder separators comes back unchanged even though it is over
            // the limit.
            Assert.Equal("/data/exports/2026/Report.pdf", MqUtils.ShortenFilenameToCharLimit(12, "/data/exports/2026/Report.pdf", null));
        }

        [Fact]
        public void ShortenGivesUpWhenTheSuffixIsLongerThanTheName()
        {
            // At a limit of 7 a counter suffix leaves no room for the base, so the name comes back
            // unchanged even though a taken name was given.
            Assert.Equal("Abcdef.txt", MqUtils.ShortenFilenameToCharLimit(7, "Abcdef.txt", new ArrayList { "Ab.txt" }));
        }

        [Fact]
        public void PruneAFolder()
        {
            string folder = NewFolder("prune");
            // Six logs aged 10 to 15 days, plus a 30-day file whose name does not start with log
            // and a fresh log written below.
            for (int i = 0; i < 6; i++)
            {
                Write(folder, "log" + i + ".txt", "x", DateTime.UtcNow.AddDays(-(10 + i)));
            }
            Write(folder, "other.txt", "x", DateTime.UtcNow.AddDays(-30));
            Write(folder, "log-new.txt", "x");
            // Seven log files exceed the maximum of 4, so the three oldest are removed even though
            // none is 30 days old. other.txt lacks the prefix and stays.
            MqFileUtils.DeleteOlderFiles(folder, "log", "txt", 30, 4);
            string[] left = Directory.GetFiles(folder, "log*.txt").Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(4, left.Length);
            Assert.Contains("log-new.txt", left);
            Assert.Contains("log0.txt", left);
            Assert.True(File.Exists(Path.Combine(folder, "other.txt")));

            // Under the maximum count nothing goes, however old.
            MqFileUtils.DeleteOlderFiles(new DirectoryInfo(folder), "log", "txt", 30, 10);
            Assert.Equal(4, Directory.GetFiles(folder, "log*.txt").Length);

            // The newest match is returned, and the name in the last argument is skipped without
            // regard to case. No match gives null.
            Assert.Equal("log-new.txt", MqFileUtils.GetMostRecentFile(folder, "log", "txt", "").Name);
            Assert.Equal("log0.txt", MqFileUtils.GetMostRecentFile(folder, "log", "txt", "LOG-NEW.txt").Name);
            Assert.Null(MqFileUtils.GetMostRecentFile(folder, "none", "txt", ""));
            Assert.True(MqFileUtils.Exist(Path.Combine(folder, "other.txt")));
            // Exist is true only for a file. A directory or a blank path gives false.
            Assert.False(MqFileUtils.Exist(folder));
            Assert.False(MqFileUtils.Exist(" "));
        }

        [Fact]
        public void ReEncodeAFile()
        {
            string folder = NewFolder("encoding");
            string utf16 = Path.Combine(folder, "u16.txt");
            // The same text is stored as UTF-16, as UTF-8 with a byte order mark and as
            // Windows-1252 without one. Each must be read correctly to yield the same UTF-8
            // output.
            File.WriteAllText(utf16, "Grüße", Encoding.Unicode);
            string utf8 = Path.Combine(folder, "u8.txt");
            File.WriteAllText(utf8, "Grüße", new UTF8Encoding(true));
            string ansi = Path.Combine(folder, "ansi.txt");
            File.WriteAllBytes(ansi, Encoding.GetEncoding("Windows-1252").GetBytes("Grüße"));

            foreach (string source in new[] { utf16, utf8, ansi })
            {
                string target = source + ".out";
                Assert.True(MqFileUtils.ForceEncoding(source, Encoding.UTF8, target));
                Assert.Equal("Grüße", File.ReadAllText(target, Encoding.UTF8));
            }
            // Source and target may be the same file.
            Assert.True(MqFileUtils.ForceEncoding(utf16, Encoding.Unicode, utf16));
            Assert.Equal("Grüße", File.ReadAllText(utf16, Encoding.Unicode));

            string empty = Path.Combine(folder, "empty.txt");
            File.WriteAllBytes(empty, new byte[0]);
            // An empty source returns false and writes no target. A missing source also returns
            // false.
            Assert.False(MqFileUtils.ForceEncoding(empty, Encoding.UTF8, empty + ".out"));
            Assert.False(File.Exists(empty + ".out"));
            Assert.False(MqFileUtils.ForceEncoding(Path.Combine(folder, "missing.txt"), Encoding.UTF8, empty));
        }

        [Fact]
        public void WriteATextFileAndOpenIt()
        {
            string bin = NewFolder("bin");
            string opened = Path.Combine(bin, "opened.txt");
            string notepad = Path.Combine(bin, "notepad.exe");
            // A shell script named notepad.exe, placed first on PATH, writes out the argument it
            // was started with, so the opened file can be checked.
            File.WriteAllText(notepad, "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + notepad).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                string file = Path.Combine(NewFolder("open"), "note.txt");
                MqFileUtils.CreateTextFileAndOpen("line1\nline2\r\nline3", file);
                // The mixed line endings are rewritten as Environment.NewLine, and the file reads
                // back as UTF-8.
                Assert.Equal("line1" + Environment.NewLine + "line2" + Environment.NewLine + "line3", File.ReadAllText(file, Encoding.UTF8));
                // The file is opened by another process, so this polls up to 50 times at 100 ms
                // each, about five seconds.
                for (int i = 0; i < 50 && !File.Exists(opened); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(file, File.ReadAllText(opened).Trim());
            }
            finally
            {
                // PATH is restored even if an assertion fails, so later code does not find the
                // script first.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
