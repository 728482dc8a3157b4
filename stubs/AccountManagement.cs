// Plain stand-in for a Windows domain (Mono has no System.DirectoryServices.AccountManagement).
// Its accounts come from the file domain-accounts.txt beside this assembly, one account a line
// as DOMAIN\user=password; a domain with no account there is unreachable.
using System;
using System.IO;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1,
        ApplicationDirectory = 2
    }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message) : base(message)
        {
        }
    }

    public class PrincipalContext : IDisposable
    {
        public const string ACCOUNTS_FILE = "domain-accounts.txt";

        private readonly string _domain;

        /// <summary>
        /// Throws PrincipalServerDownException when no account of the domain is known.
        /// </summary>
        public PrincipalContext(ContextType contextType, string name)
        {
            _domain = name ?? "";
            bool known = false;
            foreach (string[] account in ReadAccounts())
            {
                known |= account[0].Equals(_domain, StringComparison.OrdinalIgnoreCase);
            }
            if (!known)
            {
                throw new PrincipalServerDownException("The server could not be contacted.");
            }
        }

        /// <summary>
        /// Domain and user name ignore case; the password must match exactly.
        /// </summary>
        public bool ValidateCredentials(string userName, string password)
        {
            foreach (string[] account in ReadAccounts())
            {
                if (account[0].Equals(_domain, StringComparison.OrdinalIgnoreCase)
                    && account[1].Equals(userName, StringComparison.OrdinalIgnoreCase)
                    && account[2] == password)
                {
                    return true;
                }
            }
            return false;
        }

        public void Dispose()
        {
        }

        private static System.Collections.Generic.IEnumerable<string[]> ReadAccounts()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ACCOUNTS_FILE);
            if (!File.Exists(path))
            {
                yield break;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                int slash = line.IndexOf('\\');
                int equals = line.IndexOf('=');
                if (slash > 0 && equals > slash)
                {
                    yield return new[] { line.Substring(0, slash), line.Substring(slash + 1, equals - slash - 1), line.Substring(equals + 1) };
                }
            }
        }
    }
}
