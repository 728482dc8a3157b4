/*
 * Keeps a process-wide, string-keyed dictionary of named values. The dictionary is created lazily
 * on the first Set or the first read of Variables. Set adds or overwrites a value; Get and GetL
 * read through GetO and convert the result with MqCenUtils; Exists reports whether a key has been
 * stored.
 */
using System.Collections.Generic;

namespace SolvoFen {
    public static class GlobalVariables {
        public class VariableNames {
            public const string Licenses_Conn_Str = "LicConStr";
        }

        private static IDictionary<string, object> _variablesDictionary;
        public static IDictionary<string, object> Variables {
            get {
                if (_variablesDictionary == null) {
                    _variablesDictionary = new Dictionary<string, object>();
                }
                return _variablesDictionary;
            }
        }

        public static void Set(string key, object value) {
            if (_variablesDictionary == null) {
                _variablesDictionary = new Dictionary<string, object>();
            }

            if (_variablesDictionary.ContainsKey(key)) {
                _variablesDictionary[key] = value;
            } else {
                _variablesDictionary.Add(key, value);
            }
        }

        public static string Get(string key) {
            return MqCenUtils.IfNull(GetO(key));
        }

        /// <summary>
        /// Returns null for a missing key or before any Set, but logs a debug message only when the
        /// dictionary already exists. Keys use the default case-sensitive comparer.
        /// </summary>
        private static object GetO(string key) {
            object retVal = null;
            try {
                if (_variablesDictionary != null) {
                    if (_variablesDictionary.ContainsKey(key)) {
                        retVal = _variablesDictionary[key];
                    } else {
                        MqEventLog.LogInformation("GlobalVariables.Get, No value found for key:" + key, MqEventLog.EventLogLevel.Debug);
                    }
                }
            } catch (System.Exception ex) {
                MqEventLog.LogError(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Integer keys are turned into their decimal text, so Get(5) reads the value stored by
        /// Set("5", ...).
        /// </summary>
        public static string Get(int key) {
            return Get(key.ToString());
        }

        public static int GetL(string key) {
            return MqCenUtils.IfNullL(GetO(key));
        }

        public static int GetL(int key) {
            return GetL(key.ToString());
        }

        /// <summary>
        /// Returns false before any value has been set.
        /// </summary>
        public static bool Exists(string key) {
            bool retVal = false;
            try {
                if (_variablesDictionary != null) {
                    retVal = _variablesDictionary.ContainsKey(key);
                }
            } catch (System.Exception ex) {
                MqEventLog.LogError(ex);
            }
            return retVal;
        }
    }
}
