// Plain stand-in for WMI (Mono's System.Management throws NotImplementedException). Answers the
// one query VNProcess makes, "select CommandLine from Win32_Process where ProcessId=N", from
// /proc/N/cmdline; arguments holding a space are put in quotes as Windows shows them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        /// <summary>
        /// Gives one object for a running process, none for a process that is gone.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match match = Regex.Match(_query, @"^\s*select\s+CommandLine\s+from\s+Win32_Process\s+where\s+ProcessId\s*=\s*(\d+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new NotSupportedException("Query not supported by the stand-in: " + _query);
            }
            var objects = new List<ManagementObject>();
            string cmdlinePath = "/proc/" + match.Groups[1].Value + "/cmdline";
            if (File.Exists(cmdlinePath))
            {
                string[] arguments = File.ReadAllText(cmdlinePath, Encoding.UTF8).TrimEnd('\0').Split('\0');
                // The command line is rebuilt from the split arguments, quoting only those that
                // hold a space, so tabs or quotes inside arguments differ from the command line
                // text that WMI reports on Windows.
                string commandLine = string.Join(" ", arguments.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
                objects.Add(new ManagementObject(commandLine));
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly string _commandLine;

        internal ManagementObject(string commandLine)
        {
            _commandLine = commandLine;
        }

        public object this[string propertyName]
        {
            get
            {
                if (!propertyName.Equals("CommandLine", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Not found: " + propertyName);
                }
                return _commandLine;
            }
        }
    }
}
