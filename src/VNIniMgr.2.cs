using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using SolvoFen;

namespace SolvoFen
{
    public class VNIniMgr
    {
        private string sPath;

        //These two lines make .NET wrap the Win32 functions for us
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string Section,
                                      string Key, string Default,
                                      StringBuilder RetVal, int Size, string FilePath);
        /// <summary>
        /// INILIB constructor.
        /// </summary>
        public VNIniMgr(string sIniPath)
        {
            // The path is made absolute once, because the profile APIs resolve a bare file name
            // against the Windows folder.
            sPath = new FileInfo(sIniPath).FullName.ToString();
        }

        /// <summary>
        /// Read Ini value.
        /// </summary>
        /// <param name="sKey">Key Name</param>
        /// <param name="sSection">Section Name</param>
        /// <returns>Key Value.</returns>
        public string Read(string sKey, string sSection)
        {
            StringBuilder sValue = new StringBuilder(255);
            // Values longer than 254 characters are cut short, and a missing key reads as empty.
            GetPrivateProfileString(sSection, sKey, "", sValue, 255, sPath);
            return sValue.ToString();
        }

        /// <summary>
        /// Write Ini value.
        /// </summary>
        /// <param name="sKey">Key Name</param>
        /// <param name="sValue">Key Value</param>
        /// <param name="sSection">Section Name</param>
        public void Write(string sKey, string sValue, string sSection)
        {
            WritePrivateProfileString(sSection, sKey, sValue, sPath);
        }

        /// <summary>
        /// Delete specific key from specific section.
        /// </summary>
        public void DeleteKey(string sKey, string sSection)
        {
            // A null value makes WritePrivateProfileString remove the key.
            Write(sKey, null, sSection);
        }

        /// <summary>
        /// Delete INI Section.
        /// </summary>
        /// <param name="sSection">Section Name</param>
        public void sDeleteSection(string sSection)
        {
            // A null key removes the whole section.
            Write(null, null, sSection);
        }

        /// <summary>
        /// Check if key is exists in section.
        /// </summary>
        /// <param name="sKey">Key Name</param>
        /// <param name="sSection">Section Name</param>
        /// <returns>True - if key exists</returns>
        public bool KeyExists(string sKey, string sSection)
        {
            // A key that exists with an empty value reports false.
            return Read(sKey, sSection).Length > 0;
        }
    }
}
