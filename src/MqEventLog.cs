/*
 * Static logging front end that writes errors, warnings and information either to the Windows
 * event log or to a dated file, chosen by LogOutput. Every public Log call first passes ShouldLog,
 * which tests the message level against a bit mask loaded once from the registry and cached in
 * CurrentLogLevel, then calls Init to prepare the chosen target, then WriteEntry. Event log
 * entries longer than one entry allows are split into numbered pieces, while file output goes
 * through a short-lived MqFileLog per entry. The MqException overloads use WasLogged so one
 * exception is written only once.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Win32;
using SolvoFen;

namespace SolvoFen
{
	public class MqEventLog : IMqEventLog
	{

		/// <summary>
		/// Bit flags; a message's level is tested against the configured mask in ShouldLog, and
		/// NormalMin bypasses the mask.
		/// </summary>
		public enum EventLogLevel
		{
			NormalMin = 1,
			NotUsed = 2,	// use to deprecate level, dup: 0X2
			Logons = 4,
			Warnings = 8,
			NormalHighlights = 16,	// top level - 0x10
			NormalMed = 32, // mid level - 0x20
			ClassInit = 64, // used for calls to init in class constructors - 0x40
			Debug = 128, // very detailed debug type stuff
			DebugEmail = 256 // debugging of email related issues - 0x100
		}

		/// <summary>
		/// Ready-made masks: Default is 1|4 = 5 and DebugVerbose is 191, which leaves out ClassInit
		/// and DebugEmail.
		/// </summary>
		public enum CommonLogLevels
		{
			Default = (int)(EventLogLevel.NormalMin | EventLogLevel.Logons),
			DebugVerbose = (int)(EventLogLevel.NormalMin | EventLogLevel.NotUsed | EventLogLevel.Logons | EventLogLevel.Warnings
				| EventLogLevel.NormalHighlights | EventLogLevel.NormalMed | EventLogLevel.Debug)
		}

		/// <summary>
		/// Only Errors is written by the shown code, and only for pieces of split entries; unsplit
		/// entries carry no explicit id.
		/// </summary>
		public enum EventID
		{
			Information = 1000,
			Warnings = 2000,
			Errors = 3000,
			Critical = 4000,
			Other = 5000,
		}

		#region Customizations
		private const string SPLIT_HEADER = "*** LOG ENTRY SPLITTED BECAUSE TOO LARGE - PART #{0}\r\n\r\n";
		private const int HEADER_SIZE = 80;
		/// <summary>
		/// 16298 + 80 = 16378, the length a split piece may reach once its part header is
		/// prepended.
		/// </summary>
		private const int MAX_CHARACTERS_ONE_ENTRY_WITH_HEADER = MAX_CHARACTERS_ONE_ENTRY_NOHEADER + HEADER_SIZE;
		private const int MAX_CHARACTERS_ONE_ENTRY_NOHEADER = 16298;

		private const string SRC_VECTOR_NETWORKS = "Pelsavik";
		private const string REG_MQ = @"Software\Pelsavik";
		private const string REG_VALUE_LOG_LEVEL = "EventLogLevel";
		private const string LOGS_FOLDER = "logs";
		/// <summary>
		/// Shared by every call; created lazily by InitEventLog and left null while output goes to
		/// a file.
		/// </summary>
		private static EventLog m_EventLog = null;
		#endregion

		/// <summary>
		/// Zero means the mask has not been loaded yet, so GetEventLogLevel reads it from the
		/// registry.
		/// </summary>
		public static int CurrentLogLevel { get; set; } = 0;

		/// <summary>
		/// Get returns an empty string and set does nothing while no EventLog object exists, as
		/// happens with file output.
		/// </summary>
		public static string Source
		{
			get
			{
				string s = "";
				Init();
				if (m_EventLog != null)
				{
					s = m_EventLog.Source;
				}
				return s;
			}
			set
			{
				Init();
				if (m_EventLog != null)
				{
					m_EventLog.Source = value;
				}
			}
		}
		/// <summary>
		/// Called before each write; both initializers return at once after their first successful
		/// run.
		/// </summary>
		private static void Init()
		{
			if (LogOutput == LogOutputType.SystemLog)
			{
				InitEventLog();
			}
			else
			{
				InitFileLog();
			}
		}

		private static void InitEventLog()
		{
			if (m_EventLog == null)
			{
				m_EventLog = new EventLog();
			}

			// An empty source means the object has not been set up; the source is assigned before
			// LogInformation runs, so the nested Init sees a non-empty source and does not
			// re-enter this block.
			if (m_EventLog.Source.Length == 0)
			{
				try
				{
					RegistryKey registrySubKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\Application\PelsaVik", false);
					if (registrySubKey == null)
					{
						m_EventLog.Source = SRC_VECTOR_NETWORKS;
						LogInformation("Initializing PelsaVik Event Log");
					}
					else
					{
						m_EventLog.Source = SRC_VECTOR_NETWORKS;
					}
				}
				catch
				{
					// Any failure in the registry lookup falls back to the runtime's own event
					// source name.
					m_EventLog.Source = ".NET Runtime";
				}
			}
		}

		/// <summary>
		/// Cached log file path; null until InitFileLog builds it, and reset to null by
		/// PrepareNewLogFile.
		/// </summary>
		static string _fileLogName = null;
		/// <summary>
		/// Single saved level for PushLevel and PopLevel; starts at Default (5).
		/// </summary>
		private static int _prevLevel = (int)CommonLogLevels.Default;

		public enum LogOutputType { SystemLog, File }

		/// <summary>
		/// Switching to File takes effect on the next write, whose Init builds the file name;
		/// MqFileLog sets this back to SystemLog when it cannot open the file.
		/// </summary>
		public static LogOutputType LogOutput = LogOutputType.SystemLog;
		private static void InitFileLog()
		{
			if (_fileLogName == null)
			{
				// The name is VZ plus the day's date in yyyy-MM-dd form plus .log, inside a logs
				// folder under the server folder; an existing file of that name is moved aside
				// first, so each new name starts an empty file.
				string s = DateTime.Now.ToString("yyyy-MM-dd");
				string logFolder = Path.Combine(BRAVOVIOInstallationPaths.ServerFolder(), LOGS_FOLDER);
				if (!Directory.Exists(logFolder))
				{
					Directory.CreateDirectory(logFolder);
				}
				_fileLogName = Path.Combine(logFolder, "VZ" + s + ".log");
				MakeThisFileUnique(_fileLogName);
			}
		}

        /// <summary>
        /// Helps prepare for a new log file name will be selected, so we don't end up with one gigantic log file.
        /// </summary>
        public static void PrepareNewLogFile()
        {
            try
            {
                // The next Init builds the name again from the current date and moves any existing
                // file of that name aside.
                _fileLogName = null;
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }


		/// <summary>
		/// Moves an existing file to the first free numbered name, leaving the original path free:
		/// if VZx.log and VZx_1.log exist, VZx.log becomes VZx_2.log.
		/// </summary>
		private static void MakeThisFileUnique(string fileLogName)
		{
			try
			{
				if (File.Exists(fileLogName))
				{
					string sFileDir = Path.GetDirectoryName(fileLogName);
					string fileWOExt = Path.GetFileNameWithoutExtension(fileLogName);
					string sFileExt = Path.GetExtension(fileLogName);
					// find next unused filename
					int i = 1;
					string renameFileName;
					do
					{
						// rename this dup filename
						renameFileName = Path.Combine(sFileDir, string.Format("{0}_{1}{2}", fileWOExt, i++, sFileExt));
					}
					while (File.Exists(renameFileName));
					File.Move(fileLogName, renameFileName);
				}
			}
			catch (Exception e)
			{
				LogError(e);
			}
		}

		/// <summary>
		/// A non-zero cached mask is returned without touching the registry; otherwise a value
		/// named after the executable wins over the general EventLogLevel value, and if neither
		/// exists the mask stays 0 and the registry is read again on the next call.
		/// </summary>
		public static int GetEventLogLevel()
		{
			try
			{
				if (CurrentLogLevel == 0)
				{
					using (RegistryKey registrySubKey = Registry.LocalMachine.OpenSubKey(REG_MQ, false))
					{
						string s = AppDomain.CurrentDomain.FriendlyName;

						// remove application path
						if (s.LastIndexOf("/") > 0)
						{
							s = s.Substring(s.LastIndexOf("/") + 1);
							// this is based off executable name containing a dash on 
							// e.g. VZRcvd-178, we want to ignore build #
							s = s.Substring(0, s.IndexOf("-"));
						}

						// The trimmed, lower-cased executable name forms the value name, so an
						// executable named Rcv gives EventLogLevel_rcv.
						object o = registrySubKey.GetValue("EventLogLevel_" + s.ToLower());
						if (o != null)
						{
							CurrentLogLevel = (int)o;
						}
						else
						{
							o = registrySubKey.GetValue(REG_VALUE_LOG_LEVEL);
							if (o != null)
							{
								CurrentLogLevel = (int)o;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// LogError uses NormalMin, which ShouldLog accepts without calling back into this
				// method, so a failure here cannot recurse.
				LogError(e);
			}
			return CurrentLogLevel;
		}

		private static bool ShouldLog(EventLogLevel level)
		{
			// special override since closing ticket, want to make sure it's added
			if (level == EventLogLevel.NormalMin)
			{
				return true;
			}
			// Example: Debug (128) with mask Default (5) gives 128 & 5 = 0, so nothing is written;
			// with DebugVerbose (191) it gives 128 and the entry is written.
			return ((int)level & GetEventLogLevel()) != 0;
		}


		public static MqException LogError(MqException e)
		{
			return LogError(e, EventLogLevel.NormalMin);
		}

		/// <summary>
		/// WasLogged is set only after a write, so a call filtered out by level leaves the
		/// exception free to be logged later; the same instance is returned so it can be rethrown.
		/// </summary>
		public static MqException LogError(MqException e, EventLogLevel level)
		{
			if (ShouldLog(level) && (e.WasLogged == false))
			{
				LogError((Exception)e);
				e.WasLogged = true;
			}
			return e;
		}

		public static void LogError(Exception e, string message)
		{
			LogError(e, message, EventLogLevel.NormalMin);
		}

		public static void LogError(Exception e)
		{
			LogError(e, EventLogLevel.NormalMin);
		}

		public static void LogError(Exception e, EventLogLevel level)
		{
			LogError(e, "", level);
		}

		public static void LogError(Exception e, string message, EventLogLevel level)
		{
			if (ShouldLog(level))
			{
				Init();
				// A non-empty message gets a line break so the exception text starts on its own
				// line.
				if (!string.IsNullOrEmpty(message))
				{
					message += "\n";
				}
				WriteEntry(message + GetFormattedMessage(e), EventLogEntryType.Error);
			}
		}

		public static void LogError(string message)
		{
			LogError(message, EventLogLevel.NormalMin);
		}

		public static void LogError(string message, EventLogLevel level)
		{
			if (ShouldLog(level))
			{
				Init();
				WriteEntry(message, EventLogEntryType.Error);
			}
		}

		public static void LogError(string message, MethodBase method)
		{
			LogError(message, method, EventLogLevel.NormalMin);
		}

		public static void LogError(string message, MethodBase method, EventLogLevel level)
		{
			if (ShouldLog(level))
			{
				Init();
				WriteEntry(GetFormattedMessage(message, method), EventLogEntryType.Error);
			}
		}

		public static MqException LogWarning(MqException e)
		{
			return LogWarning(e, EventLogLevel.NormalMin);
		}

		public static MqException LogWarning(MqException e, EventLogLevel level)
		{
			if (ShouldLog(level) && (e.WasLogged == false))
			{
				LogWarning((Exception)e);
				e.WasLogged = true;
			}
			return e;
		}

		public static void LogWarning(Exception e)
		{
			LogWarning(e, EventLogLevel.NormalMin);
		}

		public static void LogWarning(Exception e, EventLogLevel level)
		{
			if (ShouldLog(level))
			{
				Init();
				WriteEntry(GetFormattedMessage(e), EventLogEntryType.Warning);
			}
		}

		public static void LogWarning(string message)
		{
			LogWarning(message, EventLogLevel.NormalMin);
		}

		/// <summary>
		/// A call with only a message and a level binds to the two-parameter overload below, since
		/// C# prefers the candidate needing no default arguments, so this one is reached only when
		/// a member name or path is passed.
		/// </summary>
		public static void LogWarning(string message,
			EventLogLevel level,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "")
		{
			LogMessage(message, EventLogEntryType.Warning, level, memberName, sourceFilePath);
		}

		/// <summary>
		/// Prefixes the caller's file name without extension and member name, e.g. a call from Run
		/// in Worker.cs gives "Worker.Run: text"; the public overloads pass these through because
		/// the attributes here would otherwise capture the public method itself.
		/// </summary>
		private static void LogMessage(string message,
			EventLogEntryType logType,
			EventLogLevel level,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "")
		{
			if (ShouldLog(level))
			{
				Init();
				string classFileName = Path.GetFileNameWithoutExtension(sourceFilePath);
				WriteEntry(classFileName + "." + memberName + ": " + message, logType);
			}
		}

		public static void LogWarning(string message, EventLogLevel level)
		{
			if (ShouldLog(level))
			{
				Init();
				WriteEntry(message, EventLogEntryType.Warning);
			}
		}
		public static void LogWarning(string message, MethodBase method)
		{
			LogWarning(message, method, EventLogLevel.NormalMin);
		}

		public static void LogWarning(string message, MethodBase method, EventLogLevel level)
		{
			if (ShouldLog(level))
			{
				Init();
				WriteEntry(GetFormattedMessage(message, method), EventLogEntryType.Warning);
			}
		}

		public static MqException LogInformation(MqException e)
		{
			return LogInformation(e, EventLogLevel.NormalMin);
		}

		public static MqException LogInformation(MqException e, EventLogLevel level)
		{
			if (ShouldLog(level) && (e.WasLogged == false))
			{
				LogInformation((Exception)e);
				e.WasLogged = true;
			}
			return e;
		}

		public static void LogInformation(Exception e)
		{
			LogInformation(e, EventLogLevel.NormalMin);
		}

		public static void LogInformation(Exception e, EventLogLevel level)
		{
			if (ShouldLog(level))
			{
				Init();
				WriteEntry(GetFormattedMessage(e), EventLogEntryType.Information);
			}
		}

		public static void LogInformation(string message)
		{
			LogInformation(message, EventLogLevel.NormalMin);
		}

		public static void LogInformationDebug(string message)
		{
			LogInformation(message, EventLogLevel.Debug);
		}

		public static void LogInformationDebug(StringBuilder stringBuilder)
		{
			LogInformationDebug(stringBuilder.ToString());
		}


		public static void LogInformation(string message,
			EventLogLevel level,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "")
		{
			LogMessage(message, EventLogEntryType.Information, level, memberName, sourceFilePath);
		}

		public static void LogInformation(string message, MethodBase method)
		{
			LogInformation(message, method, EventLogLevel.NormalMin);
		}

		public static void LogInformation(string message, MethodBase method, EventLogLevel level)
		{
			if (ShouldLog(level))
			{
				Init();
				WriteEntry(GetFormattedMessage(message, method), EventLogEntryType.Information);
			}
		}

		public static void LogError(string message, Exception exception, bool includeStackTrace = false)
		{
			// Builds "message exception-message", adds the stack trace on a new line only when
			// asked and present, and writes it at NormalMin, so it is never filtered.
			var triggerMessage = exception != null ? message + " " + exception.Message : message;
			if (exception != null && includeStackTrace && !string.IsNullOrEmpty(exception.StackTrace))
			{
				triggerMessage += Environment.NewLine + exception.StackTrace;
			}
			LogError(triggerMessage);
		}

		/// <summary>
		/// Messages up to 16298 characters go out as one entry; longer ones are cut into
		/// 16298-character pieces with a numbered part header, and at most 10 pieces are written,
		/// so text past 162980 characters is dropped.
		/// </summary>
		private static void MqWriteEntry(string message, EventLogEntryType entryType)
		{
			bool errorHasOccured = false;
			try
			{
				if (message.Length > MAX_CHARACTERS_ONE_ENTRY_NOHEADER)
				{
					int seq = 1;
					string aPiece = message.Substring(0, MAX_CHARACTERS_ONE_ENTRY_NOHEADER);
					int startFrom = 0;
					while (!String.IsNullOrEmpty(aPiece))
					{
						// errorHasOccured is shared across pieces so a failing write reports
						// itself once per message.
						MqWriteOneEntry(string.Format(SPLIT_HEADER, seq) + aPiece, entryType, ref errorHasOccured);
						// Example: 40000 characters give pieces of 16298, 16298 and 7404, and the
						// short third piece ends the loop; a message that is an exact multiple
						// ends when the next Substring is empty.
						if (aPiece.Length < MAX_CHARACTERS_ONE_ENTRY_NOHEADER || seq >= 10)
						{
							break;
						}
						seq++;
						startFrom = startFrom + MAX_CHARACTERS_ONE_ENTRY_NOHEADER;
						aPiece = message.Substring(startFrom, Math.Min(MAX_CHARACTERS_ONE_ENTRY_NOHEADER, message.Length - startFrom));
					}
				}
				else
				{
					m_EventLog.WriteEntry(message, entryType);
				}
			}
			catch (Exception)
			{
				//this can be called without being able to write to windows event log. That is a common issue in docker windows containers.
			}
		}

		private static void MqWriteOneEntry(string message, EventLogEntryType entryType, ref bool errorHasOccured)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(message))
				{
					if (message.Length > MAX_CHARACTERS_ONE_ENTRY_WITH_HEADER)
					{
						// Keeps a piece with its header within 16378 characters.
						message = message.Substring(0, MAX_CHARACTERS_ONE_ENTRY_WITH_HEADER);
					}
					// The Errors event id is used for every piece whatever the entry type.
					m_EventLog.WriteEntry(message, entryType, (int)EventID.Errors);
				}
				else
				{
					m_EventLog.WriteEntry(message, entryType, (int)EventID.Errors);
				}
			}
			catch (Exception e)
			{
				if (!errorHasOccured)
				{
					LogError(e);
					errorHasOccured = true;
				}
			}
		}

		/// <summary>
		/// Message and stack trace are joined with no separator; for an MqException the trace is
		/// that of the wrapped exception.
		/// </summary>
		private static string GetFormattedMessage(Exception e)
		{
			StringBuilder s = new StringBuilder();
			s.Append(e.Message);
			s.Append(e.StackTrace);
			return s.ToString();
		}

		/// <summary>
		/// Adds a blank line and the method name, e.g. "Disk full", two line breaks, then "In
		/// method: Save".
		/// </summary>
		private static string GetFormattedMessage(string message, MethodBase method)
		{
			StringBuilder s = new StringBuilder();
			s.Append(message);
			s.Append(Environment.NewLine + Environment.NewLine);
			s.Append("In method: ");
			s.Append(method.Name);
			return s.ToString();
		}

		/// <summary>
		/// An empty name means the product's default source constant, and an empty log name lets
		/// CreateEventSource use the Application log; any exception gives false.
		/// </summary>
		public bool CreateSource(string source)
		{
			try
			{
				if (source == "")
				{
					source = SRC_VECTOR_NETWORKS;
				}
				if (!EventLog.SourceExists(source))
				{
					EventLog.CreateEventSource(source, "");
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		private static void WriteEntry(string message, EventLogEntryType entryType)
		{
			try
			{
				// Trimming happens before the length checks, so outer whitespace never counts
				// toward a piece.
				message = message.Trim();

				if (LogOutput == LogOutputType.SystemLog)
				{
					MqWriteEntry(message, entryType);
				}
				else
				{
					// The file is opened for append and closed for every entry, with no
					// current-directory prefix since the name already includes the server folder;
					// MqFileLog adds its own timestamp.
					using (MqFileLog f = new MqFileLog(_fileLogName, false, true))
					{
						f.Log(message);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Writes only the general registry value and updates the cache only if that write
		/// succeeds; a per-executable value, if present, still wins whenever the mask is reloaded.
		/// </summary>
		public static void SetLogLevel(int newLevel)
		{
			try
			{
				using (RegistryKey registrySubKey = Registry.LocalMachine.OpenSubKey(REG_MQ, true))
				{
					registrySubKey.SetValue(REG_VALUE_LOG_LEVEL, newLevel);
				}
				CurrentLogLevel = newLevel;
			}
			catch (Exception e)
			{
				LogError(e);
			}
		}
		/// <summary>
		/// Holds a single saved level, not a stack: a second push overwrites the first saved value,
		/// and the registry is not touched.
		/// </summary>
		public static void PushLevel(int newLevel)
		{
			_prevLevel = CurrentLogLevel;
			CurrentLogLevel = newLevel;
		}
		/// <summary>
		/// Restores the level saved by the last push, or Default (5) if there was none.
		/// </summary>
		public static void PopLevel()
		{
			CurrentLogLevel = _prevLevel;
		}
	}
}
