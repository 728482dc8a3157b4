using System;
using Microsoft.Win32;

namespace SolvoFen
{
	/// <summary>
	/// Builds the whole report in memory and writes it as one information entry in Finish. Nothing
	/// is written unless Finish is called while profiling is on.
	/// </summary>
	public class Profiler
	{
		private bool profilingOn;
		private DateTime startTime;
		private DateTime startFuncTime;
		private string output = string.Empty;

		public Profiler()
		{
			InitProfiler(false);
		}

		public Profiler(bool forceProfilingOn)
		{
			InitProfiler(forceProfilingOn);
		}

		private void InitProfiler(bool forceProfilingOn)
		{
			if (!forceProfilingOn)
				profilingOn = IsProfilerOn();
			else
				profilingOn = true;

			if (profilingOn)
			{
				startTime = DateTime.Now;
				output = "Starting Profiling: " + startTime.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
			}
		}

		public static bool IsProfilerOn()
		{
			// Profiling is on when EventLogLevel is 32 or more, or when it is between 1 and 31 and
			// ProfilerOn is above 0. A missing key or value throws inside the try, is logged, and
			// leaves profiling off.
			bool bIsProfilerOn = false;

			try
			{
				// Read the event log level from the registry
				using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Pelsavik", false))
				{
					int nLevel = int.Parse(regKey.GetValue("EventLogLevel").ToString());
					if (nLevel > 0)
					{
						if (nLevel >= 32)
						{
							bIsProfilerOn = true;
						}
						else
						{
							// For non IF machines - we need to see if the registry is on
							object obj = regKey.GetValue("ProfilerOn");
							if (obj != null)
							{
								nLevel = int.Parse(obj.ToString());
								if (nLevel > 0)
									bIsProfilerOn = true;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}

			return bIsProfilerOn;
		}

		public void Message(string message)
		{
			if (profilingOn)
				output = output + "\r\n" + message;
		}

		public void Start(string funcName)
		{
			try
			{
				if (profilingOn)
				{
					// Entries do not nest: starting a new one closes the one still open.
					// DateTime.MinValue marks that no entry is open.
					if (startFuncTime != DateTime.MinValue)
					{
						// Then an stop was not called before - so call it here to close the entry
						this.Stop();
					}

					output = output + "\r\nCalling: " + funcName;
					startFuncTime = DateTime.Now;
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
		}

		public void Stop()
		{
			try
			{
				if (profilingOn)
				{
					// Calling Stop with no open entry appends the time elapsed since
					// DateTime.MinValue.
					output = output + " (" + DateTime.Now.Subtract(startFuncTime).ToString() + ")";
					startFuncTime = DateTime.MinValue;
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
		}

		public void Finish()
		{
			try
			{
				if (profilingOn)
				{
					if (startFuncTime != DateTime.MinValue)
					{
						// Then an stop was not called before - so call it here to close the entry
						this.Stop();
					}

					DateTime endDateTime = DateTime.Now;

					output = output + "\r\n\r\nFinished Profiling: " + endDateTime.ToString("yyyy-MM-dd HH:mm:ss");
					// Measured with DateTime.Now, so changing the clock during profiling distorts
					// the total.
					TimeSpan elapseTime = endDateTime.Subtract(startTime);
					output = output + "\r\nTotal Elapse Time: " + elapseTime.ToString();

					// Append the command line of this process
					output += GetProcessInfo();

					string strLogSource = MqEventLog.Source;
					MqEventLog.LogInformation(output);
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
		}


		/// <summary>
		/// Returns the command line arguments that were used to call the process that references this class
		/// </summary>
		private string GetProcessInfo()
		{
			try
			{
				string info = "";
				info = "\n" + string.Join(", ", Environment.GetCommandLineArgs());

				return info;
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);

				return "";
			}
		}
	}
}
