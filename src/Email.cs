/*
 * Models an outgoing e-mail as plain strings and supplies static helpers for address text. To, CC,
 * BCC and attachments are each kept as one semicolon-joined string. The Add methods build these
 * lists through AddEmailAddressToList, and RecipientsList reads them back. The static helpers all
 * go through Parse, which splits text of the form "Name" <addr> into its parts; ExtractDomain,
 * ExtractUsername, Compare, IsInDomain and the validation build on it. Two flags are read from the
 * registry, with errors and missing values treated as false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Net.Mail;
using System.Net.Mime;
using System.Linq;
using SolvoFen;

namespace SolvoFen {
    public class Email : IVNEmail {
        public const string DEMO_DOMAIN = "@yourcompany";
        public const string DEMO_DOMAIN_2 = "@yourcompany.com";
        public const string AT_DELIMITER = "@";
        /// <summary>
        /// The list-building code below uses a literal semicolon, which equals these delimiters.
        /// </summary>
        public const char EMAIL_ADDRESS_LIST_DELIMITER = ';';
        public const char ATTACHMENTS_LIST_DELIMITER = ';';

        #region Private and Protected Member Variables

        protected string _from = string.Empty;
        protected string _recipients = string.Empty;
        protected string _cc = string.Empty;
        protected string _subject = string.Empty;
        protected string _bodyText = string.Empty;
        protected string _attachments = string.Empty;
        protected string _bcc = string.Empty;
        protected int _id;
        protected bool _htmlBody = false;
        #endregion Private and Protected Member Variables

        #region Public Properties

        public int ID {
            get {
                return _id;
            }
            set {
                _id = value;
            }
        }

        public int MessageID { get; set; }

        public string From {
            get {
                return _from;
            }
            set {
                _from = value;
            }
        }

        public string Recipients {
            get {
                return _recipients;
            }
            set {
                _recipients = value;
            }
        }

        public string CC {
            get {
                return _cc;
            }
            set {
                _cc = value;
            }
        }

        public string BCC {
            get {
                return _bcc;
            }
            set {
                _bcc = value;
            }
        }

        public string Subject {
            get {
                return _subject;
            }
            set {
                _subject = value;
            }
        }

        /// <summary>
        /// Alias of BodyText. Both read and write the same backing field, so setting either one
        /// changes both.
        /// </summary>
        public string Body {
            get {
                return BodyText;
            }
            set {
                BodyText = value;
            }
        }

        public string BodyText {
            get {
                return _bodyText;
            }
            set {
                _bodyText = value;
            }
        }

        public string Attachments {
            get {
                return _attachments;
            }
            set {
                _attachments = value;
            }
        }

        public bool HTMLBody {
            get {
                return _htmlBody;
            }
            set {
                _htmlBody = value;
            }
        }

        /// <summary>
        /// Alias of HTMLBody, sharing its backing field.
        /// </summary>
        public bool IsBodyHtml {
            get {
                return HTMLBody;
            }
            set {
                HTMLBody = value;
            }
        }

        /// <summary>
        /// Alias of RequireReceipt, sharing its backing property.
        /// </summary>
        public bool ReturnReceipt {
            get { return RequireReceipt; }
            set { RequireReceipt = value; }
        }
        
        /// <summary>
        /// Set to True, if sender requires a receipt
        /// </summary>
        public bool RequireReceipt { get; set; }

        public string ReplyTo { get; set; }

        public int LinkedDtsRecord { get; set; }
        #endregion Public Properties

        #region Public Functions

        /// <summary>
        /// builds an emails in the proper format from a display name and an email address
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="email"></param>
        /// <returns></returns>
        public static string Build(string displayName, string email) {
            // An empty or null address gives an empty string, even when a display name is set.
            // Otherwise the name is wrapped in quotes as it stands, so ("Sales", addr) gives
            // "Sales" <addr>.
            string retVal = string.Empty;
            if (email != null && email.Length > 0) {
                if (displayName != null && displayName.Length > 0) {
                    retVal = "\"" + displayName + "\" <" + email + ">";
                } else {
                    retVal = email;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses an email into a displayname and email address
        /// </summary>
        /// <param name="fullAddress"></param>
        /// <param name="displayName"></param>
        /// <param name="email"></param>
        public static void Parse(string fullAddress, out string displayName, out string email) {
            displayName = string.Empty;
            email = string.Empty;

            // Uses the last < and the last >, so a display name containing brackets still yields
            // the final bracketed address. Without both brackets, the whole text counts as the
            // address only if an @ appears after its first character; otherwise both outputs stay
            // empty.
            int lesserThanIndex = fullAddress.LastIndexOf('<');
            int greaterThanIndex = fullAddress.LastIndexOf(">");
            if (lesserThanIndex == -1 || greaterThanIndex == -1) {
                int atIndex = fullAddress.LastIndexOf('@');
                if (atIndex > 0) {
                    email = fullAddress;
                }
                return;
            }

            displayName = fullAddress.Substring(0, lesserThanIndex);
            displayName = displayName.Trim();
            // After trimming, one quote is removed from each end, so "Sales" becomes Sales. The
            // name is trimmed again afterwards to drop spaces that were inside the quotes.
            if (displayName.EndsWith("\"")) {
                displayName = displayName.Substring(0, displayName.Length - 1);
            }

            if (displayName.StartsWith("\"")) {
                displayName = displayName.Substring(1, displayName.Length - 1);
            }

            displayName = displayName.Trim();
            email = fullAddress.Substring(lesserThanIndex + 1, greaterThanIndex - lesserThanIndex - 1);
            email = email.Trim();
        }

        /// <summary>
        /// Returns only the address part. Bare text without an @ past its first character yields an
        /// empty string.
        /// </summary>
        public static string ExtractEmailAddress(string fullAddress) {
            string displayName, emailAddress;
            Parse(fullAddress, out displayName, out emailAddress);
            return emailAddress;
        }

        /// <summary>
        /// Compares only the address parts, ignoring case and display names, so "A" &lt;addr&gt;
        /// and addr compare as 0.
        /// </summary>
        public static int Compare(string fullEmail1, string fullEmail2) {
            string email1;
            string email2;
            string displayName;
            Parse(fullEmail1, out displayName, out email1);
            Parse(fullEmail2, out displayName, out email2);

            return string.Compare(email1, email2, true);
        }

        public static string ExtractDomain(string email) {
            string retVal = string.Empty;
            if (!string.IsNullOrEmpty(email)) {
                // Uses the parsed address when there is one, and otherwise the raw text, which
                // lets a bare @domain be passed in.
                string extract = ExtractEmailAddress(email);
                if (!string.IsNullOrEmpty(extract)) {
                    email = extract;
                }
                int index = email.IndexOf(AT_DELIMITER);
                if (index != -1 && index < email.Length) {
                    // The result keeps the @, so name@host gives @host. Text without an @ gives an
                    // empty string.
                    retVal = email.Substring(index);
                }
            }
            return retVal;
        }

        public static string ExtractUsername(string email) {
            string retVal = string.Empty;

            string displayName, email2;
            Parse(email, out displayName, out email2);

            if (!string.IsNullOrEmpty(email2)) {
                int atIndex = email2.IndexOf("@");
                if (atIndex > 0) {
                    // Returns the trimmed text before the first @ of the parsed address. An
                    // address that begins with @ gives an empty string.
                    retVal = email2.Substring(0, atIndex).Trim();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Checks for image tag isolation setting. 
        /// If the setting has not been saved into the system registry, this function returns False. 
        /// </summary>
        /// <returns></returns>
        public static bool ImageTagLogicDisabled() {
            try {
                bool retVal = false;
                // A missing value means false. A numeric value converts with nonzero meaning true,
                // and a string must read True or False. Anything else throws inside Convert; the
                // error is logged and the method returns false.
                object regVal = MqUtils.GetRegistryValue("Software\\Pelsavik\\CensusWeb\\Options", "DisableImageTagLogic");
                if (regVal != null) {
                    retVal = Convert.ToBoolean(regVal);
                }
                return retVal;
            } catch (Exception ex) {
                MqEventLog.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Checks the configured setting. 
        /// If the setting has not been saved into the system registry, this function returns False, meaning the isolation is enabled.
        /// </summary>
        /// <returns>True if the isolation of the image tag logic is disabled in the registry.
        /// The default is to isolate the image tag logic so that the emails sent are better prepared
        /// for delivery, such as not have the image tags encoded.
        /// </returns>
        /// 
        public static bool IsolateImageTagLogicDisabled() {
            try {
                bool retVal = false;
                // Follows the same reading rules as ImageTagLogicDisabled, for a separate value
                // name under the same key.
                object regVal = MqUtils.GetRegistryValue("Software\\Pelsavik\\CensusWeb\\Options", "DisableImageTagLogicIsolation");
                if (regVal != null) {
                    retVal = Convert.ToBoolean(regVal);
                }
                return retVal;
            } catch (Exception ex) {
                MqEventLog.LogError(ex);
                return false;
            }
        }

        public static bool IsInDomain(string emailAddress, string domainToCheck) {
            bool retVal = false;

            // Both sides go through ExtractDomain, so domainToCheck may be a full address or a
            // bare @domain. The comparison ignores case and outer spaces.
            domainToCheck = ExtractDomain(domainToCheck);
            string domain = ExtractDomain(emailAddress);

            retVal = domainToCheck.ToLower().Trim() == domain.ToLower().Trim();

            return retVal;
        }

        public static bool IsDemoEmail(string emailAddress) {
            bool retVal = false;

            // Text with no @, or with @ as its first character, counts as demo. Otherwise the
            // domain must equal one of the two demo domains, the first of which has no top-level
            // part.
            if (emailAddress.IndexOf('@') < 1) {
                retVal = true;
            } else if (IsInDomain(emailAddress, DEMO_DOMAIN) || IsInDomain(emailAddress, DEMO_DOMAIN_2)) {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Sets the contents of this e-mail from another source e-mail item.
        /// </summary>
        /// <param name="sourceMail"></param>
        /// <returns></returns>
        public bool CopyFrom(Email sourceMail) {
            bool retVal = false;

            // Copies every field except ID and LinkedDtsRecord. A null source changes nothing and
            // returns false.
            if (sourceMail != null) {
                From = sourceMail.From;
                Recipients = sourceMail.Recipients;
                CC = sourceMail.CC;
                BCC = sourceMail.BCC;
                Subject = sourceMail.Subject;
                BodyText = sourceMail.BodyText;
                Attachments = sourceMail.Attachments;
                HTMLBody = sourceMail.HTMLBody;
                RequireReceipt = sourceMail.RequireReceipt;
                ReplyTo = sourceMail.ReplyTo;
                MessageID = sourceMail.MessageID;
                retVal = true;
            }

            return retVal;
        }

        public bool AddTo(string displayName, string emailAddress) {
            bool retVal = true;
            Recipients = AddEmailAddressToList(Recipients, displayName, emailAddress);
            // Returns false only when the list is still blank afterwards, which happens when an
            // empty address is added to an empty list.
            if (string.IsNullOrWhiteSpace(Recipients)) {
                retVal = false;
            }

            return retVal;
        }

        public bool AddRecipient(string emailAddress) {
            return AddTo("", emailAddress);
        }

        public bool RemoveRecipient(string emailAddress) {
            var recList = RecipientsList();
            // List.Remove matches a whole entry exactly and case-sensitively, and drops only the
            // first match. An entry added with a display name must therefore be passed in its
            // built "Name" <addr> form. The method returns true whether or not anything was found.
            recList.Remove(emailAddress);
            _recipients = string.Join(EMAIL_ADDRESS_LIST_DELIMITER.ToString(), recList.ToArray<string>());
            return true;
        }

        public bool AddCC(string displayName, string emailAddress) {
            bool retVal = true;
            // This is a substring check against the whole CC string. An address that is already
            // present, even with a display name or inside a longer address, is skipped, and the
            // method still returns true.
            if (!CC.Contains(emailAddress)) {
                CC = AddEmailAddressToList(CC, displayName, emailAddress);
                if (string.IsNullOrWhiteSpace(CC)) {
                    retVal = false;
                }
            }
            return retVal;
        }

        public bool AddBcc(string displayName, string emailAddress) {
            bool retVal = true;
            // Unlike AddCC, no duplicate check is made here.
            BCC = AddEmailAddressToList(BCC, displayName, emailAddress);
            if (string.IsNullOrWhiteSpace(BCC)) {
                retVal = false;
            }
            return retVal;
        }

        private string AddEmailAddressToList(string emailsList, string displayName, string emailAddress) {
            string retVal = string.Empty;
            try {
                // The display-name form is built only when a name is given. The separator is added
                // only to a non-empty list, so adding addr1 and then addr2 to an empty list gives
                // addr1;addr2.
                if (!string.IsNullOrEmpty(displayName)) {
                    emailAddress = Build(displayName, emailAddress);
                }

                if (!string.IsNullOrEmpty(emailsList)) {
                    emailsList += ";";
                }

                emailsList += emailAddress;
                retVal = emailsList;
            } catch (Exception ex) {
                MqEventLog.LogError(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Sets the 'from' part of this item
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="emailAddress"></param>
        /// <returns></returns>
        public bool SetFrom(string displayName, string emailAddress) {
            if (!string.IsNullOrEmpty(displayName)) {
                emailAddress = Build(displayName, emailAddress);
            }

            // Always returns true; the address is not checked.
            From = emailAddress;
            return true;
        }

        public bool AddFileAttachment(string fileName) {
            // Paths are joined with semicolons, with no check for duplicates or for the file
            // existing.
            if (!string.IsNullOrEmpty(_attachments)) {
                _attachments += ";";
            }

            _attachments += fileName;
            return true;
        }

        public List<string> RecipientsList() {
            List<string> retVal = new List<string>();
            if (!string.IsNullOrEmpty(_recipients)) {
                // Entries are neither trimmed nor filtered, so a;;b gives three entries, one of
                // them empty.
                retVal.AddRange(_recipients.Split(';'));
            }

            return retVal;
        }

        public override string ToString() {
            string strLog = "Message dump:";
            strLog += "\nID: " + _id.ToString();
            strLog += "\nFrom: " + _from;
            strLog += "\nTo: " + _recipients;
            strLog += "\nCC: " + _cc;
            strLog += "\nSubject: " + _subject;
            strLog += "\nMessage ID: " + MessageID;
            strLog += "\nHTML Body?: " + _htmlBody.ToString();
            // The body is cut to its first 4000 characters, and BCC, reply-to and attachments are
            // left out of the dump.
            strLog += "\nBody (starting on next line):\n" + _bodyText.Substring(0, System.Math.Min(_bodyText.Length, 4000)) + Environment.NewLine;

            return strLog;
        }

        public static bool IsValidEmailAddressText(string emailText) {
            bool retVal = false;
            string displayName, address;
            Parse(emailText, out displayName, out address);
            // Only the address part is checked. It must be non-empty, contain @, and hold none of
            // the characters listed in ContainsInvalidCharacters.
            if (!string.IsNullOrEmpty(address) && address.Contains("@") && !ContainsInvalidCharacters(address)) {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Tests if passed string contains invalid characters.
        /// </summary>
        /// <param name="textToCheck">The string to check.</param>
        /// <returns>Return True if contains invalid characters.</returns>
        public static bool ContainsInvalidCharacters(string textToCheck) {
            bool retVal = false;
            // Besides ASCII punctuation, the list includes an acute accent and a left curly double
            // quote. The loop stops at the first match, and empty or null text gives false.
            char[] invalidChars = { ':', '[', '\u00B4', ';', ']', '&', ',', '<', '(', '\\', '\u201C', '>', ')' };

            try {
                if (!string.IsNullOrEmpty(textToCheck)) {
                    foreach (char test in invalidChars) {
                        retVal = textToCheck.Contains(test);

                        if (retVal) {
                            break;
                        }
                    }
                }
            } catch (Exception ex) {
                MqEventLog.LogError(ex);
            }

            return retVal;
        }

        #endregion Public Functions
    }
}
