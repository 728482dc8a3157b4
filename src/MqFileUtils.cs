/*
 * Copies, moves, renames, backs up and deletes files and folders, and most of its methods catch
 * exceptions and write them to MqEventLog rather than throwing them to the caller. The instance
 * copy path runs from a ConditionallyCopyFolder overload into the recursive
 * ConditionallyCopyFolderPrivate. That method walks the source tree and hands each file to
 * ConditionallyCopyOneFile for the overwrite test and then to CopyOneFile for the copy. Every step
 * of one call appends to a single StringBuilder log, and every step can set the shared
 * _cancelOperation flag when ContinueOnErrors is off. The static helpers build timestamped names
 * from VALID_DATE_FORMAT for backups, temp files and move collisions, and the reverse mode of
 * TmpFile strips exactly the suffix that GetPostfix adds. ForceEncoding reads the byte order mark
 * to choose how to decode a file before rewriting it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace SolvoFen
{
    /// <summary>
    /// COM clients reach the copy methods through IMqFileUtils and AutoDispatch, while members
    /// marked ComVisible(false) are for .NET callers only. Each instance has its own cancel flag,
    /// which all of its copy steps share.
    /// </summary>
    [Guid("5CCD80B3-297F-4334-B99B-E985D0C3D3D0")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    public class MqFileUtils : IMqFileUtils
    {
        /// <summary>
        /// These extensions are appended after the timestamp by GetPostfix, so a name such as
        /// report.xml becomes report.xml_ plus the stamp plus .bak, and the original full name
        /// stays intact in front.
        /// </summary>
        public const string BACKUP_EXTENSION = "bak";
        public const string TEMP_EXTENSION = "tmp";
        public const string ERROR_EXTENSION = "err";
        /// <summary>
        /// This timestamp format is used for every generated name; it puts dots and underscores
        /// where colons and spaces would otherwise go, since Windows file names can't hold colons.
        /// The regex in ReverseTempName matches exactly this shape, so changing the format also
        /// means changing that regex.
        /// </summary>
        public const string VALID_DATE_FORMAT = "yyyy-MM-dd_HH.mm.ss";
        //----------------------------------------
        public MqFileUtils()
        {
            MqEventLog.LogInformation("Creating MqFileUtils instance", MqEventLog.EventLogLevel.ClassInit);
        }
        //----------------------------------------
        bool _cancelOperation = false;
        //----------------------------------------
        [ComVisible(false)]
        public class FileUtilsParams
        {
            /// <summary>
            /// By default an existing target is left untouched and the file is logged as FILTERED.
            /// </summary>
            public copyCondition CopyConditions = copyCondition.dontOverwrite;
            /// <summary>
            /// When this is false, the first error caught in any copy step sets _cancelOperation,
            /// and each copy loop stops before its next entry. When it is true, errors are logged,
            /// the result turns false and the walk carries on.
            /// </summary>
            public bool ContinueOnErrors = true;
            public bool OverwriteReadOnlyFiles = true;
        }
        //----------------------------------------
        public string Log
        {
            get { return ""; }
        }
        //----------------------------------------
        public bool ConditionallyCopyFolder(string source, string destination)
        {
            bool res = false;
            // Each call gets its own log, and every level of the recursive copy appends SUCCESS,
            // FILTERED and ERROR lines to it. The whole text is posted as one Debug event only
            // after the walk finishes.
            StringBuilder log = new StringBuilder();
            FileUtilsParams fuParams = new FileUtilsParams();
            fuParams.CopyConditions = copyCondition.dontOverwrite;

            res = ConditionallyCopyFolderPrivate(source, destination, fuParams, log);
            MqEventLog.LogInformation(log.ToString(), MqEventLog.EventLogLevel.Debug);
            return res;
        }
        //------------------------------------------------
        public bool ConditionallyCopyFolder(string source, string destination, copyCondition condition)
        {
            // This follows the same flow as the two-argument overload, but uses the caller's
            // overwrite rule instead of dontOverwrite.
            bool res = false;
            StringBuilder log = new StringBuilder();
            FileUtilsParams fuParams = new FileUtilsParams();
            fuParams.CopyConditions = condition;

            res = ConditionallyCopyFolderPrivate(source, destination, fuParams, log);
            MqEventLog.LogInformation(log.ToString(), MqEventLog.EventLogLevel.Debug);
            return res;
        }
        //------------------------------------------------
        public bool ConditionallyCopyFolder(string source, string destination, copyCondition condition, copyOptions options)
        {
            return ConditionallyCopyFolder(source, destination, condition);
        }
        //------------------------------------------------
        private bool ConditionallyCopyFolderPrivate(string source, string destination, FileUtilsParams fuParams, StringBuilder log)
        {
            // ok decides whether the entries are walked at all, and res is the value returned. A
            // missing source or a failed directory creation clears both, but a single failed file
            // clears only res, so the remaining entries are still copied.
            bool res = true;
            bool ok = true;
            try
            {
                MqEventLog.LogInformation("ConditionallyCopyFolderPrivate" + Environment.NewLine + "Source: " + source + Environment.NewLine + "Destination: " + destination + Environment.NewLine + "Condition: " + fuParams.CopyConditions.ToString(), MqEventLog.EventLogLevel.Debug);

                // Get info about the source and destination.
                DirectoryInfo sourceInfo = new DirectoryInfo(source);
                DirectoryInfo destinationInfo = new DirectoryInfo(destination);

                if (!sourceInfo.Exists)
                {
                    log.Append("ERROR: source does not exists. Source: " + source + Environment.NewLine);
                    res = false;
                    ok = false;
                }

                // If target folder doesn't exist create it
                if (!destinationInfo.Exists)
                {
                    // Directory.CreateDirectory also creates any missing parent folders, so the
                    // destination can be nested several levels below folders that don't exist yet.
                    if (!CreateDirectory(destination, fuParams, log))
                    {
                        res = false;
                        ok = false;
                    }
                }

                if (ok)
                {
                    // Get the file system infos of the source folder
                    // this will also include directories
                    FileSystemInfo[] filesOrFolders = sourceInfo.GetFileSystemInfos();

                    // loop all of the files and folders in the source directory
                    foreach (FileSystemInfo fileItem in filesOrFolders)
                    {
                        // The flag is checked before each entry at every recursion level. After a
                        // cancel, each enclosing loop also breaks at its next entry instead of
                        // finishing its folder.
                        if (_cancelOperation)
                        {
                            res = false;
                            break;
                        }

                        // The Directory attribute is tested rather than the runtime type. The
                        // entry's Name is combined onto both source and destination, so a
                        // subfolder keeps its name at the target.
                        if ((fileItem.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            // If it is a directory call this method recursively.
                            ConditionallyCopyFolderPrivate(Path.Combine(source, fileItem.Name),
                                                           Path.Combine(destination, fileItem.Name), fuParams, log);
                        }
                        else
                        {
                            // This is a file so, copy it if conditions are meet
                            if (ConditionallyCopyOneFile(fileItem, Path.Combine(destination, fileItem.Name), fuParams, log) == false)
                            {
                                res = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here, for example from GetFileSystemInfos on a folder that can't be
                // listed, ends the walk of this folder only. The caller's loop moves on to its
                // next entry unless the cancel flag has been set.
                MqEventLog.LogError(ex);
                res = false;
                log.AppendLine("ERROR: Exception: " + ex.Message);
                if (!fuParams.ContinueOnErrors)
                    _cancelOperation = true;
            }
            return res;
        }
        //------------------------------------------------
        private bool CreateDirectory(string destination, FileUtilsParams fuParams, StringBuilder log)
        {
            bool res = true;
            try
            {
                // This creates every missing folder along the path and does not fail if the folder
                // already exists.
                System.IO.Directory.CreateDirectory(destination);
                log.AppendLine("SUCCESS: Created directory " + destination);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                res = false;
                log.AppendLine("ERROR: Creating directory " + destination + Environment.NewLine + "Exception: " + ex.Message);
                if (!fuParams.ContinueOnErrors)
                    _cancelOperation = true;
            }
            return res;
        }
        //------------------------------------------------
        private bool ConditionallyCopyOneFile(FileSystemInfo sourceFile, string targetFileFullName, FileUtilsParams fuParams, StringBuilder log)
        {
            bool res = true;
            // Proceed collects the filters below: any filter that fails clears it, and the copy
            // runs only if it is still true. res stays true for a filtered file, so a skipped file
            // doesn't count as a failure.
            bool Proceed = true;

            try
            {
                // Only an existing target is tested against the overwrite rule; a missing target
                // is copied unless a folder already has its name.
                if (System.IO.File.Exists(targetFileFullName))
                {
                    if (fuParams.CopyConditions == copyCondition.dontOverwrite)
                    {
                        Proceed = false;
                        log.AppendLine("FILTERED: Target exists " + targetFileFullName);
                    }
                    else
                    {
                        // The time tests compare UTC last write times. For
                        // overwriteTargetIfTargetOlder, a source written at 10:00 with a target
                        // written at 09:00 is copied, while a target written at 10:00 or later is
                        // filtered. Any condition other than dontOverwrite and the three time
                        // rules copies over every existing target.
                        FileInfo targetFile = new FileInfo(targetFileFullName);
                        if (fuParams.CopyConditions == copyCondition.overwriteTargetIfDifferent &&
                            targetFile.LastWriteTimeUtc == sourceFile.LastWriteTimeUtc)
                        {
                            Proceed = false;
                            log.AppendLine("FILTERED: Files have same last write time " + sourceFile.FullName);
                        }
                        // overwriteTargetIfTargetNewer copies only when the target is strictly
                        // newer than the source, which puts the source version back over it. Equal
                        // times are filtered.
                        if (fuParams.CopyConditions == copyCondition.overwriteTargetIfTargetNewer &&
                             targetFile.LastWriteTimeUtc <= sourceFile.LastWriteTimeUtc)
                        {
                            Proceed = false;
                            log.AppendLine("FILTERED: Target is not newer " + sourceFile.FullName);
                        }
                        if (fuParams.CopyConditions == copyCondition.overwriteTargetIfTargetOlder &&
                             targetFile.LastWriteTimeUtc >= sourceFile.LastWriteTimeUtc)
                        {
                            Proceed = false;
                            log.AppendLine("FILTERED: Target is not older " + sourceFile.FullName);
                        }
                        if (Proceed &&
                            ((targetFile.Attributes & FileAttributes.ReadOnly) > 0))
                        {
                            // File.Copy with overwrite throws UnauthorizedAccessException on a
                            // read-only target, so the flag is cleared first. It is cleared only
                            // after every filter has passed, so skipped targets keep their
                            // attributes.
                            targetFile.Attributes = targetFile.Attributes & ~FileAttributes.ReadOnly;
                        }
                    }
                }
                else
                {
                    // File.Exists returns false for a folder, so this branch catches a folder that
                    // already has the target file's name, which File.Copy could not overwrite.
                    if (System.IO.Directory.Exists(targetFileFullName))
                    {
                        Proceed = false;
                        log.AppendLine("ERROR: Target exist and is a directory " + sourceFile.FullName);
                    }
                }

                // CopyOneFile catches its own exceptions, so a failed copy shows up here as a
                // false return, not as an exception.
                if (Proceed &&
                    CopyOneFile(sourceFile.FullName, targetFileFullName, fuParams, log) == false)
                {
                    res = false;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                res = false;
                log.AppendLine("ERROR: copying file " + sourceFile.FullName + " to " + targetFileFullName + Environment.NewLine + "Exception: " + ex.Message);
                if (!fuParams.ContinueOnErrors)
                    _cancelOperation = true;
            }
            return res;
        }
        //----------------------------------------
        private bool CopyOneFile(string sourceFileFullName, string targetFileFullName, FileUtilsParams fuParams, StringBuilder log)
        {
            bool res = false;
            // File.Copy is called with overwrite on, because ConditionallyCopyOneFile has already
            // decided whether an existing target may be replaced.
            try
            {
                // Copy the file.
                System.IO.File.Copy(sourceFileFullName, targetFileFullName, true);
                res = true;
                log.AppendLine("SUCCESS: Copied " + sourceFileFullName);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                res = false;
                log.AppendLine("ERROR: copying file " + sourceFileFullName + " to " + targetFileFullName + Environment.NewLine + "Exception: " + ex.Message);
                if (!fuParams.ContinueOnErrors)
                    _cancelOperation = true;
            }
            return res;
        }
        //----------------------------------------
        /// <summary>
        /// Renames the specified file by appending a timestamped backup extension
        /// </summary>
        /// <param name="fileToBackup">File to backup</param>
        [ComVisibleAttribute(false)]
        public static void Backup( string fileToBackup, bool moveToBackupFolder = false)
        {
            try
            {
                // The file is first renamed in place, so report.xml becomes report.xml_ plus the
                // timestamp plus .bak in the same folder. An exception from either move is logged
                // and swallowed, and the caller gets no return value to check.
                string backup = fileToBackup + GetBackupPostfix();
                File.Move(fileToBackup, backup);

                if (moveToBackupFolder)
                {
                    // The renamed file is moved there under the same backup name only when a
                    // non-blank folder comes back; otherwise it stays in its original folder.
                    string backupFolder = BRAVOVIOInstallationPaths.BackupFolder();
                    if (!string.IsNullOrWhiteSpace(backupFolder))
                    {
                        File.Move(backup, Path.Combine(backupFolder, Path.GetFileName(backup)));
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }
        //----------------------------------------
        /// <summary>
        /// Adds the timestamp with the specified Date Format
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static string AddDateTimeBeforeExtension(string filePath)
        {
            // A blank path is returned unchanged. Otherwise the timestamp goes between the name
            // and the extension, so out\data.csv becomes out\data_ plus the stamp plus .csv,
            // unlike GetPostfix, which appends after the full name. Two calls within the same
            // second give the same result.
            string res = filePath;
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                // GetDirectoryName returns null for a root path, and the fallback keeps
                // Path.Combine from throwing.
                string path = Path.GetDirectoryName(filePath) ?? string.Empty;
                string filename = Path.GetFileNameWithoutExtension(filePath);
                string extension = Path.GetExtension(filePath);
                string sTimestamp = DateTime.Now.ToString(VALID_DATE_FORMAT);
                string sFile = string.Format("{0}_{1}{2}", filename, sTimestamp, extension);

                res = Path.Combine(path, sFile);
            }

            return res;

        }
        //----------------------------------------
        /// <summary>
        /// Backups the given list of Files by appending the timestamp with specified date format
        /// </summary>
        /// <param name="tobeCleared"></param>
        /// <returns></returns>
        public static bool Backup( List<string> tobeCleared)
        {
            // A null list throws inside the try, so the method returns false. Backup(string)
            // catches its own errors, so true means only that every entry was attempted, not that
            // each rename succeeded.
            bool res = false;

            try
            {
                if (tobeCleared.Count > 0)
                {
                    foreach (string sTemp in tobeCleared)
                    {
                        Backup(sTemp);
                    }
                }

                res = true;

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return res;
        }
        //------------------------------------------------
        private static string GetPostfix(string extension)
        {
            // For the extension tmp this gives an underscore, the timestamp and .tmp. The leading
            // underscore and the dot are what the regex in ReverseTempName expects.
            return "_" + DateTime.Now.ToString(VALID_DATE_FORMAT) + "." + extension;
        }
        //------------------------------------------------
        private static string GetBackupPostfix()
        {
            return GetPostfix(BACKUP_EXTENSION);
        }
        //------------------------------------------------
        private static string GetTempPostfix()
        {
            return GetPostfix(TEMP_EXTENSION);
        }
        //------------------------------------------------
        /// <summary>
        /// Move Files from one folder to another by searching the extension
        /// </summary>
        public static void MoveFiles(string srcFolder, string tgtFolder, string searchPattern, SearchOption searchOption)
        {
            // Passing null turns off folder skipping, so the whole search follows searchOption.
            MoveFiles(srcFolder, tgtFolder, searchPattern, searchOption, null);
        }
        //------------------------------------------------
        /// <summary>
        /// Move Files from one folder to another by searching the extension
        /// </summary>
        public static void MoveFiles(string srcFolder, string tgtFolder, string searchPattern, SearchOption searchOption, List<string> rootFoldersToSkip)
        {
            try
            {
                string[] filesToMove;

                // Skipping applies only to a recursive search. Top-level files are moved first,
                // and then each immediate subfolder is either skipped or searched recursively on
                // its own. The skip entries are compared, ignoring case, with the full paths
                // returned by Directory.GetDirectories, so they must be given in that form.
                if (rootFoldersToSkip != null && searchOption == SearchOption.AllDirectories)
                {
                    // get all sub folders except those in rootFoldersToKip list
                    filesToMove = Directory.GetFiles(srcFolder, searchPattern, SearchOption.TopDirectoryOnly);
                    MoveFiles(filesToMove, srcFolder, tgtFolder);

                    string[] allDirs = Directory.GetDirectories(srcFolder);
                    foreach (var dir in allDirs)
                    {
                        if (rootFoldersToSkip.Exists(x => x.Equals(dir, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            MqEventLog.LogInformation("Skipping moving files from " + dir, MqEventLog.EventLogLevel.Debug);
                        }
                        else
                        {
                            filesToMove = Directory.GetFiles(dir, searchPattern, SearchOption.AllDirectories);

                            // A subfolder's target is made by replacing srcFolder inside its path
                            // with tgtFolder. string.Replace is case-sensitive and replaces every
                            // occurrence, so srcFolder must match the path prefix exactly as
                            // GetDirectories returns it.
                            MqEventLog.LogInformation("Moving files from " + dir + " to " + dir.Replace(srcFolder, tgtFolder), MqEventLog.EventLogLevel.Debug);

                            MoveFiles(filesToMove, dir, dir.Replace(srcFolder, tgtFolder));
                        }
                    }
                }
                else
                {
                    // A single GetFiles call gathers all matches before any file is moved.
                    filesToMove = Directory.GetFiles(srcFolder, searchPattern, searchOption);
                    MoveFiles(filesToMove, srcFolder, tgtFolder);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }
        //------------------------------------------------
        /// <summary>
        /// Get a list of files of a give set of extensions and moves those to specific 
        /// source folder to destination folder as specific in their local path
        /// </summary>
        /// <param name="filesToMove"></param>
        private static void MoveFiles(string[] filesToMove, string srcFolder, string tgtFolder)
        {
            // origFile and newFile are declared outside the loop so the catch can name the file
            // that failed. The try wraps the whole loop, so the first failing move ends the batch
            // and the later files stay where they are.
            string origFile = "";
            string newFile = "";
            try
            {
                for (int index = 0; index < filesToMove.Length; index++)
                {
                    origFile = filesToMove[index];
                    // With srcFolder in and tgtFolder out, the file in\a\x.txt maps to
                    // out\a\x.txt. The target folder is created first because File.Move does not
                    // create folders.
                    newFile = origFile.Replace(srcFolder, tgtFolder);
                    MqEventLog.LogInformation("MoveFiles - Moving " + origFile + " to " + newFile, MqEventLog.EventLogLevel.NormalMed);

                    string folder = Path.GetDirectoryName(newFile);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    // Verify if file exists in target folder
                    if (File.Exists(newFile))
                    {
                        newFile = AddDateTimeBeforeExtension(newFile);
                    }

                    File.Move(origFile, newFile);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(string.Format("Failed moving {0} to {1}=={2}", origFile, newFile, ex));
            }
        }
        //------------------------------------------------
        /// <summary>
        /// Delete Files of a given extension from Specific folder (local path)
        /// </summary>
        /// <param name="folder">Folder of files to be deleted</param>
        /// <param name="searchPattern">Files extension to be deleted</param>
        public static void DeleteFiles(string folder, string searchPattern, SearchOption searchOption)
        {
            try
            {
                // Only the empty string is screened out before the search. The folder must exist,
                // or GetFiles throws and the exception is logged with the folder and pattern.
                if (folder != string.Empty)
                {
                    foreach (string sFile in Directory.GetFiles(folder, searchPattern, searchOption))
                    {
                        MqEventLog.LogInformation("DeleteFiles - Deleting " + sFile, MqEventLog.EventLogLevel.NormalMed);
                        // Resetting the attributes to Normal clears ReadOnly, which would
                        // otherwise make File.Delete throw. The try surrounds the whole loop, so
                        // the first failure ends all later deletions.
                        File.SetAttributes(sFile, FileAttributes.Normal);
                        File.Delete(sFile);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex, String.Format("Folder:{0}, Search Patter:{1}", folder, searchPattern));
            }
        }
        //------------------------------------------------
        /// <summary>
        /// Delete Files of a given extension from Specific folder (local path)
        /// </summary>
        /// <param name="folder">Folder of files to be deleted</param>
        /// <param name="fileNames">Array of patterns to be deleted</param>
        public static void DeleteFiles(string folder, string[] fileNames, SearchOption searchOption)
        {

            try
            {
                // Each pattern runs its own search of the folder, so a file matched by two
                // patterns is deleted by the first search and not found by the second. One
                // exception also ends all remaining patterns.
                if (!String.IsNullOrEmpty(folder))
                {
                    foreach (string fName in fileNames)
                    {
                        string[] sTemp = Directory.GetFiles(folder, fName, searchOption);
                        foreach (string sFile in sTemp)
                        {
                            MqEventLog.LogInformation("DeleteFiles - Deleting " + sFile, MqEventLog.EventLogLevel.NormalMed);
                            File.Delete(sFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }
        //--------------------------------------
        /// <summary>
        /// Deletes a directory (and subdirs)
        /// </summary>
        /// <param name="path"></param>
        public static void DeleteFolder( string path)
        {

            try
            {
                // A blank path does nothing. The recursive delete removes all subfolders and
                // files, and a missing folder is reported on the console instead of the event log.
                if (!string.IsNullOrWhiteSpace(path))
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                    else
                    {
                        Console.WriteLine($@"Folder not found: {path}");
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }
        //------------------------------------------------
        /// <summary>
        /// Backups Files of a given extension from Specific folder (local path)
        /// </summary>
        /// <param name="srcFolder">Folder of files to be backup</param>
        /// <param name="searchPattern">Files extension to be backup</param>
        public static void BackupFiles(string srcFolder, string searchPattern, SearchOption searchOption)
        {
            try
            {
                // GetFiles builds the full list before any rename, so the .bak files created
                // during the loop are not matched again in this call. Each Backup catches its own
                // errors, so one failure doesn't stop the rest.
                foreach (string sFile in Directory.GetFiles(srcFolder, searchPattern, searchOption))
                {
                    MqEventLog.LogInformation("BackupFiles - Backing up " + sFile, MqEventLog.EventLogLevel.NormalMed);
                    Backup(sFile);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }
        //------------------------------------------------        
        /// <summary>
        /// Gets back Valid filename by replacing invalid characters to _
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>Replaced characters with _</returns>
        public static string GetValidFileName(string filename)
        {
            String invalidChars;
            string validFilename = string.Empty;
            // Twelve characters are each replaced by one underscore, so the length doesn't change:
            // a:b?.txt becomes a_b_.txt. A null filename throws NullReferenceException at
            // filename.Length, because nothing here catches it.
            char[] invalidCharacterSet = {'\\', '/', ':', '*', '?', '\"', '>', '<', '|', '&',
                                     ';', '\''};


            for (int i = 0; i < filename.Length; i++)
            {
                invalidChars = filename[i].ToString();

                if (invalidChars.IndexOfAny(invalidCharacterSet) >= 0)
                {
                    validFilename = validFilename + "_";
                    continue;
                }
                else
                {
                    validFilename = validFilename + invalidChars;
                }

            }

            return validFilename;
        }
        //------------------------------------------------
        /// <summary>
        /// If a file exists in the director by name given, it will rename it by 
        /// appending (#), for e.g. File.pdf is there rename will be File (2).pdf
        /// </summary>
        /// <param name="fullFileName">File Name</param>
        /// <returns>Corrected File Name</returns>
        public static string GetUniqueFileName(string fullFileName)
        {
            // The candidate is built without its extension so that the counter goes before it. If
            // docs\File.pdf exists, docs\File (2).pdf is tried, then (3), until no file has that
            // name. Only File.Exists is checked, so a folder with the candidate name doesn't count
            // as taken.
            string dirName = Path.GetDirectoryName(fullFileName);
            string fileNameOnly = Path.GetFileNameWithoutExtension(fullFileName);
            string fullFilePath = Path.Combine(dirName, fileNameOnly);
            string extension = Path.GetExtension(fullFileName);

            string newFileFullPath = fullFilePath;
            int iCounter = 2;

            while (File.Exists( newFileFullPath + extension))
            {
                newFileFullPath = fullFilePath + " (" + iCounter + ")";
                iCounter += 1;
            }

            return newFileFullPath + extension;
        }
        //----------------------------------------
        /// <summary>
        /// Appends "_" with a timestamp and the temp extension to the current file, 
        /// or removes them again when reverse is set
        /// </summary>
        /// <param name="fileToProcess">File name to be Moved/Checkout</param>
        /// <param name="reverse"></param>
        /// <returns>Moved File Name</returns>
        public static string TmpFile( string fileToProcess, bool reverse = false)
        {
            // Forward mode appends the underscore, the timestamp and .tmp to the full name, so
            // in.xml becomes in.xml_ plus the stamp plus .tmp, and reverse mode strips that suffix
            // again. A blank input returns an empty string without touching the disk.
            string res = string.Empty;
            if (!string.IsNullOrWhiteSpace(fileToProcess))
            {
                try
                {
                    if (reverse)
                    {
                        res = ReverseTempName(fileToProcess);
                    }
                    else
                    {
                        res = fileToProcess + GetTempPostfix();
                    }

                    MqEventLog.LogInformationDebug("Going to process:" + fileToProcess + " new name:" + res);

                    // res is set before the rename, so it is returned even when File.Move throws.
                    // In reverse mode a name without the temp suffix gives an empty target, the
                    // move throws, and the empty string comes back.
                    File.Move(fileToProcess, res);

                }
                catch (Exception exc)
                {
                    MqEventLog.LogError(exc);
                }
            }
            else
            {
                MqEventLog.LogError("No File to process, return empty");

            }

            return res;
        }
        //------------------------------------------------
        private static string ReverseTempName( string fileToProcess)
        {
            string sRes = string.Empty;
            try
            {
                if (!string.IsNullOrWhiteSpace(fileToProcess))
                {
                    // The regex removes only a trailing suffix made of an underscore, the date, an
                    // underscore, the dotted time and .tmp. A name that ends in tmp without that
                    // suffix comes back unchanged, and a name that doesn't end in tmp comes back
                    // empty.
                    if (fileToProcess.EndsWith(TEMP_EXTENSION))
                    {
                        sRes = Regex.Replace(fileToProcess, @"_\d{4}-\d{2}-\d{2}_\d{2}\.\d{2}\.\d{2}\.tmp$", "");
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return sRes;
        }
        //-----------------------------------------------
        /// <summary>
        /// Delete Older files from the given folder when it holds more than the maximum number of files
        /// </summary>
        /// <param name="folderToDeleteFilesIn">Folder containing files to delete</param>
        /// <param name="maxDaysOlderToDelete">Delete how many days older than today</param>
        [ComVisibleAttribute(false)]
        public static void DeleteOlderFiles(string folderToDeleteFilesIn, string fileNamePrefixToDelete, string fileExtensionToDelete, int maxDaysOlderToDelete, int maxFilesPerFolder)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(folderToDeleteFilesIn);
            DeleteOlderFiles(directoryInfo, fileNamePrefixToDelete, fileExtensionToDelete, maxDaysOlderToDelete, maxFilesPerFolder);
        }
        //-----------------------------------------------
        /// <summary>
        /// Delete Older files from the given folder when it holds more than the maximum number of files
        /// </summary>
        /// <param name="folderToDeleteFilesIn">Folder containing files to delete</param>
        /// <param name="maxDaysOlderToDelete">Delete how many days older than today</param>
        [ComVisibleAttribute(false)]
        public static void DeleteOlderFiles(DirectoryInfo folderToDeleteFilesIn, string fileNamePrefixToDelete, string fileExtensionToDelete, int maxDaysOlderToDelete, int maxFilesPerFolder)
        {

            try
            {
                // A zero for either limit selects the default, 90 days or 10000 files. A negative
                // day count puts the first cutoff after today, so no pass runs.
                if (maxDaysOlderToDelete == 0)
                    maxDaysOlderToDelete = 90;
                if (maxFilesPerFolder == 0)
                    maxFilesPerFolder = 10000;

                MqEventLog.LogInformation("Preparing folder:" + folderToDeleteFilesIn.FullName
                    + ". Max days:" + maxDaysOlderToDelete + ", Max Files:" + maxFilesPerFolder, MqEventLog.EventLogLevel.NormalMin);
                bool bDeleteFileRightNow = true;

                bool bMoreThanMaxFilesPerFolder = false;
                int iCountFilesToDelete = 0;
                // This first pass only counts the prefix*.extension matches in the top folder.
                // Nothing is deleted unless the count exceeds maxFilesPerFolder.
                foreach (FileInfo fiFile in folderToDeleteFilesIn.EnumerateFiles(fileNamePrefixToDelete + "*." + fileExtensionToDelete, SearchOption.TopDirectoryOnly))
                {
                    iCountFilesToDelete++;
                    if (iCountFilesToDelete > maxFilesPerFolder)
                        bMoreThanMaxFilesPerFolder = true;
                }
                // The cutoff starts maxDaysOlderToDelete days back and moves forward one day per
                // pass until it reaches today, so older files go first, a day at a time. Each pass
                // deletes files created before the cutoff while the number left, the first count
                // minus the deletions so far, is still above the limit. With 5 files and a limit
                // of 3, two files are deleted, since 5 and 4 exceed 3 but 3 does not.
                DateTime dtIterator = DateTime.Now.AddDays(-maxDaysOlderToDelete);
                int iDeleteCount = 0;
                while (dtIterator < DateTime.Today && bMoreThanMaxFilesPerFolder == true)
                {
                    int iCountFiles = 0;
                    int iMaxNumFilesToDelete = 0;
                    foreach (FileInfo fiFile in folderToDeleteFilesIn.EnumerateFiles(fileNamePrefixToDelete + "*." + fileExtensionToDelete, SearchOption.TopDirectoryOnly))
                    {
                        iCountFiles++;
                        iMaxNumFilesToDelete = iCountFilesToDelete - iDeleteCount;
                        // Age is judged by CreationTime, not by LastWriteTime. The last cutoff is
                        // yesterday at the current time of day, so files created after that are
                        // never deleted here.
                        if (fiFile.CreationTime < dtIterator && iMaxNumFilesToDelete > maxFilesPerFolder)
                        {
                            // Only the first 19 files enumerated in each pass get their own log
                            // line.
                            if (iCountFiles < 20)
                                MqEventLog.LogInformation("Deleting file:" + fiFile.FullName + "\nFiles processed:" + iCountFiles + "\nChecking date:" + dtIterator, MqEventLog.EventLogLevel.Debug);

                            if (bDeleteFileRightNow == true)
                            {
                                fiFile.Delete();
                                iDeleteCount++;
                            }
                        }
                    }

                    MqEventLog.LogInformation("Finished checking files older than date:" + dtIterator + "\nFiles processed:" + iCountFiles, MqEventLog.EventLogLevel.Debug);

                    dtIterator = dtIterator.AddDays(1);
                }
            }
            catch ( Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }
        //-------------------------------------
        /// <summary>
        /// Rewrites a given file with the specific encoding,
        /// depending on the encoding detected from its byte order mark
        /// </summary>
        /// <param name="srcFile">File path to convert</param>
        /// <param name="tgtEncoding">Target Encoding, normally UNicode</param>
        /// <param name="tgtFile">Path for final product</param>
        /// <returns></returns>
        public static bool ForceEncoding( string srcFile, Encoding tgtEncoding, string tgtFile)
        {
            bool res = false;
            try
            {
                string content = "";
                byte[] originalContent = File.ReadAllBytes(srcFile);
                // GetEncoding opens the file again just to read its first four bytes. The whole
                // file is already in memory at this point, so tgtFile may be the same path as
                // srcFile.
                Encoding fileEncoding = GetEncoding(srcFile);
                // Only three cases produce text: UTF-16LE with its 2-byte mark skipped, UTF-8 with
                // its 3-byte mark skipped, and files without a mark read as Windows-1252. Every
                // other detected encoding leaves content empty, so the method returns false
                // without writing.
                switch (fileEncoding.EncodingName)
                {
                    case "Unicode":
                        content = System.Text.Encoding.Unicode.GetString(originalContent, 2, originalContent.Length - 2);
                        break;
                    case "Unicode (UTF-8)":
                        content = System.Text.Encoding.UTF8.GetString(originalContent, 3, originalContent.Length - 3);
                        break;
                    case "Western European (Windows)":
                        content = Convert12525(originalContent);
                        break;
                    default:
                        break;
                }

                // An empty result also covers a file that holds only its byte order mark, so such
                // a file is not written either.
                if (!String.IsNullOrEmpty(content))
                {
                    File.WriteAllText(tgtFile, content, tgtEncoding);
                    res = true;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return res;
        }
        //-------------------------------------
        private static string Convert12525( byte[] fileContents)
        {
            string res = string.Empty;
            try
            {
                // The bytes are converted to UTF-8 and decoded again, which gives the same string
                // as a direct Windows-1252 decode. Any failure returns an empty string, which
                // ForceEncoding treats as nothing to write.
                Encoding fromEncoding = Encoding.GetEncoding("Windows-1252");
                Encoding toEncoding = Encoding.UTF8;
                byte[] toEncodingBytes = Encoding.Convert(fromEncoding, toEncoding, fileContents);
                res = toEncoding.GetString(toEncodingBytes);
            }
            catch( Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return res;
        }
        //----------------------------------------
        /// <summary>
        /// Detects the encoding of a file from its byte order mark
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static Encoding GetEncoding(string filename)
        {
            // Read the BOM
            var bom = new byte[4];
            // A file shorter than four bytes leaves the unread BOM bytes at zero. An empty file
            // falls through to the ANSI fallback.
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                file.Read(bom, 0, 4);
            }

            // Analyze the BOM
            if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76) return Encoding.UTF7;
            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf) return Encoding.UTF8;
            // UTF-32LE starts with the same FF FE bytes as UTF-16LE, so this test has to come
            // before the UTF-16LE check.
            if (bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0 && bom[3] == 0) return Encoding.UTF32; //UTF-32LE
            if (bom[0] == 0xff && bom[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
            if (bom[0] == 0xfe && bom[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
            if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff) return new UTF32Encoding(true, true);  //UTF-32BE
            // No BOM: read as the Windows ANSI code page that ForceEncoding converts from, also
            // where Encoding.Default is UTF-8.
            return Encoding.GetEncoding("Windows-1252");      // ANSI
        }
        //-----------------------------------------------
        /// <summary>
        /// Gets the FileInfo of the last written file on the given directory
        /// </summary>
        /// <param name="directoryToSearchIn"></param>
        /// <param name="fileNamePrefix"></param>
        /// <param name="fileExtension"></param>
        /// <returns></returns>
        public static FileInfo GetMostRecentFile(string directoryToSearchIn, string fileNamePrefix, string fileExtension, string excludeFile)
        {
            FileInfo fiMax = null;
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(directoryToSearchIn);
                MqEventLog.LogInformation("Searching in directory:" + directoryInfo.FullName + ". Name:" + fileNamePrefix + ", Extension:" + fileExtension, MqEventLog.EventLogLevel.Debug);
                // excludeFile is compared with the file name alone, ignoring case, and a null
                // excludeFile excludes nothing. When two files have the same LastWriteTime, the
                // one enumerated first is kept. Null comes back when nothing matches or when an
                // error is logged.
                foreach (FileInfo fi in directoryInfo.EnumerateFiles(fileNamePrefix + "*." + fileExtension, SearchOption.TopDirectoryOnly))
                {
                    if (fi.Name.Equals(excludeFile, StringComparison.CurrentCultureIgnoreCase))
                        continue;

                    if (fiMax == null)
                    {
                        fiMax = fi;
                    }
                    else
                    {
                        if ( !fi.Name.Equals(excludeFile, StringComparison.CurrentCultureIgnoreCase) &&
                            fi.LastWriteTime > fiMax.LastWriteTime)
                        {
                            fiMax = fi;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return fiMax;
        }

       
        //----------------------------------------
        public static bool Exist(string filePath)
        {
            bool res = false;
            try
            {
                // A blank path returns false without calling the file system.
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    res = File.Exists(filePath);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return res;
        }
        //----------------------------------------
        [ComVisibleAttribute(false)]
        public static void CreateTextFileAndOpen(string contents, string fileFullPath)
        {

            try
            {
                // FileMode.Create truncates any existing file at that path.
                using (FileStream stream = new FileStream(fileFullPath, FileMode.Create, FileAccess.Write))
                {
                    // "\n" and "\r\n" line ends both become the platform newline.
                    contents = contents.Replace("\r\n", "\n").Replace("\n", System.Environment.NewLine);

                    Byte[] contentsBytes = new UTF8Encoding(true).GetBytes(contents);
                    stream.Write(contentsBytes, 0, contentsBytes.Length);
                    stream.Flush();
                    stream.Close();
                }

                // This runs only after the using block has flushed and closed the stream, so the
                // whole file is on disk when notepad.exe and the path are passed to
                // VNProcess.Start. A failure here is logged, and the written file stays.
                VNProcess.Start("notepad.exe", fileFullPath);                
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }
        //---------------------------------------
        public static void RenameFile( string OriginalFile, string newName)
        {
            try
            {
                // newName must be a full target path, not just a new file name; a relative name is
                // resolved against the current directory. An existing target makes the move throw,
                // and that exception is logged.
                System.IO.File.Move(OriginalFile, newName);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

        }
    }
}
