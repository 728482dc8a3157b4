using Newtonsoft.Json;
using System.Linq;
using System.Text;

namespace SolvoFen
{
    /// <summary>
    /// Base class for server logging
    /// </summary>
    public class BaseLogger : ILogger
    {
        /// <summary>
        /// Holds the lines returned by GetContents; _logCount counts lines added since the last
        /// flush.
        /// </summary>
        private StringBuilder _logger;
        private StringBuilder _subLogger;
        private int _logCount;
        //this is the maximum number of messages which can be kept in memory before the text if flushed when the _loggger is called
        //this way all the log entries appear as a consecutive set of lines in the final output
        private const int MAX_LOGS_IN_SUB_LOGGER = 100;

        /// <summary>
        /// Gets Current Log Level which is read in the init log level
        /// </summary>
        public int CurrentLogLevel { get; set; }

        public BaseLogger()
        {
            CurrentLogLevel = MqEventLog.CurrentLogLevel;
            this._logger = new StringBuilder();
            this._subLogger = new StringBuilder();
        }

        /// <summary>
        /// This will by default log the message in independent from the Log Level which is active. Only use it when really Error occurs
        /// </summary>
        public void LogInformation(string message)
        {
            // NormalMin always passes ShouldLog, so this overload records the message whatever
            // CurrentLogLevel is.
            LogInformation(message, MqEventLog.EventLogLevel.NormalMin);
        }

        public void LogInformation(string message, MqEventLog.EventLogLevel level)
        {
            if (!string.IsNullOrEmpty(message))
            {
                if (ShouldLog(level))
                {
                    this._logger.AppendLine(message);
                    _logCount++;
                    // After every 100 entries the sub-log is merged and the counter reset;
                    // messages are appended to _logger directly, so _subLogger stays empty in the
                    // shown code.
                    if (_logCount >= MAX_LOGS_IN_SUB_LOGGER)
                    {
                        AppendSubLog();
                    }
                }
                //log always in the standard location
                MqEventLog.LogInformation(message, level);
               
            }
        }

        /// <summary>
        /// Checks log level and determines if a messages should be created
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private bool ShouldLog(MqEventLog.EventLogLevel level)
        {
            if (level == MqEventLog.EventLogLevel.NormalMin)
            {
                return true;
            }
            else
            {
                // Levels are treated as bit flags: with CurrentLogLevel 6, a level of 2 or 4 is
                // logged and a level of 1 is not.
                return (((int)level & CurrentLogLevel) != 0);
            }
        }

        /// <summary>
        /// Moves the contents of the sublogger into the log and clears the sublogger
        /// </summary>
        private void AppendSubLog()
        {
            this._logger.Append(this._subLogger.ToString());
            this._subLogger.Clear();
            _logCount = 0;
        }

        /// <summary>
        /// Gets all the contents and return it as string. This method will commit any pending log sublogger messages into the logger
        /// It is called by the service/calling methods when the response is created to give the client additional troubleshooting information
        /// </summary>
        /// <returns></returns>
        public string GetContents()
        {
            AppendSubLog();
            return this._logger.ToString();
        }

        /// <summary>
        /// Clears out the contents of all the internal StringBuilders
        /// </summary>
        public void Clear()
        {
            this._logger.Clear();
            this._subLogger.Clear();
        }

        public bool ExtraLogging
        {
            // A numeric comparison, not a flag test: a level mask of 6 or more counts as extra
            // logging.
            get { return (CurrentLogLevel > 5); }
        }
    }

    public interface ILogger
    {
        int CurrentLogLevel { get; set; }
        void LogInformation(string message);
        void LogInformation(string message, MqEventLog.EventLogLevel level);
        string GetContents();

    }
}
