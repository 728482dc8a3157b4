using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Web;
using System.IO;
using System.Runtime.InteropServices;
using System.Management;

namespace SolvoFen
{
    /// <summary>
    /// This class is created in order to make it easier to call exe from VB/Scripts
    /// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("1D8A8FFD-526C-4da8-963C-221B987B381D"), ProgId("SolvoFen.VNProcess"), ComDefaultInterface(typeof(IVNProcess))]
	public class VNProcess : IVNProcess
	{
		/// <summary>
		/// RunCommand - used VB/Script DCAutomation.exe to relaunch to runNoMU.exe
		/// </summary>
		/// <param name="fileName">an application file path of the program to start</param>
		/// <param name="arguments">arguments that would be passed into application being started. Its acceptable to pass an empty string</param>
		/// <param name="waitForExit">if need to wait for process to exit</param>
		/// <param name="notRunIfSameExeAndArgsRunning">If true WILL not start this process (even if it is passes start up checks) if the process is already running</param>
		/// <param name="maxTimeToWait">Wait in ms if below or equal 0 (default), waits until process finishes</param>
		/// <param name="processPriority">If defined this will set process priority for new process, if undefined process priority of new process will not be changed</param>
		/// <returns>True if success, false if fail</returns>
		public bool RunCommand(string fileName, string arguments, bool waitForExit, bool notRunIfSameExeAndArgsRunning, int maxTimeToWait = 0, ProcessPriorityClass processPriority = ProcessPriorityClass.Normal)
		{
			// Returns true once a process object was obtained, even if setting its priority or
			// waiting fails afterwards. Returns false when the run is skipped as a duplicate, when
			// the shell starts nothing, or on any error, which is logged.
			bool bPassChecks = false;
			try
			{
				// Check if the same process is already running
				if (notRunIfSameExeAndArgsRunning)
				{
					// If the process is already running then we will not run the command
					Process proc = VNProcess.FindSameProcessRunningInstance(fileName, arguments, true);
					if (proc != null)
					{
						// Then exit without doing anything ...
						MqEventLog.LogInformation("VNProcess.RunCommand Skip calling because another instance is running:" + fileName + " with args " + arguments);
						// Clearing the name is what sends the call to the "nothing to run" branch
						// below. A duplicate means the same full path and the same arguments.
						fileName = "";
					}
				}
				if (fileName != "")
				{
					MqEventLog.LogInformation("VNProcess.RunCommand Calling exec using command line " + fileName + " with args " + arguments);
					// With UseShellExecute, the hidden WindowStyle is what hides the window.
					// Process.Start can return null when the shell passes the request to a process
					// that is already running.
					ProcessStartInfo psi = new ProcessStartInfo(fileName)
					{
						WindowStyle = ProcessWindowStyle.Hidden,
						FileName = fileName,
						Arguments = arguments,
						CreateNoWindow = true,
						UseShellExecute = true
					};
					using (var process = Process.Start(psi))
					{
						if (process != null)
						{
							bPassChecks = true;
							// If this throws, for example because the process has already ended, the
							// error is logged and the wait below still runs.
							try
							{
								process.PriorityClass = processPriority;
							}
							catch (Exception ex)
							{
								MqEventLog.LogError(ex);
							}
						}
					
						if (bPassChecks && waitForExit)
						{
							// A value of zero or less waits with no limit. When a timed wait expires,
							// the process is left running.
							if (maxTimeToWait > 0)
							{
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
					MqEventLog.LogInformation("VNProcess.RunCommand Nothing to run: file name: " + fileName + " with args " + arguments, MqEventLog.EventLogLevel.Debug);
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(MqException.Wrap(ex));
			}
			return bPassChecks;
		}

        /// <summary>
        /// Searches for processes running with the same Exe
        /// </summary>
        /// <returns></returns>
        public static Process FindSameProcessRunningInstance()
        {
            // Matches on the full path of this executable only and ignores arguments. The current
            // process itself is never returned.
            Process currentProc = Process.GetCurrentProcess();
            return VNProcess.FindSameProcessRunningInstance(currentProc.MainModule.FileName, "", false);
        }
        /// <summary>
        /// Searches for processes running with the same Exe and (maybe) same arguments
        /// </summary>
        /// <param name="fileNameToMatch">File Name that the Command must have</param>
        /// <param name="argumentsToMatch">Arguments that must match command arguments (if matchArguments is Ttrue)</param>
        /// <param name="matchArguments">If true it will use argumentsToFind to see if the command matches existing arguments</param>
        /// <returns></returns>
        public static Process FindSameProcessRunningInstance(string fileNameToMatch, string argumentsToMatch, bool matchArguments)
        {
            try
            {
                if (fileNameToMatch != "")
                {
                    // Candidates are found by bare name. The full path must then match, ignoring
                    // letter case. A process that cannot be inspected is logged and skipped.
                    string processExeName = System.IO.Path.GetFileNameWithoutExtension(fileNameToMatch);

                    var currentProc = Process.GetCurrentProcess();

                    Process[] processes = Process.GetProcessesByName(processExeName);
                    MqEventLog.LogInformation("Found " + processes.Length + " processes with name:" + processExeName, MqEventLog.EventLogLevel.Debug);
                    foreach (Process proc in processes)
                    {
                        try
                        {
                            // Verify it is not the current process - there is no way we can determine this one is the
                            // same process have procId (and not command line).
                            if (proc.Id != currentProc.Id)
                            {
                                MqEventLog.LogInformation("Another running process found with id: " + proc.Id + ". Trying to match Exe Name:" + fileNameToMatch, MqEventLog.EventLogLevel.Debug);
                                // it can happen that process exits after the above tests - so re-test again after .HasExited test
                                if (!proc.HasExited && proc.MainModule != null)
                                {

                                    // Then make sure that the process exe and command line is precisely the same as the one we
                                    // are trying to run.
                                    MqEventLog.LogInformation("Another running process found: " + proc.MainModule.FileName + ". Trying to match Exe Name:" + fileNameToMatch, MqEventLog.EventLogLevel.Debug);
                                    if (string.Equals(proc.MainModule.FileName, fileNameToMatch, StringComparison.OrdinalIgnoreCase))
                                    {
                                        if(!matchArguments)
                                            return proc;
                                        else
                                        {
                                            if (HasSameCommandLineArguments(proc.Id, argumentsToMatch))
                                                return proc;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MqEventLog.LogError(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return null;
        }

        private static bool IsSameCommandLine(int processIDToCheck, string fileNameToMatch, String argumentsToMatch)
        {
            // Compares the full command line from WMI, ignoring case and outer spaces. It tries
            // first with the path in quotes, then without. An empty WMI result never matches.
            bool isSameCommandLine = false;
            string runningProcCommandLine = GetRunningProcessCommandLine(processIDToCheck);
            // With the quotes
            string fullCommandLine = VNString.SurroundQuote(fileNameToMatch) + " " + argumentsToMatch;
            if (runningProcCommandLine != "")
            {
                if (runningProcCommandLine.Trim().Equals(fullCommandLine.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    isSameCommandLine = true;
                }
                else
                {
                    // Try without the quotes
                    fullCommandLine = fileNameToMatch + " " + argumentsToMatch;
                    if (runningProcCommandLine.Trim().Equals(fullCommandLine.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        isSameCommandLine = true;
                    }
                }
            }
            if (!isSameCommandLine)
                MqEventLog.LogInformation("Not the same command line. Process being checked has the command line: " + runningProcCommandLine + ".\n Trying to match command line:" + fullCommandLine, MqEventLog.EventLogLevel.Debug);
            return isSameCommandLine;
        }

        private static bool HasSameCommandLineArguments(int processIDToCheck, string argumentsToMatch)
        {
            // Null and empty arguments count as the same, so a process with no arguments matches
            // an empty request. Otherwise both must match, ignoring case and outer spaces.
            bool hasSameCommandLine = false;
            string argumentsRunningProc = GetProcessCommandLineArguments(processIDToCheck);
            if (string.IsNullOrEmpty(argumentsRunningProc) && string.IsNullOrEmpty(argumentsToMatch))
            {
                hasSameCommandLine = true;
            }
            else if (!string.IsNullOrEmpty(argumentsRunningProc) && !string.IsNullOrEmpty(argumentsToMatch) &&
                argumentsRunningProc.Trim().Equals(argumentsToMatch.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                hasSameCommandLine = true;
            }
            MqEventLog.LogInformation((hasSameCommandLine ? "" : "NOT") + string.Format(" The same command line arguments: {0} and {1}", argumentsRunningProc, argumentsToMatch), MqEventLog.EventLogLevel.Debug);
            return hasSameCommandLine;
        }

		/// <summary>
		/// Returns a string which provides the full command line used to call the process with the procId
		/// </summary>
		/// <param name="processID">ID of process that will be interrogated.</param>
		/// <returns></returns>
		public static string GetRunningProcessCommandLine(int processID)
        {
			// Empty when the process is gone, when its command line cannot be read, or when the
			// WMI query fails.
			string commandLine = "";
			try 
            {
				// Run a WMI query on the WMI object to get the Processs using the selected procID
                string wmiQuery = String.Format("select CommandLine from Win32_Process where ProcessId={0}", processID);
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery))
                using (ManagementObjectCollection retObjectCollection = searcher.Get())
                {
                    foreach (ManagementObject retObject in retObjectCollection)
                    {
                        commandLine = MqCenUtils.IfNull(retObject["CommandLine"]);
                        // We are just going to use the first ...
                        break;
                    }
                }
            }
			catch (Exception ex) { MqEventLog.LogError(ex); }
							
			return commandLine;
		}

        /// <summary>
        /// Returns arguments of commandline that was used to start running process
        /// </summary>
        /// <param name="processID">process from which we are trying to retrieve commandline</param>
        /// <returns></returns>
        public static string GetProcessCommandLineArguments(int processID)
        {
            string arguments = "";
            try
            {
                string commandLine = GetRunningProcessCommandLine(processID);

                // Skips the program part. For "C:\a b\x.exe" -y (path in quotes), the closing
                // quote is found and the text two characters later, "-y", is returned. Without
                // quotes, everything after the first space is returned, so an unquoted path
                // containing spaces is split inside the path.
                if(commandLine.StartsWith("\""))
                {
                    int i = commandLine.IndexOf('"', 1);
                    if(i > 0)
                    {
                        if(i + 2 < commandLine.Length)
                        {
                            arguments = commandLine.Substring(i + 2);
                        }
                    }
                }
                else
                {
                    int i = commandLine.IndexOf(' ');
                    if(i > 0)
                    {
                        arguments = commandLine.Substring(i + 1);
                    }
                }

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return arguments;
        }
		/// <summary>
		/// Returns A LIST of ALL PIDs that have exactly the same process name (case insensitive).
		/// This is useful when you want to get process ID with which the process (command started)
		/// to run also (e.g. to be later used in TerminateProcess API).
		/// </summary>
		/// <param name="fileNameToMatch">The filename of the process we want to know the PID of; if 0 length string is given no PIDs are returned.</param>
		/// <returns></returns>
		public Scripting.Dictionary GetProcesses(string fileNameToMatch)
		{
			// Maps each PID to its command line in a COM dictionary for script callers. Unlike
			// FindSameProcessRunningInstance, this includes the current process. A process that
			// cannot be inspected is logged and skipped.
			Scripting.Dictionary processList = new Scripting.Dictionary();

			try
			{
				if (fileNameToMatch != "")
				{
					// The name lookup ignores the extension. The full path must then match,
					// ignoring letter case.
					string processOrExeName = System.IO.Path.GetFileNameWithoutExtension(fileNameToMatch);          

					Process[] processes = Process.GetProcessesByName(processOrExeName);
					MqEventLog.LogInformation("Found " + processes.Length + " processes with name:" + processOrExeName, MqEventLog.EventLogLevel.Debug);
					foreach (Process proc in processes)
					{
						try
						{
							// Check if they are the same module name (if the procName matches)
							if (!proc.HasExited && string.Equals(proc.MainModule.FileName, fileNameToMatch, StringComparison.OrdinalIgnoreCase))
							{
								string commandLine = GetRunningProcessCommandLine(proc.Id);

								// Commnad line can be empty string but if the procName (the exe name) matches - that's
								// good enough
								object key = proc.Id;
								object item = commandLine;
								processList.Add(ref key, ref item);
							}
						}
						catch (Exception ex) { MqEventLog.LogError(ex); }
					}
				}
			}
			catch (Exception ex) { MqEventLog.LogError(ex); }

			return processList;
		}
        /// <summary>
        /// Changes process priority of current process
        /// </summary>
        /// <param name="newPriority">Priority to which current process will be changed</param>
        public static void ChangePriority(ProcessPriorityClass newPriority)
        {
            try
            {
                // The using block releases only the Process handle; the running process is not
                // affected.
                using (Process currentProc = Process.GetCurrentProcess())
                {
                    currentProc.PriorityClass = newPriority;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

		public static void Start(string exeFilePath, string arguments)
        {
			// Unlike the other members, failures here are not caught and reach the caller.
			Process.Start(exeFilePath, arguments);
        }
		
		public static string GetCurrentVNConfigProcessPath()
		{
			string exeFilePath = string.Empty;

			try
			{
				//Try getting the current assembly location
				string currentDllLocation = typeof(VNProcess).Assembly.Location;

				// Uses this assembly's own path only when the file is named vnconfig.exe;
				// otherwise uses the host executable's path. Empty on error.
				if (!string.IsNullOrWhiteSpace(currentDllLocation) &&
					Path.GetFileName(currentDllLocation).Equals("vnconfig.exe", StringComparison.OrdinalIgnoreCase))
				{
					exeFilePath = currentDllLocation;
				}
				else
				{
					exeFilePath = Process.GetCurrentProcess().MainModule.FileName;
				}

			}
			catch (Exception ex) { MqEventLog.LogError(ex); }

			return exeFilePath;
		}

		public static int GetCPU()
		{
			try
			{
				using (var counter = new PerformanceCounter(@"Processor", @"% Processor Time", "_Total"))
				{

					// A new counter's first NextValue returns 0, so this first logged value does
					// not reflect load.
					MqEventLog.LogInformationDebug($"CPU:{(int)counter.NextValue()}");

					// Starts a fresh sample so that the value read after the sleep covers the 500
					// ms window.
					counter.NextValue();
					Thread.Sleep(500);
					var value = (int)counter.NextValue();

					MqEventLog.LogInformationDebug($"CPU:{value}");

					return value;
				}
			}
			catch
			{
				// -1 marks failure so it cannot be mistaken for an idle reading of 0.
				return -1;
			}
		}
	}
}
