/*
 * Saves the body of an ASP.NET request to a named file inside a given directory, creating the
 * directory if needed. When the request carries posted files, the first one is saved; otherwise
 * the raw request stream is used. An existing file of the same name is replaced, and errors are
 * logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;

namespace SolvoFen
{
    public class HTTPFileUpload
    {
        public static void SaveToFile(HttpRequestBase request, string fileName, string directoryPath)
        {
            try
            {
                MqEventLog.LogInformation("Saving uploaded File " + fileName + " to directory " + directoryPath, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
                // The directory is created before the name is checked, so it exists even when the
                // name is rejected.
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                string baseDirectory = Path.GetFullPath(directoryPath);
                if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDirectory += Path.DirectorySeparatorChar;
                }

                // GetFullPath resolves ".." segments, so a name like "..\x.txt" lands outside
                // baseDirectory and is refused. Path.Combine returns fileName unchanged when it is
                // rooted, and the same check refuses that case too unless the path lies inside the
                // directory.
                string target = Path.GetFullPath(Path.Combine(baseDirectory, fileName));
                if (!target.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    MqEventLog.LogWarning("File name " + fileName + " does not resolve to a location inside directory " + directoryPath);
                    return;
                }

                HttpFileCollectionBase files = request.Files;
                Stream inputStream;
                // Only the first posted file is saved; any further files in the request are
                // ignored.
                if (files.Count > 0)
                {
                    HttpPostedFileBase uploadedFile = files[0];
                    inputStream = uploadedFile.InputStream;
                }
                else
                {
                    inputStream = request.InputStream;
                }

                if (inputStream != null)
                {
                    // The target is already known to be inside the directory, so only a file there
                    // can be deleted.
                    if (File.Exists(target))
                    {
                        MqEventLog.LogInformation("Deleting the existing file before saving the new one:" + target, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
                        File.Delete(target);
                    }
                    using (FileStream outputStream = File.Create(target))
                    {
                        inputStream.CopyTo(outputStream);
                        MqEventLog.LogInformation("Size of saved file " + target + " is " + outputStream.Length, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
                        outputStream.Close();
                    }
                    inputStream.Close();
                }
                else
                {
                    MqEventLog.LogInformation("No file uploaded in the request", MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

    }
}
