/*
 * Writes text to one file stream opened in the constructor and closed by Dispose, which MqEventLog
 * does once per entry. Every Log overload reduces to Log(level, timestamp, message), which drops
 * messages above the configured level, adds an optional timestamp, normalizes line breaks and
 * flushes after each write. If the file cannot be opened, the stream stays null, Log calls do
 * nothing, and MqEventLog is switched back to the system event log.
 */
using System;
using System.IO;
using System.Text;

namespace SolvoFen
{
	public class MqFileLog : IDisposable
	{
		private bool prefixCurrentDirectory = true;
		private bool timestamp = true;
		/// <summary>
		/// Messages are written when their level is at most this value; with the default 1, a call
		/// at level 2 is dropped.
		/// </summary>
		private int level = 1;
		public int Level
		{
			get { return level; }
			set { level = value; }
		}
		public bool Timestamp
		{
			get { return timestamp; }
			set { timestamp = value; }
		}
		private string _sFileName;
		private FileStream _fs;
		/// <summary>
		/// Defaults to false, so the one- and two-argument constructors truncate an existing file.
		/// </summary>
		bool append;



		/// <summary>
		/// Leaves no stream, so Log calls do nothing.
		/// </summary>
		public MqFileLog()
		{ }

		public MqFileLog(string fileName)
		{
			_sFileName = fileName;
			Open(fileName, prefixCurrentDirectory, append);
		}

		public MqFileLog(string fileName, bool prefixCurrentDirectory)
		{
			_sFileName = fileName;
			this.prefixCurrentDirectory = prefixCurrentDirectory;
			Open(fileName, prefixCurrentDirectory, append);
		}

		public MqFileLog(string fileName, bool prefixCurrentDirectory, bool append)
		{
			_sFileName = fileName;
			this.prefixCurrentDirectory = prefixCurrentDirectory;
			this.append = append;
			Open(fileName, prefixCurrentDirectory, append);
		}

		public MqFileLog(string fileName, bool prefixCurrentDirectory, bool append, bool timestamp)
		{
			_sFileName = fileName;
			this.prefixCurrentDirectory = prefixCurrentDirectory;
			this.append = append;
			this.timestamp = timestamp;
			Open(fileName, prefixCurrentDirectory, append);
		}

		void Open(string fileName, bool prefixCurrentDirectory, bool append)
		{
			try
			{
				if (_fs == null)
				{
					string sFileName = fileName;
					if (prefixCurrentDirectory)
					{
						// Path.Combine returns fileName unchanged when it is already rooted.
						sFileName = Path.Combine(Environment.CurrentDirectory, fileName);
					}
					FileMode mode;
					if (append)
					{
						mode = FileMode.Append;
					}
					else
					{
						mode = FileMode.Truncate;
					}
					// Append or Truncate apply only to an existing file; a missing one is created
					// with CreateNew.
					if (File.Exists(sFileName))
					{
						_fs = new FileStream(sFileName, mode, FileAccess.Write);
					}
					else
					{
						_fs = new FileStream(sFileName, FileMode.CreateNew, FileAccess.Write);
					}
				}
			}
			catch (Exception e)
			{
				// Setting SystemLog before logging sends this error to the event log instead of
				// back through a file.
				MqEventLog.LogOutput = MqEventLog.LogOutputType.SystemLog;
				MqEventLog.LogError(e);
			}
		}

		public void Log(string message)
		{
			Log(level, timestamp, message);
		}

		public void Log(bool timestamp, string message)
		{
			Log(level, timestamp, message);
		}

		public void Log(int level, string message)
		{
			Log(level, timestamp, message);
		}

		public void Log(int level, bool timestamp, string message)
		{
			if (_fs != null && level <= this.level)
			{
				if (timestamp)
				{
					// The timestamp is prefixed once, so only the first line of a multi-line
					// message carries it.
					message = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss : ") + message;
				}
				if (!message.EndsWith(Environment.NewLine))
				{
					message += Environment.NewLine;
				}
				// convert every line feed, with or without a return before it, into one full new line
				message = message.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
				// Example: "a\nb" becomes "a\r\nb\r\n" on Windows after the two steps above.
				Encoding e = new UTF8Encoding(true);
				byte[] encodedMessage = e.GetBytes(message);
				_fs.Write(encodedMessage, 0, encodedMessage.Length);
				_fs.Flush();
			}
		}

		/// <summary>
		/// Formatting happens before the level check, so a message that is then dropped is still
		/// formatted.
		/// </summary>
		public void Log(int level, bool timestamp, string format, params object[] args)
		{
			string message = string.Format(format, args);
			Log(level, timestamp, message);
		}

		public void Log(string format, params object[] args)
		{
			Log(level, timestamp, format, args);
		}

		public void Log(bool timestamp, string format, params object[] args)
		{
			Log(level, timestamp, format, args);
		}

		public void Log(int level, string format, params object[] args)
		{
			Log(level, timestamp, format, args);
		}

		// Dispose() calls Close()
		#region IDisposable Members

		public void Dispose()
		{
			// Nulling the stream makes a second Dispose harmless and later Log calls do nothing.
			if (_fs != null)
			{
				_fs.Close();
				_fs = null;
			}
		}

		#endregion
	}
}
