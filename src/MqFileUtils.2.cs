/*
 * Copies folder trees under an overwrite condition and supplies static helpers that rename files
 * to timestamped backup or temp names, move, delete and prune files, fix file names, re-encode
 * text and find the newest matching file. A public ConditionallyCopyFolder overload builds a
 * FileUtilsParams and starts a recursive walker. The walker creates folders and passes each file
 * through a filter to a single copy, every step appending to one StringBuilder that is logged once
 * at the end. Failed steps set the shared _cancelOperation flag when ContinueOnErrors is false.
 * Most static helpers log exceptions through MqEventLog instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Linq;
using System.Text.RegularExpressions;

namespace SolvoFen
{
	/// <summary>
	/// Summary description for MqFileUtils. 
	/// </summary>
	[Guid("5CCD80B3-297F-4334-B99B-E985D0C3D3D0")]
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	[ComVisible(true)]
	public class MqFileUtils : IMqFileUtils
	{
		public const string BACKUP_EXTENSION = "bak";
		public const string TEMP_EXTENSION = "tmp";
		public const string ERROR_EXTENSION = "err";
		/// <summary>
		/// Timestamp layout for backup, temp and collision names. ReverseTempName's regex matches
		/// exactly this layout of digits, dots and underscores, so a change to one needs the same
		/// change in the other.
		/// </summary>
		public const string VALID_DATE_FORMAT = "yyyy-MM-dd_HH.mm.ss";
        /// <summary>
        /// Set by any copy step that fails while ContinueOnErrors is false. The folder walker reads
        /// it before each entry and stops with failure. It lives on the instance, so it is shared
        /// by the whole recursion.
        /// </summary>
        bool _cancelOperation = false;

		public MqFileUtils()
		{
			MqEventLog.LogInformation("Creating MqFileUtils instance", MqEventLog.EventLogLevel.ClassInit);
		}

		public string Log { get { return ""; } }

        /// <summary>
        /// Uses dontOverwrite, so files already present in the destination are left as they are and
        /// only missing ones are copied.
        /// </summary>
        public bool ConditionallyCopyFolder(string source, string destination)
        {
            bool success = false;
            StringBuilder log = new StringBuilder();
            FileUtilsParams fuParams = new FileUtilsParams() { CopyConditions = copyCondition.dontOverwrite };

            success = ConditionallyCopyFolderPrivate(source, destination, fuParams, log);
            // The walker only appends to the builder; the collected lines reach the event log
            // here, as one Debug entry.
            MqEventLog.LogInformation(log.ToString(), MqEventLog.EventLogLevel.Debug);

            return success;
        }

        /// <summary>
        /// Same as the default overload but with the caller's copy condition; ContinueOnErrors
        /// keeps its default of true.
        /// </summary>
        public bool ConditionallyCopyFolder(string source, string destination, copyCondition condition)
        {
            bool success = false;
            StringBuilder log = new StringBuilder();
            FileUtilsParams fuParams = new FileUtilsParams() { CopyConditions = condition };

            success = ConditionallyCopyFolderPrivate(source, destination, fuParams, log);
            MqEventLog.LogInformation(log.ToString(), MqEventLog.EventLogLevel.Debug);

            return success;
        }

        public bool ConditionallyCopyFolder(string source, string destination, copyCondition condition, copyOptions options)
        {
            return ConditionallyCopyFolder(source, destination, condition);
        }

        /// <summary>
        /// Returns false when the source is missing, the destination cannot be created, a file in
        /// this folder fails to copy, cancellation is seen, or an exception is thrown while listing
        /// entries. Lines are appended to log and never cleared here.
        /// </summary>
        bool ConditionallyCopyFolderPrivate(string source, string destination, FileUtilsParams fuParams, StringBuilder log)
        {
            bool success = true;
            bool continueOperation = true;
            
            try
            {
                MqEventLog.LogInformation("ConditionallyCopyFolderPrivate" + Environment.NewLine +
                    "Source: " + source + Environment.NewLine +
                    "Destination: " + destination + Environment.NewLine + 
                    "Condition: " + fuParams.CopyConditions.ToString(), MqEventLog.EventLogLevel.Debug);

                DirectoryInfo diSource = new DirectoryInfo(source);
                DirectoryInfo diDestination = new DirectoryInfo(destination);

                if (diSource.Exists == false)
                {
                    log.Append("ERROR: source does not exists. Source: " + source + Environment.NewLine);
                    success = false;
                    continueOperation = false;
                }

                // This check runs even when the source is missing, so an absent destination is
                // still created before the walk is skipped.
                if (diDestination.Exists == false)
                {
                    if (CreateDirectory(destination, fuParams, log) == false)
                    {
                        success = false;
                        continueOperation = false;
                    }
                }

                if (continueOperation == true)
                {
                    // GetFileSystemInfos lists the files and subfolders of this level only; deeper
                    // levels are reached through the recursive call below.
                    FileSystemInfo[] fisSource = diSource.GetFileSystemInfos();

                    foreach (FileSystemInfo fis in fisSource)
                    {
                        // Checked before each entry, so a cancel raised deep in a subfolder also
                        // stops the remaining entries of every parent level as the recursion
                        // unwinds.
                        if (_cancelOperation == true)
                        {
                            success = false;
                            break;
                        }

                        if ((fis.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            // Each subfolder maps to the same name under destination and shares
                            // fuParams and log with this call.
                            ConditionallyCopyFolderPrivate(Path.Combine(source, fis.Name),
                                Path.Combine(destination, fis.Name), fuParams, log);
                        }
                        else
                        {
                            // The target is the same file name under destination; a false result
                            // marks this level as failed, but the loop goes on to the next entry.
                            if (ConditionallyCopyOneFile(fis, Path.Combine(destination, fis.Name), fuParams, log) == false)
                                success = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                success = false;
                log.AppendLine("ERROR: Exception: " + e.Message);

                // With ContinueOnErrors false, the error also cancels the rest of the walk through
                // _cancelOperation; otherwise only this level reports failure.
                if (fuParams.ContinueOnErrors == false)
                    _cancelOperation = true;
            }
            
            return success;
        }
        
        /// <summary>
        /// Directory.CreateDirectory also creates every missing parent, so a deeply nested
        /// destination needs only this one call.
        /// </summary>
        bool CreateDirectory(string destination, FileUtilsParams fuParams, StringBuilder log)
        {
            bool success = true;

            try
            {
                Directory.CreateDirectory(destination);
                log.AppendLine("SUCCESS: Created directory " + destination);
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                success = false;
                log.AppendLine("ERROR: Creating directory " + destination + Environment.NewLine +
                    "Exception: " + e.Message);

                if (fuParams.ContinueOnErrors == false)
                    _cancelOperation = true;
            }

            return success;
        }

        /// <summary>
        /// Decides from fuParams.CopyConditions whether the target may be replaced, then copies
        /// through CopyOneFile. A missing target is always copied, an existing file target is
        /// filtered by the condition, and a directory of the same name is never overwritten.
        /// Returns false only for a failed copy or an exception, not for filtered files.
        /// </summary>
        bool ConditionallyCopyOneFile(FileSystemInfo sourceFile, string targetFileFullName, FileUtilsParams fuParams, StringBuilder log)
        {
            bool success = true;   // tells the calling code if the operation was successful or it encountered problems
            bool copyFile = true;  // tells whether that particular file needs to be copied
            
            try
            {
                // File.Exists is false for a directory, which is why the directory case is tested
                // separately below.
                if (File.Exists(targetFileFullName) == true)
                {
                    if (fuParams.CopyConditions == copyCondition.dontOverwrite)
                    {
                        copyFile = false;
                        log.AppendLine("FILTERED: Target exists " + targetFileFullName);
                    }
                    else
                    {
                        FileInfo targetFileInfo = new FileInfo(targetFileFullName);

                        if (fuParams.CopyConditions == copyCondition.overwriteTargetIfDifferent)
                        {
                            // Any difference in last write time, earlier or later, allows the
                            // copy; equal times skip it. File.Copy keeps the source's last write
                            // time, so a file copied once is skipped on the next run.
                            if (targetFileInfo.LastWriteTimeUtc == sourceFile.LastWriteTimeUtc)
                            {
                                copyFile = false;
                                log.AppendLine("FILTERED: Files have same last write time " + sourceFile.FullName);
                            }
                        }

                        if (fuParams.CopyConditions == copyCondition.overwriteTargetIfTargetNewer)
                        {
                            // Copies only when the target is strictly newer than the source, and
                            // equal times are filtered too. A target written an hour after the
                            // source is replaced; one written an hour before is kept.
                            if (targetFileInfo.LastWriteTimeUtc <= sourceFile.LastWriteTimeUtc)
                            {
                                copyFile = false;
                                log.AppendLine("FILTERED: Target is not newer " + sourceFile.FullName);
                            }
                        }

                        if (fuParams.CopyConditions == copyCondition.overwriteTargetIfTargetOlder)
                        {
                            // The reverse rule copies only when the target is strictly older. A
                            // target an hour older than the source is replaced, and one with an
                            // equal time is kept.
                            if (targetFileInfo.LastWriteTimeUtc >= sourceFile.LastWriteTimeUtc)
                            {
                                copyFile = false;
                                log.AppendLine("FILTERED: Target is not older " + sourceFile.FullName);
                            }
                        }

                        // File.Copy with overwrite fails on a read-only target, so the flag is
                        // cleared first, and only when the copy will really happen.
                        if (copyFile == true && (targetFileInfo.Attributes & FileAttributes.ReadOnly) > 0)
                        {
                            targetFileInfo.Attributes = targetFileInfo.Attributes & ~FileAttributes.ReadOnly;
                        }
                    }
                }
                else if (Directory.Exists(targetFileFullName) == true)
                {
                    copyFile = false;
                    log.AppendLine("ERROR: Target exist and is a directory " + sourceFile.FullName);
                }


                // A condition value that matches none of the branches above leaves copyFile true,
                // so an existing target is overwritten.
                if (copyFile == true)
                {
                    if (CopyOneFile(sourceFile.FullName, targetFileFullName, fuParams, log) == false)
                        success = false;
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                success = false;
                log.AppendLine("ERROR: copying file " + sourceFile.FullName + " to " + targetFileFullName + Environment.NewLine +
                    "Exception: " + e.Message);

                if (fuParams.ContinueOnErrors == false)
                    _cancelOperation = true;
            }

            return success;
        }
        
        /// <summary>
        /// Copies with overwrite allowed, because the caller has already decided whether an
        /// existing target may be replaced.
        /// </summary>
        bool CopyOneFile(string sourceFileFullName, string targetFileFullName, FileUtilsParams fuParams, StringBuilder log)
        {
            bool success = false;
            
            try
            {
                File.Copy(sourceFileFullName, targetFileFullName, true);
                success = true;
                log.AppendLine("SUCCESS: Copied " + sourceFileFullName);
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                success = false;
                log.AppendLine("ERROR: copying file " + sourceFileFullName + " to " + targetFileFullName + Environment.NewLine +
                    "Exception: " + e.Message);

                if (fuParams.ContinueOnErrors == false)
                    _cancelOperation = true;
            }

            return success;
        }

        [ComVisible(false)]
        public class FileUtilsParams
        {
            /// <summary>
            /// Defaults match the one-argument ConditionallyCopyFolder, which keeps existing
            /// targets.
            /// </summary>
            public copyCondition CopyConditions = copyCondition.dontOverwrite;
            /// <summary>
            /// True lets the walk carry on after an error; false makes the first error set
            /// _cancelOperation.
            /// </summary>
            public bool ContinueOnErrors = true;
            public bool OverwriteReadOnlyFiles = true;
            public FileUtilsParams()
            {
            }
        }

        /// <summary>
        /// Backup single file
        /// </summary>
        /// <param name="fileToBackup"></param>
        /// <param name="moveToBackupFolder"></param>
        [ComVisible(false)]
        public static void Backup(string fileToBackup, bool moveToBackupFolder = false)
		{
			try
			{
				// Renames in place with the suffix appended after the whole name: data.xml becomes
				// data.xml_yyyy-MM-dd_HH.mm.ss.bak, so bak is the only real extension.
				var destination = fileToBackup + GetBackupPostfix();
				File.Move(fileToBackup, destination);

                // When moving, the file is first renamed and then moved under that new name into
                // the backup folder. A blank folder path leaves the renamed file where it is. A
                // failed second move is logged, and the rename stays in place.
                if (moveToBackupFolder)
                {
                    var backupPath = BRAVOVIOInstallationPaths.BackupFolder();
                    if (!String.IsNullOrWhiteSpace(backupPath))
                    {
                        File.Move(destination, Path.Combine(backupPath, Path.GetFileName(destination)));
                    }
                }
			}
			catch (Exception e)
			{
				MqEventLog.LogError(e);
			}
		}
        /// <summary>
        /// Inserts the timestamp between name and extension, so dir\data.xml becomes
        /// dir\data_yyyy-MM-dd_HH.mm.ss.xml. A blank path is returned unchanged. The timestamp has
        /// one-second resolution.
        /// </summary>
        static string AddDateTimeBeforeExtension(string filePath)
        {
            var result = filePath;
            if (!String.IsNullOrWhiteSpace(filePath))
            {
                // GetDirectoryName returns null for a root path, and the empty fallback keeps
                // Path.Combine from receiving null.
                var directory = Path.GetDirectoryName(filePath) ?? string.Empty;
                var filenameNoExt = Path.GetFileNameWithoutExtension(filePath);
                var extension = Path.GetExtension(filePath);
                var now = DateTime.Now.ToString(VALID_DATE_FORMAT);

                var newFileName = filenameNoExt + "_" + now + extension;
                result = Path.Combine(directory, newFileName); 
            }
            return result;
        }
        /// <summary>
        /// Backup multiple files
        /// </summary>
        /// <param name="tobeCleared"></param>
        /// <returns></returns>
        public static bool Backup(List<string> tobeCleared)
		{
			var ret = false;
			try
			{
				// Each file goes through the single-file Backup, which logs and swallows its own
				// errors, so one failing file does not stop the rest and ret is still true. Only a
				// null list, which throws on Count, gives false; an empty list returns true.
				if (tobeCleared.Count > 0)
				{
                    foreach (var filePath in tobeCleared)
                    {
                        MqFileUtils.Backup(filePath);
                    }
				}

				ret = true;
			}
			catch (Exception e)
			{
				MqEventLog.LogError(e);
			}
			return ret;
		}
			
		/// <summary>
		/// Appended to the full name, extension included: report.txt becomes
		/// report.txt_yyyy-MM-dd_HH.mm.ss.bak.
		/// </summary>
		static string GetBackupPostfix()
		{
			return "_" + DateTime.Now.ToString(VALID_DATE_FORMAT) + "." + BACKUP_EXTENSION;
		}

        static string GetTempPostfix()
        {
            // Same layout but ending in tmp; TmpFile appends it and ReverseTempName removes it
            // again.
            return "_" + DateTime.Now.ToString(VALID_DATE_FORMAT) + "." + TEMP_EXTENSION;
        }

		/// <summary>
		/// MoveFiles
		/// </summary>
		/// <param name="srcFolder"></param>
		/// <param name="tgtFolder"></param>
		/// <param name="searchPattern"></param>
		/// <param name="searchOption"></param>
		public static void MoveFiles(string srcFolder, string tgtFolder, string searchPattern, SearchOption searchOption)
		{
			// With no skip list, the call below always takes the plain search branch.
			MoveFiles(srcFolder, tgtFolder, searchPattern, searchOption, null);
		}

		/// <summary>
		/// With a skip list and AllDirectories, top-level files move first, then each immediate
		/// subfolder of srcFolder is moved in full unless its path is in rootFoldersToSkip. In
		/// every other case a single search covers everything. Errors from the directory listing
		/// are logged and end the call.
		/// </summary>
		public static void MoveFiles(string srcFolder, string tgtFolder, string searchPattern, SearchOption searchOption, List<string> rootFoldersToSkip)
		{
			try
			{
                if (rootFoldersToSkip != null && searchOption == SearchOption.AllDirectories)
                {
                    string[] filesToMove = Directory.GetFiles(srcFolder, searchPattern, SearchOption.TopDirectoryOnly);
                    MoveFiles(filesToMove, srcFolder, tgtFolder);

                    string[] directories = Directory.GetDirectories(srcFolder);

                    foreach (var dir in directories)
                    {
                        // Entries are compared, ignoring case, with the full path from
                        // GetDirectories, which is srcFolder joined with the folder name. Skip
                        // entries must be written the same way, so a trailing separator or a
                        // different relative form will not match.
                        if (rootFoldersToSkip.Exists(x => x.Equals(dir, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            MqEventLog.LogInformation("Skipping moving files from " + dir, MqEventLog.EventLogLevel.Debug);
                        }
                        else
                        {
                            filesToMove = Directory.GetFiles(dir, searchPattern, SearchOption.AllDirectories);
                            MqEventLog.LogInformation("Moving files from " + dir + " to " + dir.Replace(srcFolder, tgtFolder), MqEventLog.EventLogLevel.Debug);
                            // The target folder comes from replacing srcFolder in the subfolder
                            // path, so C:\in\a with srcFolder C:\in and tgtFolder D:\out maps to
                            // D:\out\a.
                            MoveFiles(filesToMove, dir, dir.Replace(srcFolder, tgtFolder));
                        }
                    }
                }
                else
                {
                    string[] filesToMove = Directory.GetFiles(srcFolder, searchPattern, searchOption);
                    MoveFiles(filesToMove, srcFolder, tgtFolder);
                }
			}
			catch (Exception e)
			{
				MqEventLog.LogError(e);
			}
		}

		/// <summary>
		/// Moves each listed file to the same relative place under tgtFolder, creating folders as
		/// needed. One try surrounds the whole loop, so the first failure stops it and the later
		/// files stay where they are; the warning names the file that failed.
		/// </summary>
		private static void MoveFiles(string[] filesToMove, string srcFolder, string tgtFolder)
		{
            string currentFile = "";
            string targetFileName = "";

			try
			{
                for (int i = 0; i < filesToMove.Length; i++)
				{
                    currentFile = filesToMove[i];
                    // String.Replace changes every occurrence of srcFolder in the full path,
                    // case-sensitively, not only the leading one.
                    targetFileName = currentFile.Replace(srcFolder, tgtFolder);

					MqEventLog.LogInformation("MoveFiles - Moving " + currentFile + " to " + targetFileName, MqEventLog.EventLogLevel.NormalMed);

					var tgtFileFolder = Path.GetDirectoryName(targetFileName);

					if (!Directory.Exists(tgtFileFolder))
					{
						Directory.CreateDirectory(tgtFileFolder);
					}

					// An existing target is never overwritten; the moved file gets a timestamp
					// before its extension instead, so x.xml becomes x_yyyy-MM-dd_HH.mm.ss.xml.
					if (File.Exists(targetFileName))
					{
                        targetFileName = AddDateTimeBeforeExtension(targetFileName);
					}

                    File.Move(currentFile, targetFileName);
				}
			}
			catch (Exception e)
			{
				MqEventLog.LogError(e);
                MqEventLog.LogWarning("Failed moving " + currentFile + " to " + targetFileName);
			}
		}

		/// <summary>
		/// DeleteFiles
		/// </summary>
		/// <param name="folder"></param>
		/// <param name="searchPattern"></param>
		/// <param name="searchOption"></param>
		public static void DeleteFiles(string folder, string searchPattern, SearchOption searchOption)
		{
			try
			{
				// Only an empty folder string skips the work. Otherwise the search runs as given,
				// including subfolders when searchOption asks for them.
				if (folder != "")
				{
					string[] filesToDelete = Directory.GetFiles(folder, searchPattern, searchOption);

					foreach (string fileToDelete in filesToDelete)
					{
						MqEventLog.LogInformation("DeleteFiles - Deleting " + fileToDelete, MqEventLog.EventLogLevel.NormalMed);

						// Resetting attributes to Normal clears read-only and similar flags that
						// would make File.Delete fail. The first failure ends the loop and leaves
						// the remaining files in place.
						File.SetAttributes(fileToDelete, FileAttributes.Normal);
						File.Delete(fileToDelete);
					}
				}
			}
			catch(Exception e)
            {
                MqEventLog.LogError(e, "Folder:" + folder + ", Search Patter:" + searchPattern);
            }
		}

		/// <summary>
		/// Runs one search per entry of fileNames, each used as a search pattern, so wildcards work
		/// as in the other overload. A null or empty folder skips everything, and the first failure
		/// ends all remaining deletions.
		/// </summary>
		public static void DeleteFiles(string folder, string[] fileNames, SearchOption searchOption)
		{
			try
			{
				if (!String.IsNullOrEmpty(folder))
				{
					foreach (string fileName in fileNames)
					{
						string[] filesToDelete = Directory.GetFiles(folder, fileName, searchOption);

						foreach (string fileToDelete in filesToDelete)
						{
							MqEventLog.LogInformation("DeleteFiles - Deleting " + fileToDelete, MqEventLog.EventLogLevel.NormalMed);

							File.Delete(fileToDelete);
						}
					}
				}
			}
			catch (Exception e)
			{
				MqEventLog.LogError(e);
			}
		}

		public static void DeleteFolder(string path)
		{
			try
			{
				if (!String.IsNullOrWhiteSpace(path))
				{
					if (Directory.Exists(path))
					{
						// The recursive delete removes all files and subfolders. A missing folder
						// is reported on the console rather than the event log, and a blank path
						// does nothing.
						Directory.Delete(path, true);
					}
					else
					{
						Console.WriteLine("Folder not found: " + path);
					}
				}
			}
			catch (Exception e)
			{
				MqEventLog.LogError(e);
			}
		}

		/// <summary>
		/// Backup Files in a Folder
		/// </summary>
		/// <param name="srcFolder"></param>
		/// <param name="searchPattern"></param>
		/// <param name="searchOption"></param>
		public static void BackupFiles(string srcFolder, string searchPattern, SearchOption searchOption)
		{
			try
			{
                // GetFiles returns the complete list before any rename, so the renamed bak files
                // produced below are not picked up again by the same search.
                string[] filesToBackup = Directory.GetFiles(srcFolder, searchPattern, searchOption);

				foreach (string fileToBackup in filesToBackup)
				{
					MqEventLog.LogInformation("BackupFiles - Backing up " + fileToBackup, MqEventLog.EventLogLevel.NormalMed);

					Backup(fileToBackup);
				}	
			}
			catch (Exception e)
			{
				MqEventLog.LogError(e);
			}
		}

		/// <summary>
		/// Replaces each character in the list with an underscore and keeps all others, so the
		/// length never changes; a:b?.txt becomes a_b_.txt. Path separators are replaced too, so
		/// the result is a bare name. A null input throws, since nothing here catches.
		/// </summary>
		public static string GetValidFileName(string filename)
		{
			string strChar;
			string strValidFilename = string.Empty;
			char[] invalid = {'\\', '/', ':', '*', '?', '"', '>', '<', '|', '&', ';', '\''};
	
			for (int x = 0; x < filename.Length; x++)
			{
				strChar = filename[x].ToString();

				if (strChar.IndexOfAny(invalid) >= 0)
				{
					strValidFilename = strValidFilename + "_";
				}
				else 
				{
					strValidFilename = strValidFilename + strChar;
				}
			}
	
			return strValidFilename;
		}

        /// <summary>
        /// Returns the path unchanged when no file exists there. Otherwise it tries name (2), name
        /// (3) and so on before the extension until a free one is found, so report.txt leads to
        /// report (2).txt. Only files are checked, not folders.
        /// </summary>
        public static string GetUniqueFileName(String fullFileName)
        {
            var pathPart = Path.GetDirectoryName(fullFileName);
            var filenamePart = Path.GetFileNameWithoutExtension(fullFileName);
            var editablePart = Path.Combine(pathPart, filenamePart);
            var extensionPart = Path.GetExtension(fullFileName);

            var candidate = editablePart;
            var counter = 2;
            while (File.Exists(candidate + extensionPart))
            {
                candidate = editablePart + " (" + counter + ")";
                ++counter;
            }

            return candidate + extensionPart;
        }

        /// <summary>
        /// Renames a file to its temp name, or with reverse back from it, and returns the new path.
        /// newPath is set before the move, so a failed move still returns the computed name. A
        /// blank input, or a reverse of a name not ending in tmp, returns an empty string.
        /// </summary>
        public static string TmpFile(string fileToProcess, bool reverse = false)
        {
            string newPath = String.Empty;
            if (!String.IsNullOrWhiteSpace(fileToProcess))
            {
                try
                {
                    if (reverse)
                    {
                        newPath = ReverseTempName(fileToProcess);
                    }
                    else
                    {
                        newPath = fileToProcess + GetTempPostfix();
                    }
                    MqEventLog.LogInformationDebug("Going to process:" + fileToProcess + " new name:" + newPath);
                    File.Move(fileToProcess, newPath);
                }
                catch (Exception ex)
                {
                    MqEventLog.LogError(ex);
                }
            }
            else
            {
                MqEventLog.LogError("No File to process, return empty");
            }
            return newPath;
        }

        static string ReverseTempName(string fileToProcess)
        {
            string result = String.Empty;
            try
            {
                if (!String.IsNullOrWhiteSpace(fileToProcess) && (fileToProcess.EndsWith(TEMP_EXTENSION)))
                {
                    // Matches only the suffix GetTempPostfix builds, anchored at the end:
                    // underscore, date, underscore, time with dots, then .tmp. A name ending in
                    // tmp without that suffix comes back unchanged, and one not ending in tmp
                    // yields an empty string.
                    string reversePattern = @"_\d{4}-\d{2}-\d{2}_\d{2}\.\d{2}\.\d{2}\.tmp$";
                    result = Regex.Replace(fileToProcess, reversePattern, "");
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return result;
        }

        [ComVisible(false)]
		public static void DeleteOlderFiles(string folderToDeleteFilesIn, string fileNamePrefixToDelete, string fileExtensionToDelete, int maxDaysOlderToDelete, int maxFilesPerFolder)
		{
			DirectoryInfo di = new DirectoryInfo(folderToDeleteFilesIn);
			DeleteOlderFiles(di, fileNamePrefixToDelete, fileExtensionToDelete, maxDaysOlderToDelete, maxFilesPerFolder);
		}

		[ComVisible(false)]
		public static void DeleteOlderFiles(DirectoryInfo folderToDeleteFilesIn, string fileNamePrefixToDelete, string fileExtensionToDelete, int maxDaysOlderToDelete, int maxFilesPerFolder)
		{
			try
			{
				// Zero selects the defaults of 90 days and 10000 files.
				if (maxDaysOlderToDelete == 0)
					maxDaysOlderToDelete = 90;

				if (maxFilesPerFolder == 0)
					maxFilesPerFolder = 10000;

				MqEventLog.LogInformation("Preparing folder:" + folderToDeleteFilesIn.FullName + ". Max days:" + maxDaysOlderToDelete + ", Max Files:" + maxFilesPerFolder, MqEventLog.EventLogLevel.NormalMin);

				bool goOn = true;
				bool deleteFiles = false;
				int filesNumber = 0;

				// This first pass only counts files matching prefix*.extension in this folder;
				// nothing is deleted unless the count exceeds maxFilesPerFolder.
				foreach (FileInfo fileToCheck in folderToDeleteFilesIn.EnumerateFiles(fileNamePrefixToDelete + "*." + fileExtensionToDelete, SearchOption.TopDirectoryOnly))
				{
					filesNumber++;

					if (filesNumber > maxFilesPerFolder)
						deleteFiles = true;
				}			

				// Starts with a cutoff maxDays before now and moves it one day later on each pass
				// until it reaches today, so older files become eligible first. With 10005
				// matching files and a limit of 10000, the first pass deletes up to five files
				// created before the cutoff. If only three qualify, the next pass, with a cutoff
				// one day later, can remove the last two.
				DateTime firstDayToDelete = DateTime.Now.AddDays(-maxDaysOlderToDelete);
				int filesDeleted = 0;

				while (firstDayToDelete < DateTime.Today && deleteFiles == true)
				{
					int filesProcessed = 0;
					int filesLeft = 0;
					
                    foreach (FileInfo fileToCheck in folderToDeleteFilesIn.EnumerateFiles(fileNamePrefixToDelete + "*." + fileExtensionToDelete, SearchOption.TopDirectoryOnly))
					{
                        filesProcessed++;
                        // filesLeft is taken before the delete, so deletion stops exactly when the
                        // count would fall to the limit; later passes still run but delete
                        // nothing. Within a pass, files go in enumeration order rather than oldest
                        // first, and age is judged by creation time.
                        filesLeft = filesNumber - filesDeleted;
                        if (fileToCheck.CreationTime < firstDayToDelete && filesLeft > maxFilesPerFolder)
						{
                            if (filesProcessed < 20)
                            {
                                MqEventLog.LogInformation("Deleting file:" + fileToCheck.FullName +
                                  "\nFiles processed:" + filesProcessed +
                                  "\nChecking date:" + firstDayToDelete,
                                  MqEventLog.EventLogLevel.Debug);
                            }

							if (goOn)
							{
								fileToCheck.Delete();
								filesDeleted++;
							}
						}
					}

					MqEventLog.LogInformation("Finished checking files older than date:" + firstDayToDelete + "\nFiles processed:"  + filesProcessed, MqEventLog.EventLogLevel.Debug);

					firstDayToDelete = firstDayToDelete.AddDays(1);
				}
			}
			catch (Exception e)
			{
				MqEventLog.LogError(e);
			}
		}

		/// <summary>
		/// Just do an encoding copy
		/// Doesn't allow to specify source since it is based on the file.
		/// </summary>
		/// <param name="srcFile"></param>
		/// <param name="tgtEncoding"></param>
		/// <param name="tgtFile"></param>
		/// <returns></returns>
		public static bool ForceEncoding(string srcFile, Encoding tgtEncoding, string tgtFile)
		{
			bool success = false;
			try
			{
				string fileToWrite = "";
                // The whole file is read as bytes, and GetEncoding checks its BOM separately.
                // UTF-16LE text skips its 2-byte BOM and UTF-8 text its 3-byte BOM before
                // decoding. A file with no known BOM is decoded as Windows-1252 only when
                // Encoding.Default carries that name. Any other encoding, or empty decoded text,
                // writes nothing and returns false.
                byte[] fileContents = File.ReadAllBytes(srcFile);
				Encoding srcEncoding = GetEncoding(srcFile);
				switch (srcEncoding.EncodingName)
				{
					case "Unicode":
                        fileToWrite = Encoding.Unicode.GetString(fileContents, 2, fileContents.Length - 2);
						break;
					case "Unicode (UTF-8)":
                        fileToWrite = Encoding.UTF8.GetString(fileContents, 3, fileContents.Length - 3);
						break;
					case "Western European (Windows)":
						fileToWrite = Convert12525(fileContents);
						break;
				}
				if (!String.IsNullOrEmpty(fileToWrite))
				{
                    // File.WriteAllText with an encoding writes that encoding's preamble when it
                    // has one, so the target may gain a BOM the source lacked.
                    File.WriteAllText(tgtFile, fileToWrite, tgtEncoding);
                    success = true;
				}
			}
			catch (Exception ex)
			{
                MqEventLog.LogError(ex);
			}
			return success;
		}

        private static string Convert12525(byte[] fileContents)
		{
			string fileContentWithoutOriginalEncoding = string.Empty;
			try
			{
				// Re-encodes the Windows-1252 bytes as UTF-8 and decodes those to get the file's
				// text. An error returns an empty string, which ForceEncoding treats as failure.
				Encoding wind1252 = Encoding.GetEncoding("Windows-1252");
                Encoding realUTF8 = Encoding.UTF8;
                byte[] realUTF8Contents = Encoding.Convert(wind1252, realUTF8, fileContents);
                fileContentWithoutOriginalEncoding = realUTF8.GetString(realUTF8Contents);
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
			return fileContentWithoutOriginalEncoding;
		}

		private static Encoding GetEncoding(string filename)
		{
			// Read the BOM
			var bom = new byte[4];
			using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				// Reads up to four leading bytes; any bytes not read stay zero, and the file is
				// open only for this read.
				file.Read(bom, 0, 4);
			}

			// Analyze the BOM
			if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76) return Encoding.UTF7;
			if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf) return Encoding.UTF8;
			// The UTF-32LE test must come before the UTF-16LE test, since both begin with the same
			// two bytes and the shorter check would otherwise win. A file with no recognised BOM
			// falls through to Encoding.Default.
			if (bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0 && bom[3] == 0) return Encoding.UTF32; //UTF-32LE
			if (bom[0] == 0xff && bom[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
			if (bom[0] == 0xfe && bom[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
			if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff) return new UTF32Encoding(true, true);  //UTF-32BE

			//The encoding could not be determined
            return Encoding.Default;
		}

        /// <summary>
        /// Returns the matching file in this folder with the latest last write time, skipping any
        /// whose name equals excludeFile, ignoring case; ties keep the first one enumerated.
        /// Returns null when nothing matches or on error. excludeFile is compared with the bare
        /// file name, so a full path there excludes nothing.
        /// </summary>
        public static System.IO.FileInfo GetMostRecentFile(string directoryToSearchIn, string fileNamePrefix, string fileExtension, string excludeFile)
        {
            System.IO.FileInfo lastFileModified = null;
            try
            {
                DirectoryInfo di = new DirectoryInfo(directoryToSearchIn);

                MqEventLog.LogInformation(
                    "Searching in directory:" + di.FullName +
                    ". Name:" + fileNamePrefix + ", Extension:" + fileExtension,
                    MqEventLog.EventLogLevel.Debug);

                foreach (FileInfo logFileFound in di.EnumerateFiles(fileNamePrefix + "*." + fileExtension, SearchOption.TopDirectoryOnly))
                {
                    if (logFileFound.Name.Equals(excludeFile, StringComparison.CurrentCultureIgnoreCase))
                        continue;

                    if (lastFileModified == null)
                    {
                        lastFileModified = logFileFound;
                    }
                    else if (logFileFound.Name.Equals(excludeFile, StringComparison.CurrentCultureIgnoreCase)==false &&
                        logFileFound.LastWriteTime > lastFileModified.LastWriteTime)
                    {
                        lastFileModified = logFileFound;
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return lastFileModified;
        }

        /// <summary>
        /// Blank input returns false without touching the file system; errors are logged and also
        /// return false.
        /// </summary>
        public static bool Exist(string filePath)
        {
            var result = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    result = File.Exists(filePath);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return result;
        }

		[ComVisible(false)]
		public static void CreateTextFileAndOpen(string contents, string fileFullPath)
		{
			try
			{
				// FileMode.Create replaces any existing file at the path. The using block closes
				// the stream before VNProcess.Start is called, so the file is complete by then.
				using (FileStream fs = new FileStream(fileFullPath, FileMode.Create, FileAccess.Write))
				{
					// Normalises line feeds, with or without a return, to the platform newline before encoding.
					contents = contents.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
					byte[] info = new UTF8Encoding(true).GetBytes(contents);

					fs.Write(info, 0, info.Length);
					fs.Flush();
					fs.Close();
				}

				VNProcess.Start("notepad.exe", fileFullPath);
			}
			catch (Exception e)
			{
				MqEventLog.LogError(e);
			}
		}

        public static void RenameFile(string OriginalFile, string newName)
        {
            try
            {
                // File.Move is used, so newName is a path rather than a name, and a bare name
                // moves the file into the current directory. An existing newName makes the move
                // fail, and the error is only logged.
                File.Move(OriginalFile, newName);
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
        }
    }
}
