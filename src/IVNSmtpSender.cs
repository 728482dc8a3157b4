/*
 * Declares a COM-visible SMTP contract: server, port, login and timeout properties that a caller
 * sets, a Send call that takes an IVNEmail and returns a bool, and two read-only text properties
 * for error details.
 */
using System.Runtime.InteropServices;

namespace SolvoFen
{
    /// <summary>
    /// Public members of VNSmtpSender for COM clients.
    /// </summary>
    [ComVisible(true)]
    public interface IVNSmtpSender
    {
        string Host { get; set; }
        int Port { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        string LoginDomain { get; set; }
        bool EnableSsl { get; set; }
        int Timeout { get; set; }
        bool Send(IVNEmail email);
        string LastErrorText { get; }
        string FailedAddresses { get; }
    }
}
