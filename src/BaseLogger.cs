/*
 * Collects non-empty log messages in an in-memory buffer and forwards every one of them to
 * MqEventLog. Messages whose level passes ShouldLog are appended to the buffer and counted.
 * AppendSubLog resets the counter after 100 entries, and again when GetContents reads the text
 * out. The level threshold is copied from MqEventLog at construction and can be changed later
 * through CurrentLogLevel.
 */
using System;
using Microsoft.Win32.TaskScheduler;
using System.Text;
using static SolvoFen.MqEventLog;
using System.Reflection;

namespace SolvoFen
{
    public class BaseLogger : ILogger
    {
        private StringBuilder _logger;
        private StringBuilder _subLogger;
        private int _logCount;
        public int CurrentLogLevel { get; set; }
        public bool ExtraLogging => CurrentLogLevel > 5;
        const int MAX_LOGS_IN_SUB_LOGGER = 100;

        public BaseLogger()
        {
            CurrentLogLevel = MqEventLog.CurrentLogLevel;
            _logger = new StringBuilder();
            _subLogger = new StringBuilder();
        }

        public void LogInformation(string message)
        {
            LogInformation(message, MqEventLog.EventLogLevel.NormalMin);
        }

        public void LogInformation(string message, EventLogLevel level)
        {
            if (!String.IsNullOrEmpty(message))
            {
                if (ShouldLog(level))
                {
                    _logger.AppendLine(message);
                    _logCount++;
                    if (_logCount >= MAX_LOGS_IN_SUB_LOGGER)
                    {
                        AppendSubLog();
                    }

                }
                // Forwarding happens for every non-empty message, whether or not ShouldLog
                // accepted it for the buffer.
                MqEventLog.LogInformation(message, level, MethodBase.GetCurrentMethod()?.Name);
            }
        }

        private bool ShouldLog(EventLogLevel level)
        {
            // NormalMin bypasses the level check. Any other level is accepted when its bits share
            // at least one set bit with CurrentLogLevel, so CurrentLogLevel works as a bit mask
            // rather than a threshold.
            if (level == EventLogLevel.NormalMin) return true;
            //if this method wants to log BasicInfo, should be logged if we're at BasicInfo level or a higher level
            return ((int)level & CurrentLogLevel) != 0;
        }

        private void AppendSubLog()
        {
            _logger.Append(_subLogger.ToString());
            _subLogger.Clear();
            _logCount = 0;
        }
        public string GetContents()
        {
            AppendSubLog();
            return _logger.ToString();
        }

        public void Clear()
        {
            _logger.Clear();
            _subLogger.Clear();
        }
    }

}
