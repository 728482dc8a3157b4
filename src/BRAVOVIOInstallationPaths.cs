using System;
using System.IO;

namespace SolvoFen
{
	/// <summary>
	/// This class was created to give easy access to commonly used fodlers and files while working on bravovio application.
	/// All question about where files and folders are installed should be sent to this class or change done in
	/// regards to files and folders here.
	/// </summary>
	public static class BRAVOVIOInstallationPaths
	{
		//Registry paths and keys
		public const string WEB_VIEW_EDITOR = "WebViewEditor";
		public const string WEB_VIEW_EDITOR_EXE = "WebViewEditor.exe";
		public const string VNCONFIGUTILS_EXE = "VNConfigUtils.exe";
		/// <summary>
		/// These keys are read through Registry.LocalMachine, so they are looked up in the view
		/// that matches the bitness of the process.
		/// </summary>
		private const string REG_BRAVOVIO = @"SOFTWARE\PelsaVik\CensusWeb";
		private const string REG_WVE = @"SOFTWARE\PelsaVik\CensusWeb\WebViewEditor\1.0";
		private const string REG_WVE_INSTALL_DIR = @"InstallDir";
		private const string REG_SERVER_DIR = @"CensusPath";
		
		//Standard root folders
		private const string IMPORTS_DIR = @"Import";
		private const string EXTERNAL_DIR = @"ExternalData";
		private const string WEB_DIR = @"CensusWeb";
		private const string TEMPLATES_DIR = @"Templates";
		private const string SPTEMPLATES_DIR = @"SPTemplates";
		private const string PROJECT_DIR = @"Project";
		private const string LOCALIZATION_DIR = @"Localization";
		private const string DATA_EXPORT_DIR = @"DataExport";
		private const string IMPORT_MGR_LOGS_DIR = @"ImpMgrLogs";
		private const string VIEWS_DIR = @"Views";
		private const string VDROOT_DIR = @"CensusWebVD";
		private const string CUSTFILES_DIR = @"CustomizedFiles";
		//ConnectWeb v2.5.2 specific folders
		public const string CONFIGURATION = @"Configuration";
		public const string DATA = @"Data";
		public const string IMPORT_FILES = @"Import Files";
		public const string PICTURES = @"Pictures";
		

		// Saving folders and tools locations here, so if they are changed up-stairs in registry, it can be changed here
		//Used when first called to save.
		private static string _toolsFolder = null;
		private static string _serverFolder = null;

		// Names
		public const string EXCELSYNC = @"ExcelSync";
		public const string AZURESYNC = @"AzureSync";
		public const string JAMFSYNC = @"JAMFSync";
		public const string MAILSEND = @"MailSend";
		public const string EVALNOTIFICATIONS = @"EvalNotifications";
		public const string INTEGRATIONS_SERVICE = @"IntegrationsService"; // Property denotes Tool Folder
		//Health Monitor tool folder
		public const string HEALTHMON = @"Health-Monitor";

		/// <summary>
		/// The first result is cached for the life of the process, so a later registry change is
		/// not seen. An empty registry value falls back to a fixed folder.
		/// </summary>
		public static string ToolsFolder()
		{
			//Try saved, if existing return
			if (_toolsFolder == null)
            {
				// Otherwise read the registry and return
				_toolsFolder = MqCenUtils.IfNull(MqUtils.GetRegistryValue(REG_WVE, REG_WVE_INSTALL_DIR));
				//Final fallback at least to minimum folder
				if(string.IsNullOrEmpty(_toolsFolder))
                {
					_toolsFolder = @"C:\Program Files (x86)\Fabrikam\ConnectTools";
                }
			}

			return _toolsFolder;
		}

		public static string ServerFolder()
		{
			if (_serverFolder == null)
			{
				// There is no fallback here. If the lookup yields an empty string, every folder
				// built on it becomes a relative path.
				_serverFolder = MqCenUtils.IfNull(MqUtils.GetRegistryValue(REG_BRAVOVIO, REG_SERVER_DIR));
			}
			return _serverFolder;
		}

		public static string CommonFilesMQFolder()
		{
			// GetFolderPath returns an empty string when the folder does not exist, which triggers
			// the fallback. Empty is returned when neither folder exists.
			string thePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);

			if(thePath == "")
            {
				thePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
			}

			if(thePath != "")
            {
				return Path.Combine(thePath, @"Pelsavik");
            }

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


		//------------- Server derived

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

		//------------------- Tool derived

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
			string backupFolder = string.Empty;

			try
			{
				// Plain concatenation, not Path.Combine: "D:\Srv\" gives "D:\Srv\Backup", but
				// "D:\Srv" gives "D:\SrvBackup". The folder is created if missing, and empty is
				// returned on failure.
				string backupPath = ServerFolder() + "Backup";
				if (!Directory.Exists(backupPath))
				{
					Directory.CreateDirectory(backupPath);
				}
				backupFolder = backupPath;
			}
			catch (Exception ex) { MqEventLog.LogError(ex); }

			return backupFolder;
		}

		public static string BuildVNConfigToolsPath(string folderName)
        {
			// A rooted folderName replaces the tools folder entirely, as Path.Combine does with
			// any rooted part.
			return Path.Combine(ToolsFolder(), folderName, VNCONFIGUTILS_EXE);
        }
	}
}
