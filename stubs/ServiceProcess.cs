// Plain stand-in for the Windows service control manager (Mono's ServiceController throws
// NotImplementedException). A service exists where its key
// HKLM\System\CurrentControlSet\services\NAME exists in the registry; its state is kept by the
// stand-in for the life of the process, starting as Stopped, and no program is run.
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private static readonly Dictionary<string, ServiceControllerStatus> _states = new Dictionary<string, ServiceControllerStatus>(StringComparer.OrdinalIgnoreCase);

        private readonly string _serviceName;

        public ServiceController(string name)
        {
            _serviceName = name;
        }

        /// <summary>
        /// Throws InvalidOperationException for a service that is not installed.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\services\\" + _serviceName))
                {
                    if (key == null)
                    {
                        throw new InvalidOperationException("Service " + _serviceName + " was not found on computer '.'.");
                    }
                }
                lock (_states)
                {
                    ServiceControllerStatus status;
                    return _states.TryGetValue(_serviceName, out status) ? status : ServiceControllerStatus.Stopped;
                }
            }
        }

        /// <summary>
        /// Throws InvalidOperationException for a service whose startup mode is Disabled (Start=4).
        /// </summary>
        public void Start()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\services\\" + _serviceName))
            {
                if (key != null && Equals(key.GetValue("Start"), 4))
                {
                    throw new InvalidOperationException("Cannot start service " + _serviceName + " on computer '.': it is disabled.");
                }
            }
            SetStatus(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            SetStatus(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (Status != desiredStatus)
            {
                throw new TimeoutException("Time out has expired and the operation has not been completed.");
            }
        }

        private void SetStatus(ServiceControllerStatus from, ServiceControllerStatus to)
        {
            if (Status != from)
            {
                throw new InvalidOperationException("Cannot change service " + _serviceName + " from " + Status + " to " + to + ".");
            }
            lock (_states)
            {
                _states[_serviceName] = to;
            }
        }

        public void Dispose()
        {
        }
    }
}
