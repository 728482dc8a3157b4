using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SolvoFen
{
    /// <summary>
    /// COM default interface of VNProcess: the instance members that scripts call.
    /// </summary>
    [ComVisible(true)]
    public interface IVNProcess
    {
        bool RunCommand(string fileName, string arguments, bool waitForExit, bool notRunIfSameExeAndArgsRunning, int maxTimeToWait = 0, ProcessPriorityClass processPriority = ProcessPriorityClass.Normal);
        Scripting.Dictionary GetProcesses(string fileNameToMatch);
    }
}
