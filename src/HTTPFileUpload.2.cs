/*
 * Writes a file received in an ASP.NET request to disk under a given directory, taking the first
 * posted file from request.Files or, when none was posted, the raw request body. The target path
 * is resolved and checked to lie inside the directory before anything is created, and an existing
 * file of the same name is replaced. Every exception is logged rather than thrown, so the caller
 * gets no result either way.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;

namespace SolvoFen
{
    public class HTTPFileUpload
    {
        //for methods with console I/O like upload/download - Server
        public static void SaveToFile(HttpRequestBase request, string fileName, string directoryPath)
        {
            try
            {
                MqEventLog.LogInformation("Saving uploaded File " + fileName + " to directory " + directoryPath, MqEventLog.EventLogLevel.Debug);

                string fullDirectory = System.IO.Path.GetFullPath(directoryPath);
                string saveLocation = System.IO.Path.GetFullPath(System.IO.Path.Combine(fullDirectory, fileName));
                string directoryPrefix = fullDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                if (!saveLocation.StartsWith(directoryPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    MqEventLog.LogInformation("File name " + fileName + " does not resolve to a location inside directory " + directoryPath + ", the file is not saved", MqEventLog.EventLogLevel.Debug);
                    return;
                }

                // Created only after the location check passed, so a rejected name leaves no new
                // directory behind.
                if (!Directory.Exists(directoryPath))
                    Directory.CreateDirectory(directoryPath);
                HttpFileCollectionBase files = request.Files;

                Stream fileStream;

                if (files.Count > 0)
                {
                    // Only the first posted file is saved; any further files in the request are
                    // ignored.
                    HttpPostedFileBase file = files[0];
                    fileStream = file.InputStream;
                }
                else
                {
                    fileStream = request.InputStream;
                }

                if (fileStream != null)
                {
                    if (System.IO.File.Exists(saveLocation))
                    {
                        MqEventLog.LogInformation("Deleting the existing file before saving the new one:" + saveLocation, MqEventLog.EventLogLevel.Debug);
                        System.IO.File.Delete(saveLocation);
                    }

                    using (FileStream createdFile = System.IO.File.Create(saveLocation))
                    {
                        //Copies all the input 
                        fileStream.CopyTo(createdFile);
                        MqEventLog.LogInformation("Size of saved file " + saveLocation + " is " + createdFile.Length, MqEventLog.EventLogLevel.Debug);
                        //Once its done, we close of the file stream
                        createdFile.Close();
                    }

                    //Close the posted file input stream
                    fileStream.Close();
                }
                else
                {
                    MqEventLog.LogInformation("No file uploaded in the request", MqEventLog.EventLogLevel.Debug);
                }

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

    }
}
