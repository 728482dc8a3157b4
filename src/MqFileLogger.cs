using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace SolvoFen
{

    public class MqFileLogger
    {
        // This interface provides acces to one or more logs.
        // If the index of the log is ommitted, the Log property provides access to logs(0)

        private static Hashtable logs = new Hashtable();

        /// <summary>
        /// Creates the default log at index 0 on first access. A setter that stores null leaves the
        /// key present, so Contains(0) is true and the getter then returns null.
        /// </summary>
        public static MqFileLog Log
        {
            get
            {
                // With ".Log" you always have access to a default log
                if (!logs.Contains(0) && logs[0] == null)
                {
                    // we autogenerate the default log
                    logs.Add(0, new MqFileLog());
                }
                return (MqFileLog)logs[0];
            }
            set
            {
                logs[0] = value;
            }
        }

        /// <summary>
        /// Returns null for an unknown index. It never creates a log.
        /// </summary>
        public static MqFileLog GetLog(int intIndex)
        {
            // This method retrieves a log with the specified index
            // NOTE : Index should start from 1, as 0 is always the default log
            // ".Log" always refers to a default log

            if (logs.Contains(intIndex))
            {
                return (MqFileLog)logs[intIndex];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds a new index or replaces the log at an existing one. Passing 0 replaces the default
        /// log. The Hashtable has no locking beyond Hashtable's own, so writers running at once
        /// need outside synchronization.
        /// </summary>
        public static void SetLog(int intIndex, MqFileLog log)
        {
            // This method sets the log that is referred to by the specified index
            // NOTE : Index should start from 1, as 0 is always the default log

            if (logs.Contains(intIndex))
            {
                logs[intIndex] = log;
            }
            else
            {
                logs.Add(intIndex, log);
            }
        }
    }
}
