using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace SolvoFen
{
	/// <summary>
	/// These methods allow the reading and writing of INI files.
	/// Examples of use:
	///
	///  VNIniMgr ini = new VNIniMgr("C:\\Test.ini");
	///  ini.Write("Key", "Text Goes Here", "Section");
	///  Label.Text = ini.Read("Key", "Section");
	/// </summary>
	public class VNIniMgr
	{
		//Write/Read INI file API calls
		[DllImport("kernel32")]
		private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);
		/// <summary>
		/// No CharSet is given, so strings are marshalled as ANSI, and characters outside the
		/// system code page are lost.
		/// </summary>
		[DllImport("kernel32")]
		private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

		private string sPath;

		/// <summary>
		/// Creates a manager for the given INI file.
		/// </summary>
		/// <param name="sIniPath">INI file name</param>

		public VNIniMgr(string sIniPath)
		{
			// Stored as an absolute path because the profile functions look for a bare file name
			// in the Windows directory, not the current one.
			sPath = new FileInfo(sIniPath).FullName;
		}

		/// <summary>
		/// Function that reads a key from the INI file.
		/// </summary>
		/// <param name="sSection">Section of the key</param>
		/// <param name="sKey">Name of the key</param>
		/// <returns>The value of the Key as a string</returns>
		public string Read(string sKey, string sSection)
		{
			// Values longer than 254 characters come back cut short, and a missing key gives an
			// empty string. The arguments here are key first, then section, the reverse of the API
			// order.
			StringBuilder RetVal = new StringBuilder(255);
			GetPrivateProfileString(sSection, sKey, "", RetVal, 255, sPath);
			return RetVal.ToString();
		}

		/// <summary>
		/// Function that writes a key to the INI file.
		/// </summary>
		/// <param name="sSection">Section of the key</param>
		/// <param name="sKey">Name of the key</param>
		/// <param name="sValue">New value of the key</param>
		public void Write(string sKey, string sValue, string sSection)
		{
			WritePrivateProfileString(sSection, sKey, sValue, sPath);
		}

		/// <summary>
		/// Function that removes a key from the INI file.
		/// </summary>
		/// <param name="sSection">Section of the key</param>
		/// <param name="sKey">Name of the key</param>
		public void DeleteKey(string sKey, string sSection)
		{
			// Writing a null value removes the key.
			Write(sKey, null, sSection);
		}

		/// <summary>
		/// Function that removes a section from the INI file.
		/// </summary>
		/// <param name="sSection">Section to remove</param>
		public void sDeleteSection(string sSection)
		{
			// A null key removes the whole section.
			Write(null, null, sSection);
		}

		/// <summary>
		/// Function that determines if an INI key exists or not.
		/// </summary>
		/// <param name="sSection">Section of the key</param>
		/// <param name="sKey">Name of the key</param>
		/// <returns>True if the key exists, False if it does not exist</returns>
		public bool KeyExists(string sKey, string sSection)
		{
			// A key that exists but has an empty value is reported as missing.
			return Read(sKey, sSection).Length > 0;
		}
	}
}
