/*
 * Builds a single outgoing MailMessage through COM-visible calls and hands that same object to
 * VNSmtpSender.Send, which reaches it through MailMessage() and reads ReturnReceipt to decide on a
 * read-receipt header. Recipients are appended to the To, CC and Bcc lists, except addresses for
 * which Email.IsDemoEmail returns true. Subject and body are stored as UTF-8. ToString produces
 * the text dump that the sender writes to the event log when a send fails.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Net.Mail;
using System.Web;

namespace SolvoFen
{
    [ComVisible(true), 
     ClassInterface(ClassInterfaceType.AutoDispatch),
     GuidAttribute("B0E55042-D735-4757-8542-C82E7D9EFB1B")]
    public class VNEmail : IVNEmail
    {
        /// <summary>
        /// One message per instance; the Add methods only append and nothing removes recipients, so
        /// reusing an instance keeps every earlier address.
        /// </summary>
        private MailMessage _mailMsg = new MailMessage();  
        private bool m_blnReturnReceipt;

        #region Public methods

        /// <summary>
        /// Hands out the live message object itself, so headers the sender adds and any changes
        /// made by the caller land in the message that is sent.
        /// </summary>
        public MailMessage MailMessage()
        {
            return _mailMsg;
        }
        //************************************************************
        // Add an email address to the TO list. 
        //     Return true if it succeeds, false otherwise.
        //************************************************************
        public bool AddTo(string displayName, string emailAddress)
        {
            // A filtered address is skipped silently and the method still returns true. An address
            // MailAddress cannot parse throws a FormatException out of this method instead of
            // returning false.
            if (!Email.IsDemoEmail(emailAddress))
            {
                MailAddress mail = new MailAddress(emailAddress, displayName, Encoding.UTF8);
                _mailMsg.To.Add(mail);
            }

            return true;
        }

        public bool AddCC(string displayName, string emailAddress)
        {
            if (!Email.IsDemoEmail(emailAddress))
            {
                MailAddress mail = new MailAddress(emailAddress, displayName, Encoding.UTF8);
                _mailMsg.CC.Add(mail);
            }

            return true;
        }

        public bool AddBcc(string displayName, string emailAddress)
        {
            if (!Email.IsDemoEmail(emailAddress))
            {
                MailAddress mail = new MailAddress(emailAddress, displayName, Encoding.UTF8);
                _mailMsg.Bcc.Add(mail);
            }

            return true;
        }

        /// <summary>
        /// Unlike the Add methods, a malformed sender address is caught here: the error is logged
        /// with the display name, From keeps its previous value and false is returned.
        /// </summary>
        public bool SetFrom(string displayName, string emailAddress)
        {
            bool blnReturn = false;

            try
            {
                MailAddress mail = new MailAddress(emailAddress, displayName, Encoding.UTF8);
                _mailMsg.From = mail;

                blnReturn = true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex + "\nDisplay Name:" + displayName + ", Email:" + emailAddress);
            }

            return blnReturn;
        }

        public string Subject
        {
            get { return _mailMsg.Subject; }
            set
            {
                _mailMsg.Subject = value;
                // The encoding is set on every assignment so non-ASCII subjects are encoded as
                // UTF-8 when the message is sent.
                _mailMsg.SubjectEncoding = Encoding.UTF8;
            }
        }

        public string Body
        {
            get { return _mailMsg.Body; }
            set
            {
                _mailMsg.Body = value;
                _mailMsg.BodyEncoding = Encoding.UTF8;
            }
        }

        public bool IsBodyHtml
        {
            get
            {
                return _mailMsg.IsBodyHtml;
            }
            set
            {
                _mailMsg.IsBodyHtml = value;
            }
        }

        public bool AddFileAttachment(string fileName)
        {
            // The Attachment constructor opens the named file, so a missing or locked file throws
            // here rather than at send time.
            Attachment att = new Attachment(fileName);
            _mailMsg.Attachments.Add(att);

            return true;
        }

        /// <summary>
        /// Only stored here; VNSmtpSender.Send checks it and adds a Disposition-Notification-To
        /// header set to the From address.
        /// </summary>
        public bool ReturnReceipt
        {
            get
            {
                return this.m_blnReturnReceipt;
            }

            set
            {
                this.m_blnReturnReceipt = value;
            }
        }

        public override string ToString()
        {

            string strMessage = "Message dump:";

            strMessage += "\nFrom: " + _mailMsg.From;
            strMessage += "\nTo: " + _mailMsg.To.ToString();
            strMessage += "\nCC: " + _mailMsg.CC;
            strMessage += "\nSubject: " + _mailMsg.Subject;
            strMessage += "\nHTML Body?: " + _mailMsg.IsBodyHtml.ToString();
            // At most the first 4000 characters of the body are included, so a 10,000-character
            // body contributes 4000. Bcc recipients are left out of the dump.
            strMessage += "\nBody (starting on next line):\n" + _mailMsg.Body.Substring(0, Math.Min(_mailMsg.Body.Length, 4000)) + Environment.NewLine;

            return strMessage;
        }

        #endregion Public mehtods
    }
}
