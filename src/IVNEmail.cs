/*
 * Declares a COM-visible contract for building an email. Recipients go into three lists one at a
 * time, each with a display name and address, and the sender is set by SetFrom. Every Add and Set
 * call returns a bool.
 */
using System.Runtime.InteropServices;

namespace SolvoFen
{
    /// <summary>
    /// What Email and VNEmail share, and what VNSmtpSender.Send reads.
    /// </summary>
    [ComVisible(true)]
    public interface IVNEmail
    {
        bool AddTo(string displayName, string emailAddress);
        bool AddCC(string displayName, string emailAddress);
        bool AddBcc(string displayName, string emailAddress);
        bool SetFrom(string displayName, string emailAddress);
        string Subject { get; set; }
        string Body { get; set; }
        bool IsBodyHtml { get; set; }
        bool AddFileAttachment(string fileName);
        bool ReturnReceipt { get; set; }
    }
}
