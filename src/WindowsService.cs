/*
 * Reads and changes the startup type of a Windows service through its "Start" value under
 * HKLM\System\CurrentControlSet\services\<name>, and starts or stops the service with
 * ServiceController. The instance methods pass the stored service name to the static versions.
 * Start and Stop can be limited to services whose startup type is Automatic. They log and swallow
 * errors, returning true only when the service ends in the target state. StartServices and
 * StopServices apply this to a list with a 20-second wait for each service; starting is limited to
 * Automatic services, stopping is not.
 */
using System;
using Microsoft.Win32;
using System.ServiceProcess;
namespace SolvoFen
{
    public class WindowsService
    {

        private const string basepathStr = "System\\CurrentControlSet\\services\\";

        /// <summary>
        /// The members are numbered 0 to 4 in this order, which matches the values Windows keeps in
        /// the service's Start registry entry, so casts in both directions line up.
        /// </summary>
        public enum StartUpMode
        {
            Boot,
            System,
            Automatic,
            Manual,
            Disabled,
        }

        private string _serviceName;

        public WindowsService(string serviceName)
        {
            _serviceName = serviceName;
        }


        #region Public methods
        public bool IsAutomatic()
        {
            return GetStartupMode() == StartUpMode.Automatic;
        }

        public WindowsService.StartUpMode GetStartupMode()
        {
            return GetStartupMode(_serviceName);

        }

        public static WindowsService.StartUpMode GetStartupMode(string serviceName)
        {



            StartUpMode elements = StartUpMode.Manual;

            string basepath = basepathStr + serviceName;

            // For a service that has no registry key, OpenSubKey returns null and the next line
            // throws. Start and Stop catch that and return false.
            using (RegistryKey basekey = Registry.LocalMachine.OpenSubKey(basepath))
            {
                elements = (StartUpMode)MqCenUtils.IfNullL(basekey.GetValue("Start"));
            }
            return elements;

        }



        public bool Start(TimeSpan wait, bool startOnlyIfAutomatic)
        {
            return Start(_serviceName, wait, startOnlyIfAutomatic);
        }


        public static bool Start(string serviceName, TimeSpan wait, bool startOnlyIfAutomatic)
        {
            bool blnIsSuccessfull = false;

            try
            {
                bool canStart = false;
                //check if it can be start from autostart
                if (startOnlyIfAutomatic)
                {
                    canStart = (GetStartupMode(serviceName) == StartUpMode.Automatic);
                }
                else
                {
                    canStart = true;
                }

                if (canStart)
                {
                    MqEventLog.LogInformation("Starting service " + serviceName, MqEventLog.EventLogLevel.Debug);
                    using (ServiceController sc = new ServiceController(serviceName))
                    {
                        // Only a fully Stopped service is started. A service that is already
                        // Running counts as success without any action, and one that is in a
                        // pending state returns false without waiting.
                        if (sc.Status.Equals(ServiceControllerStatus.Stopped))
                        {
                            sc.Start();
                            // If the service has not reached Running within the wait,
                            // WaitForStatus throws a timeout exception, which the catch below logs
                            // before returning false.
                            sc.WaitForStatus(ServiceControllerStatus.Running, wait);
                        }

                        if (sc.Status.Equals(ServiceControllerStatus.Running))
                        {
                            blnIsSuccessfull = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return blnIsSuccessfull;

        }

        public bool Stop(TimeSpan wait, bool stopOnlyIfAutomatic)
        {
            return Stop(_serviceName, wait, stopOnlyIfAutomatic);
        }

        public static bool Stop(string serviceName, TimeSpan wait, bool stopOnlyIfAutomatic)
        {
            bool blnIsSuccessfull = false;
            try
            {
                bool canStop = false;
                //check if it can be stop from autostart
                if (stopOnlyIfAutomatic)
                {
                    canStop = (GetStartupMode(serviceName) == StartUpMode.Automatic);
                }
                else
                {
                    canStop = true;
                }

                if (canStop)
                {
                    MqEventLog.LogInformation("Stopping service " + serviceName, MqEventLog.EventLogLevel.Debug);
                    using (ServiceController sc = new ServiceController(serviceName))
                    {
                        // This mirrors Start: only a Running service is stopped, and one that is
                        // already Stopped counts as success.
                        if (sc.Status.Equals(ServiceControllerStatus.Running))
                        {
                            sc.Stop();
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, wait);
                        }

                        if (sc.Status.Equals(ServiceControllerStatus.Stopped))
                        {
                            blnIsSuccessfull = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return blnIsSuccessfull;
        }
        //***********************************************************
        //warning: calling this can result in changing the system so no one can start the windows
        //***********************************************************
        public void SetStartupMode(StartUpMode mode)
        {
            var basePath = basepathStr + _serviceName;


            // The key is opened for writing, which needs administrator rights; without them, or
            // when the key does not exist, this method throws to the caller.
            using (RegistryKey basekey = Registry.LocalMachine.OpenSubKey(basePath, true))
            {
                basekey.SetValue("Start", (int)mode);
            }
        }

        //***************************************************
        //Purpose: to start required services
        //***************************************************
        public static void StartServices(string[] services)
        {
            // 20 seconds per service, applied to each service in turn, so the total wait can grow
            // with the length of the list.
            TimeSpan wait = new TimeSpan(0, 0, 0, 20);
            foreach (string item in services)
            {
                Start(item, wait, true);
            }
        }

        //***************************************************
        //Purpose: to close services while updating
        //***************************************************
        public static void StopServices(string[] services)
        {
            TimeSpan wait = new TimeSpan(0, 0, 0, 20);
            //close the services
            foreach (string item in services)
            {
                // Services are stopped whatever their startup type, unlike StartServices, which
                // only starts Automatic ones.
                Stop(item, wait, false);
            }
        }

        #endregion
    }
}
