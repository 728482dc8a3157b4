/*
 * Starts external programs hidden through the shell and finds running copies of an executable,
 * exposed to COM through IVNProcess. RunCommand can first call FindSameProcessRunningInstance,
 * which lists processes by name and skips the current one. It compares the full module path
 * ignoring case and, when asked, also the command line read from WMI by
 * GetRunningProcessCommandLine. GetProcesses uses the same path match to return every copy with
 * its command line in a Scripting Dictionary. Most failures are logged and turned into false,
 * null, "" or a partial result, but Start does not catch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using Scripting;

namespace SolvoFen
{
    /// <summary>
    /// The fixed GUID and ProgId let COM clients create the class by name. ClassInterfaceType.None
    /// means COM sees only IVNProcess members, and static methods are not reachable through COM.
    /// </summary>
    [Guid("1D8A8FFD-526C-4da8-963C-221B987B381D")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SolvoFen.VNProcess")]   
    [ComDefaultInterface(typeof(IVNProcess))]
    public class VNProcess : IVNProcess
    {
        /// <summary>
        /// Returns true once Process.Start hands back a process, whatever its exit code and even if
        /// a timed wait runs out. It returns false when the call is skipped, nothing starts, or an
        /// exception is logged. maxTimeToWait is in milliseconds; 0 or less waits without limit.
        /// </summary>
        public bool RunCommand(string fileName, string arguments, bool waitForExit, bool notRunIfSameExeAndArgsRunning, int maxTimeToWait = 0 ,ProcessPriorityClass processPriority = ProcessPriorityClass.Normal)
        {
            bool success = false;
            try
            {
                if (notRunIfSameExeAndArgsRunning)
                {
                    Process p = FindSameProcessRunningInstance(fileName, arguments, true);
                    if (p != null)
                    {
                        MqEventLog.LogInformation($"VNProcess.RunCommand Skip calling because another instance is running:" + fileName + " with args " + arguments, MqEventLog.EventLogLevel.NormalHighlights);
                        // Clearing the name sends control to the "Nothing to run" branch below. An
                        // empty name passed by the caller is skipped the same way.
                        fileName = "";
                    }
                }
                if (fileName != "")
                {
                    MqEventLog.LogInformation($"VNProcess.RunCommand Calling exec using command line " + fileName + " with args " + arguments, MqEventLog.EventLogLevel.NormalHighlights);
                    var info = new ProcessStartInfo(fileName);
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    info.FileName = fileName;
                    info.Arguments = arguments;
                    info.CreateNoWindow = true;
                    info.UseShellExecute = true;

                    using (Process process = System.Diagnostics.Process.Start(info))
                    {
                        // With UseShellExecute, Process.Start can return null when no new process
                        // is created, for example when an existing one is reused. In that case
                        // success stays false and nothing is waited on.
                        if (process != null)
                        {
                            success = true;
                            // The priority is set after start, so the process runs briefly at the
                            // default priority first. If that fails, the error is logged and the wait
                            // below still runs.
                            try
                            {
                                process.PriorityClass = processPriority;
                            }
                            catch (Exception ex)
                            {
                                MqEventLog.LogError(ex);
                            }
                        }

                        if (success & waitForExit)
                        {
                            //note: use WaitForExit but ReadToEnd causes questionable deadloks
                            if (maxTimeToWait > 0)
                            {
                                // On timeout the process is left running and the method still
                                // returns true.
                                process.WaitForExit(maxTimeToWait);
                            }
                            else
                            {
                                process.WaitForExit();
                            }
                        }
                    }
                }
                else
                {
                    MqEventLog.LogInformation($"VNProcess.RunCommand Nothing to run: file name: " + fileName + " with args " + arguments, MqEventLog.EventLogLevel.Debug);
                }

            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the caller only sees false.
                var ex2 = MqException.Wrap(ex);
                MqEventLog.LogError(ex2);
            }
            return success;
        }

        /// <summary>
        /// Matches the current executable's path without arguments. The search skips the current
        /// process, so a non-null result means another copy of this program is running.
        /// </summary>
        public static Process FindSameProcessRunningInstance()
        {
            Process currProcess = System.Diagnostics.Process.GetCurrentProcess();
            return FindSameProcessRunningInstance(currProcess.MainModule.FileName,"", false);
        }

        /// <summary>
        ///  If a process of the same running instance exist, return the running process; null otherwise
        /// </summary>
        public static Process FindSameProcessRunningInstance(string fileNameToMatch, string argumentsToMatch, bool matchArguments)
        {
            try
            {
                if (fileNameToMatch != "")
                {
                    // GetProcessesByName takes the bare name, so "C:\Tools\ExcelSync.exe" is
                    // searched as "ExcelSync". That finds copies in any folder, and the path
                    // comparison below narrows them to this file. The first match in enumeration
                    // order is returned.
                    var processNameToMatch = Path.GetFileNameWithoutExtension(fileNameToMatch);
                    Process currProcess = System.Diagnostics.Process.GetCurrentProcess();
                    var processlist = System.Diagnostics.Process.GetProcessesByName(processNameToMatch);                    
                    MqEventLog.LogInformation("Found " + processlist.Length + " processes with name:" + processNameToMatch, MqEventLog.EventLogLevel.Debug);
                    foreach (Process p in processlist)
                    {
                        // Errors for one process, such as access denied on HasExited, are logged
                        // and the scan moves on to the next process.
                        try
                        {
                            if (p.Id != currProcess.Id)
                            {
                                MqEventLog.LogInformation("Another running process found with id: " + p.Id + ". Trying to match Exe Name:" + fileNameToMatch, MqEventLog.EventLogLevel.Debug);
                                if (!p.HasExited)
                                {
                                    // MainModule can throw for processes of another bitness or with
                                    // higher rights; such a process is logged and skipped.
                                    if (p.MainModule != null)
                                    {
                                        MqEventLog.LogInformation("Another running process found: " + p.MainModule.FileName + ". Trying to match Exe Name:" + fileNameToMatch, MqEventLog.EventLogLevel.Debug);
                                        // An ordinal path match that ignores letter case, so a differently
                                        // cased path to the same file matches.
                                        if (string.Equals(p.MainModule.FileName, fileNameToMatch, StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (!matchArguments)
                                            {
                                                return p;
                                            }
                                            else
                                            {
                                                // WMI is queried only when matchArguments is set,
                                                // once for each process whose path matched.
                                                if (IsSameCommandLine(p.Id, fileNameToMatch, argumentsToMatch))
                                                {
                                                    return p;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            MqEventLog.LogError(e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
            return null;
        }

        private static bool IsSameCommandLine(int processIDToCheck, string fileNameToMatch, string argumentsToMatch)
        {
            bool isSameCommandLine = false;
            string runningProcessCommandLine = GetRunningProcessCommandLine(processIDToCheck);
            // Both comparisons are trimmed and ignore case. The first tries the path as returned
            // by VNString.SurroundQuote, a space and the arguments; the second tries the bare
            // path, a space and the arguments. Spacing inside the arguments must match exactly.
            string runningProcessCommandLine2 = VNString.SurroundQuote(fileNameToMatch) + " " + argumentsToMatch;
            // An empty command line, which comes back when WMI fails or finds nothing, never
            // matches.
            if (runningProcessCommandLine != "")
            {
                if (runningProcessCommandLine.Trim().Equals(runningProcessCommandLine2.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    isSameCommandLine = true;
                }
                else
                {
                    runningProcessCommandLine2 = fileNameToMatch + " " + argumentsToMatch;
                    if (runningProcessCommandLine.Trim().Equals(runningProcessCommandLine2.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        isSameCommandLine = true;
                    }
                }
            }

            if (!isSameCommandLine)
            {
                MqEventLog.LogInformation("Not the same command line. Running process has the command line: " + runningProcessCommandLine + ".\n Trying to match command line:" + fileNameToMatch + ' ' + argumentsToMatch, MqEventLog.EventLogLevel.Debug);
            }
            return isSameCommandLine;
        }
        public static string GetRunningProcessCommandLine(int processID)
        {
            string sCommandLine = "";
            try
            {
                // Queries Win32_Process for the one process id and reads the first row only. A
                // process that has already ended gives no row, so the result stays "".
                var uQuery = string.Format("select CommandLine from Win32_Process where ProcessId={0}", processID);
                using (var searcher = new ManagementObjectSearcher(uQuery))
                using (var moc = searcher.Get())
                {
                    foreach (var o in moc)
                    {
                        var mo = (ManagementObject)o;
                        sCommandLine = MqCenUtils.IfNull(mo["CommandLine"]);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return sCommandLine;
        }

        public Dictionary GetProcesses(string fileNameToMatch)
        {
            Dictionary dictProcesses = null;
            // The Dictionary is created before the try, so an empty name or a failure gives an
            // empty or partly filled Dictionary, never null. Keys are process ids and values are
            // their command lines.
            dictProcesses = new Dictionary();

            try
            {
                if (fileNameToMatch != "")
                {
                    var processNameToMatch = Path.GetFileNameWithoutExtension(fileNameToMatch);
                    var processlist = System.Diagnostics.Process.GetProcessesByName(processNameToMatch);
                    MqEventLog.LogInformation("Found " + processlist.Length + " processes with name:" + processNameToMatch, MqEventLog.EventLogLevel.Debug);
                    foreach (Process p in processlist)
                    {
                        try
                        {
                            if (!p.HasExited)
                            {
                                // Unlike FindSameProcessRunningInstance, the current process is
                                // not excluded. A process whose MainModule cannot be read is
                                // logged and left out.
                                if (string.Equals(p.MainModule.FileName, fileNameToMatch, StringComparison.OrdinalIgnoreCase))
                                {
                                    var cmdLine = GetRunningProcessCommandLine(p.Id);
                                    dictProcesses.Add(p.Id, cmdLine);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            MqEventLog.LogError(e);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
            return dictProcesses;
        }

        public static void ChangePriority(System.Diagnostics.ProcessPriorityClass newPriority)
        {
            try
            {
                using (var currProcess = System.Diagnostics.Process.GetCurrentProcess())
                {

                    // Changes the priority of the calling process. Any failure, such as lacking
                    // rights for a higher class, is logged and ignored.
                    currProcess.PriorityClass = newPriority;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        public static void Start (string exeFilePath, string arguments)
        {
           // There is no logging or catch here, unlike RunCommand: exceptions from Process.Start
           // reach the caller, and the started process is neither waited on nor returned.
           Process.Start (exeFilePath, arguments);
        }
    }
}
