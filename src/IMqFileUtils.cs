using System.Runtime.InteropServices;

namespace SolvoFen
{
    /// <summary>
    /// Instance members of MqFileUtils that COM clients call.
    /// </summary>
    [ComVisible(true)]
    public interface IMqFileUtils
    {
        string Log { get; }
        bool ConditionallyCopyFolder(string source, string destination);
        bool ConditionallyCopyFolder(string source, string destination, copyCondition condition);
        bool ConditionallyCopyFolder(string source, string destination, copyCondition condition, copyOptions options);
    }
}
