/*
 * Splits a DOMAIN\name logon into its domain and logon parts.
 */
using System;

namespace SolvoFen {
    public class DownLevelLogon {
        private const string DISPLAY_NAME_DIVIDER = " (";

        public string DownLevelLogonName { get; set; }
        
        public string DomainName { get; set; }
        
        public string LogonName { get; set; }

        public DownLevelLogon(string downLevelLogonName) {
            this.DownLevelLogonName = downLevelLogonName;
            string[] arrDownLevel = DownLevelLogonName.Split('\\');
            if (arrDownLevel.Length > 1) {
                DomainName = arrDownLevel[0].Trim();
                LogonName = arrDownLevel[1].Trim();
            } else {
                LogonName = arrDownLevel[0].Trim();
            }
            int index = LogonName.IndexOf(DISPLAY_NAME_DIVIDER);
            if (index > 0) {
                LogonName = LogonName.Substring(0, index);
            }
        }
    }
}
