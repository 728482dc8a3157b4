using System.Runtime.InteropServices;

namespace SolvoFen
{
    /// <summary>
    /// Instance surface of MqEventLog for COM clients; the logging itself is static.
    /// </summary>
    [ComVisible(true)]
    public interface IMqEventLog
    {
        bool CreateSource(string source);
    }
}
