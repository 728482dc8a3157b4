/*
 * Holds the settings of one SmtpClient and sends VNEmail messages through it, keeping the outcome
 * of the last send for COM callers. Host, Port, EnableSsl and Timeout pass straight to the client,
 * while the user name, password and domain are kept aside and turned into credentials only when
 * Send runs. Send clears the previous error, chooses explicit or default credentials, adds the
 * read-receipt header if requested and sends only when at least one recipient exists. On failure
 * it returns false and fills LastErrorText, plus FailedAddresses when the SMTP server rejected
 * recipients.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Mail;
using System.Net;
using System.Web;
using System.Net.Security;

namespace SolvoFen
{
    [ComVisible(true), 
     ClassInterface(ClassInterfaceType.AutoDispatch),
     GuidAttribute("18CC1FDD-AF2B-4717-81C1-8D0287A0CDC6")]
    public class VNSmtpSender : IVNSmtpSender
    {
        /// <summary>
        /// One client is reused for every Send on this instance, so settings and credentials carry
        /// over between sends.
        /// </summary>
        private SmtpClient _mailSender = new SmtpClient();
        private string m_strUsername = "";
        private string m_strPassword = "";
        private string m_strLoginDomain = "";
        private string m_strLastError = "";
        private string m_strFailedAddresses = "";

        public VNSmtpSender()
        {
            // Use latest protocols that are known to be secure.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        public string Host
        {
            get { return _mailSender.Host; }
            set { _mailSender.Host = value; }
        }

        public int Port
        {
            get { return _mailSender.Port; }
            set { _mailSender.Port = value; }
        }

        public string Username
        {
            get
            {
                return m_strUsername;
            }
            set
            {
                m_strUsername = value;
            }
        }

        public string Password
        {
            get
            {
                return m_strPassword;
            }
            set
            {
                m_strPassword = value;
            }
        }

        public string LoginDomain
        {
            get { return m_strLoginDomain; }
            set { m_strLoginDomain = value; }
        }

        public bool EnableSsl
        {
            get { return _mailSender.EnableSsl; }
            set { _mailSender.EnableSsl = value; }
        }

        /// <summary>
        /// Callers work in seconds while SmtpClient uses milliseconds: setting 30 stores 30000, and
        /// a stored 1500 reads back as 1 because of integer division.
        /// </summary>
        public int Timeout
        {
            //recieved in seconds
            set { _mailSender.Timeout = value * 1000; }

            get { return _mailSender.Timeout / 1000; }
        }

        #region Public methods

        public bool Send(IVNEmail email)
        {
            // The cast happens outside the try block, so passing an IVNEmail that is not a VNEmail
            // throws InvalidCastException to the caller instead of returning false.
            VNEmail objEmail = (VNEmail)email;
            bool blnReturn;

            try
            {
                MqEventLog.LogInformation("Mail sender host:" + _mailSender.Host + "\n Mail sender port:" + _mailSender.Port + "\n Mail sender crendetials:" + _mailSender.Credentials + "\n Mail sender port:" + _mailSender.Port + "\n Mail sender target:" + _mailSender.TargetName+"\n Mail sender ssl:"+_mailSender.EnableSsl.ToString(), MqEventLog.EventLogLevel.NormalMed);
                
                // Both results are cleared first so that after this call they describe only this
                // send.
                m_strFailedAddresses = "";
                m_strLastError = "";

                // An empty user name means the client authenticates as the account the process
                // runs under; otherwise the password and domain are sent with it, and an empty
                // domain is allowed.
                if (m_strUsername != "")
                {
                    _mailSender.UseDefaultCredentials = false;
                    _mailSender.Credentials = new NetworkCredential(m_strUsername, m_strPassword, m_strLoginDomain);

                }
                else
                {
                    _mailSender.UseDefaultCredentials = true;
                }

                _mailSender.DeliveryMethod = SmtpDeliveryMethod.Network;

                //Add a header to request a read receipt
                if (email.ReturnReceipt)
                {
                    objEmail.MailMessage().Headers.Add("Disposition-Notification-To", objEmail.MailMessage().From.Address);
                }

                MailMessage mailMessage = objEmail.MailMessage();
                
                // With no To, CC or BCC recipients, nothing is sent but true is still returned.
                if (mailMessage != null && mailMessage.To.Count + mailMessage.CC.Count + mailMessage.Bcc.Count > 0)
                {
                    _mailSender.Send(mailMessage);
                }
                
                blnReturn = true;

            }
            catch (SmtpFailedRecipientsException ex)
            {
                for (int i = 0; i < ex.InnerExceptions.Length; i++)
                {
                    m_strFailedAddresses = m_strFailedAddresses + ex.InnerExceptions[i].FailedRecipient + ";";
                }

                m_strLastError = "Failed to deliver message to " + m_strFailedAddresses;

                blnReturn = false;
            }
            catch (SmtpFailedRecipientException ex)
            {
                m_strFailedAddresses = ex.FailedRecipient + ";";
                m_strLastError = "Failed to deliver message to " + m_strFailedAddresses;
                blnReturn = false;
            }
            catch (Exception ex)
            {
                // Other errors log the full message dump along with the exception. Only the
                // exception text is kept for LastErrorText, and FailedAddresses stays empty.
                string strEmailDump = "Failed sending email.\nEmail:" + objEmail.ToString();
                MqEventLog.LogWarning(ex + strEmailDump);
                m_strLastError = ex.Message;
                blnReturn = false;
            }

            return blnReturn;
        }

        public string LastErrorText
        {
            get { return m_strLastError; }
        }

        public string FailedAddresses
        {
            get { return m_strFailedAddresses; }
        }
        #endregion Public methods
    }
}
