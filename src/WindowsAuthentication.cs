/*
 * Checks a user name and password against a Windows domain through a domain PrincipalContext and
 * returns whether the domain accepts them.
 */
using System;
using System.DirectoryServices.AccountManagement;

namespace SolvoFen
{
    public class WindowsAuthentication
    {
        #region Public methods
        	
        public bool AuthenticateUser(String username, String pwd, String domain)
        {
            bool validCredentials = false;
            // A new context is created and disposed on every call; nothing is cached between
            // checks.
            using (var pc = new PrincipalContext(ContextType.Domain, domain))
            {
                validCredentials = pc.ValidateCredentials(username, pwd);
            }
            return validCredentials;
        }

        public bool AuthenticateUser_SSPI(string username, string pwd, string domain)
        {
            bool validCredentials = false;
    
            return validCredentials;
        }

        #endregion
    }
}
