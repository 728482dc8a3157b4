/*
 * Builds the folder paths of a server installation and a tools installation from two root folders
 * read from HKLM registry values and cached in static fields. Web, template, view, import and
 * configuration folders are joined onto ServerFolder with Path.Combine, while the data export and
 * import-manager log folders are joined onto ToolsFolder. ToolsFolder falls back to a fixed
 * Program Files path when the registry gives nothing; ServerFolder has no fallback.
 */
using System;
using System.IO;

using SolvoFen;

namespace SolvoFen
{
	public static class BRAVOVIOInstallationPaths
	{
		public const string WEB_VIEW_EDITOR = @"WebViewEditor";
		public const string WEB_VIEW_EDITOR_EXE = WEB_VIEW_EDITOR + ".exe";

		const string REG_BRAVOVIO = @"SOFTWARE\PelsaVik\CensusWeb";
		const string REG_WVE = @"SOFTWARE\PelsaVik\CensusWeb\WebViewEditor\1.0"; //WebViewEditor reg key 
		const string REG_WVE_INSTALL_DIR = "InstallDir"; //WebViewEditor install path
		const string REG_SERVER_DIR = "CensusPath"; //server install path

		// ---- relative to BravovioServer folder
		const string IMPORTS_DIR = "Import"; //server imports folder
		const string EXTERNAL_DIR = "ExternalData"; //external data import folder
		const string WEB_DIR = "CensusWeb";

		const string TEMPLATES_DIR = "Templates";
		const string SPTEMPLATES_DIR = "SPTemplates";
		const string PROJECT_DIR = "Project";
		const string LOCALIZATION_DIR = "Localization";
		const string DATA_EXPORT_DIR = "DataExport"; //web export
		const string IMPORT_MGR_LOGS_DIR = "ImpMgrLogs"; //import mgr logs

		const string VIEWS_DIR = "Views";
		const string VDROOT_DIR = "CensusWebVD";
		const string CUSTFILES_DIR = "CustomizedFiles";
		const string CONFIGURATION = "Configuration";
		const string DATA = "Data";
		const string IMPORT_FILES = "Import Files";


		/// <summary>
		/// Null means the registry has not been read yet. Once a non-null value is stored, it is
		/// returned on every later call, so registry changes made while the process runs are not
		/// seen.
		/// </summary>
		static string _toolsFolder, _serverFolder;
		public static string ToolsFolder() //where WVE is installed
		{
			if (_toolsFolder == null)
			{
				// GetRegistryValue returns null when the key or value is missing or the read
				// fails, and the result passes through MqCenUtils.IfNull before the empty check.
				_toolsFolder = MqCenUtils.IfNull(MqUtils.GetRegistryValue(REG_WVE, REG_WVE_INSTALL_DIR));
				if (string.IsNullOrEmpty(_toolsFolder))
				{
					_toolsFolder = @"C:\Program Files (x86)\Vector\ConnectTools";
				}
			}
			return _toolsFolder;
		}

		public static string ServerFolder() //WVE uses this (for import reports)
		{
			if (_serverFolder == null)
			{
				// An empty result here makes every server-based path relative: Path.Combine("",
				// "CensusWeb") is just "CensusWeb".
				_serverFolder = MqCenUtils.IfNull(MqUtils.GetRegistryValue(REG_BRAVOVIO, REG_SERVER_DIR));
			}
			return _serverFolder;
		}

		/// <summary>
		/// Prefers the 32-bit common program files folder and uses the native one when
		/// GetFolderPath gives an empty string. If both are empty, it returns an empty string
		/// rather than a path.
		/// </summary>
		public static string CommonFilesMQFolder()
		{
			var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
			if (folder == "")
				folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
			if (folder != "")
				return Path.Combine(folder, "Pelsavik");
			return "";
		}

		public static string WebFolder()
		{
			return Path.Combine(ServerFolder(), WEB_DIR);
		}

		public static string WebTemplatesFolder()
		{
			return Path.Combine(WebFolder(), TEMPLATES_DIR);
		}

		public static string WebViewsFolder()
		{
			return Path.Combine(WebFolder(), VIEWS_DIR);
		}

		public static string DefaultVDRootFolder()
		{
			return Path.Combine(WebViewsFolder(), VDROOT_DIR);
		}

		public static string WebSPTemplatesFolder()
		{
			return Path.Combine(WebFolder(), SPTEMPLATES_DIR);
		}

		public static string WebTemplatesLocalizationFolder()
		{
			return Path.Combine(WebTemplatesFolder(), PROJECT_DIR, LOCALIZATION_DIR);
		}

		public static string WebCustFilesFolder()
		{
			return Path.Combine(WebFolder(), CUSTFILES_DIR);
		}

		public static string ImportsFolder()
		{
			return Path.Combine(ServerFolder(), IMPORTS_DIR);
		}

		public static string ConfigurationImportsFolder()
		{
			return Path.Combine(ServerFolder(), CONFIGURATION, DATA, IMPORT_FILES);
		}

		public static string ExternalImportsFolder()
		{
			return Path.Combine(ImportsFolder(), EXTERNAL_DIR);
		}

		public static string DataExportFolder()
		{
			return Path.Combine(ToolsFolder(), DATA_EXPORT_DIR);
		}

		public static string ImpMgrLogsFolder()
		{
			return Path.Combine(ToolsFolder(), IMPORT_MGR_LOGS_DIR);
		}

		internal static string BackupFolder()
		{
			string bakFolder = string.Empty;

			try
			{
				// This uses concatenation, not Path.Combine, so a trailing separator matters:
				// "D:\Census\" gives "D:\Census\Backup", while "D:\Census" gives
				// "D:\CensusBackup".
				string rootdir = ServerFolder() + "Backup";
				if (!Directory.Exists(rootdir)) Directory.CreateDirectory(rootdir);
				bakFolder = rootdir;
			}
			catch (Exception ex)
			{
				// Any failure to build or create the folder is logged and an empty string is
				// returned, so callers must check for empty before writing.
				MqEventLog.LogError(ex);
			}

			return bakFolder;
		}
		public const string EXCELSYNC = "ExcelSync"; //exe file name to sync metadata to sync sheet in SPForm and SPImport databases
		public const string AZURESYNC = "AzureSync";

		public const string JAMFSYNC = "JAMFSync";
		public const string MAILSEND = "MailSend";
	}
}
