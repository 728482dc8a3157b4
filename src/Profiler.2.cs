/*
 * Collects a timing report as text in memory and writes it to the event log as one information
 * entry. Whether profiling is on is fixed at construction, either forced or read from
 * EventLogLevel under HKLM Software\Pelsavik; when it is off, every method leaves the report
 * alone. Callers construct the object, wrap each timed step in Start and Stop, add Message lines
 * as needed, and call Finish once to append totals and the command line and log the result. Only
 * one step start time is kept, so Start/Stop pairs cannot nest: a second Start replaces the first
 * step's time.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace SolvoFen
{
    public class Profiler
    {
        private bool profilingOn;

        //need these to calc total elapse time
        private DateTime startTime;

        //need these to calc function elapse time
        private DateTime startFuncTime;

        //for general purpose result
        private string output = string.Empty;

        public Profiler()
        {
            InitProfiler(false);
        }

        //for debugging purpose, we can manually enable even when profiling reg key is turned off
        public Profiler(bool forceProfilingOn)
        {
            InitProfiler(forceProfilingOn);
        }

        private void InitProfiler(bool forceProfilingOn)
        {
            if (!forceProfilingOn)
            {
                profilingOn = IsProfilerOn();
            }
            else
            {
                profilingOn = true;
            }

            if (profilingOn)
            {
                //record start time
                startTime = DateTime.Now;
                output = "Starting Profiling: " + startTime.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
            }
        }

        public static bool IsProfilerOn()
        {
            bool Profiler = false;
            try
            {
                using (Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Pelsavik"))
                {
                    // A missing key or value, or text that is not an integer, throws here and
                    // lands in the catch. That logs an error and returns false, once for each
                    // construction that is not forced. A level of 16 or more turns profiling on:
                    // 16 gives true, 15 gives false.
                    int sRegEventLogLevel = int.Parse(Key.GetValue("EventLogLevel").ToString());
                    //if EventLogLevel=16 or higher, PROFILING is on
                    if (sRegEventLogLevel > 0)
                        if (sRegEventLogLevel >= 16)
                            Profiler = true;
                }
            }
            catch (Exception Ex)
            {
                MqEventLog.LogError(Ex);
            }

            return Profiler;
        }

        public void Message(string message)
        {
            if (profilingOn)
            {
                output = output + "\r\n" + message;
            }
        }

        public void Start(string funcName)
        {
            try
            {
                if (profilingOn)
                {
                    //set function name
                    output = output + "\r\nCalling: " + funcName;
                    //record function start time
                    startFuncTime = DateTime.Now;
                }
            }
            catch (Exception Ex)
            {
                MqEventLog.LogError(Ex);
            }
        }

        public void Stop()
        {
            try
            {
                // Appends the elapsed TimeSpan in its default format, such as "
                // (00:00:01.2500000)", to the "Calling:" line that Start wrote. A Stop with no
                // Start before it measures from DateTime.MinValue.
                if (profilingOn)
                {
                    //calculate function elapse time in minutes and seconds
                    output = output + " (" + DateTime.Now.Subtract(startFuncTime) + ")";
                }
            }
            catch (Exception Ex)
            {
                MqEventLog.LogError(Ex);
            }
        }

        public void Finish()
        {
            try
            {
                // Calling Finish again appends a second footer and logs the whole accumulated text
                // again.
                if (profilingOn)
                {
                    //record end time in minutes and seconds
                    DateTime endTime = DateTime.Now;
                    output = output + "\r\n\r\nFinished Profiling: " + endTime.ToString("yyyy-MM-dd HH:mm:ss");
                    //calculate total elapse time in minutes and seconds
                    TimeSpan totalElapseTime = endTime.Subtract(startTime);
                    output = output + "\r\nTotal Elapse Time: " + totalElapseTime.ToString();
                    //log profiler's output
                    output += GetProcessInfo();
                    string Source = MqEventLog.Source;
                    MqEventLog.LogInformation(output);
                }
            }
            catch (Exception Ex)
            {
                MqEventLog.LogError(Ex);
            }
        }

        private string GetProcessInfo()
        {
            try
            {
                // GetCommandLineArgs has the program name as its first element, so this adds the
                // executable and its arguments, comma-separated, after a bare "\n".
                string processInfo = "\n" + String.Join(", ", Environment.GetCommandLineArgs()); 

                return processInfo;
            }
            catch (Exception Ex)
            {
                MqEventLog.LogError(Ex);
                return "";
            }
        }
    }
}
