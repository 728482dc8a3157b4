/*
 * Registers or unregisters a service assembly by running the 32-bit .NET Framework 4 InstallUtil
 * with the assembly path, adding the /u switch for removal. Both public methods delegate to
 * CallInstallUtil, which builds the argument, hands it to VNProcess.Start and logs the call;
 * errors are written to MqEventLog rather than thrown.
 */
using System;
using System.ServiceProcess;

namespace SolvoFen
{
    public class DotNetFramework
    {
        private const string installUtilPath32 = @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\InstallUtil.exe";
        private const string installUtilPath64 = @"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\InstallUtil.exe";
        public static void RegisterService32(string serviceFilePath)
        {
            try
            {
                CallInstallUtil(installUtilPath32, serviceFilePath, false);
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
        }

        public static void UnregisterService32(string serviceFilePath)
        {
            try
            {
                CallInstallUtil(installUtilPath32, serviceFilePath, true);
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
        }

        private static void CallInstallUtil(string installUtil, string serviceFilePath, bool uninstall)
        {
            try
            {
                // The path is wrapped in double quotes so that a path with spaces reaches
                // InstallUtil as one argument; e.g. uninstalling C:\My Svc\s.exe gives /u "C:\My
                // Svc\s.exe".
                var arguments = uninstall
                    ? $"/u \"{serviceFilePath}\""
                    : $"\"{serviceFilePath}\"";
                VNProcess.Start(installUtil, arguments);
                MqEventLog.LogInformationDebug($@"Called {installUtil} {arguments} for the service: {serviceFilePath}");
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
        }
    }
}
