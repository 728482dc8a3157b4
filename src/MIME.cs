/*
 * Chooses a MIME type for a file name by trying the Windows registry first, then a small built-in
 * list of image extensions, and finally application/octet-stream. Each lookup signals "not found"
 * with an empty string. If an exception escapes the registry lookup, GetMimeType logs it and
 * returns an empty string instead of the fallback.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

namespace SolvoFen
{
    public class MIME
    {
        public static string GetMimeType(string filename)
        {
            var result = string.Empty;
            try
            {
                result = GetMimeTypeFromRegistry(filename);
                if (result == "")
                {
                    result = GetWellKnownMimeType(filename);
                }

                if (result == "")
                {
                    result = "application/octet-stream";
                }
                MqEventLog.LogInformation("GetMimeType for " + filename + " returning " + result, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return result;
        }

        private static string GetWellKnownMimeType(string fileName)
        {
            var result = string.Empty;
            try
            {
                var extension = fileName.LastIndexOf('.');
                if (extension != -1)
                {
                    // The text after the last dot is compared case-sensitively, so "photo.JPG"
                    // matches no case here, and a name without a dot returns empty.
                    switch (fileName.Substring(extension + 1))
                    {
                        case "bmp":
                            result = "image/bmp";
                            break;
                        case "gif":
                            result = "image/gif";
                            break;
                        case "jpe":
                        case "jpeg":
                        case "jpg":
                            result = "image/jpeg";
                            break;
                        case "pic":
                        case "pict":
                            result = "image/pict";
                            break;
                        case "png":
                            result = "image/png";
                            break;
                        case "tif":
                        case "tiff":
                            result = "image/tiff";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return result;
        }

        //read out the mime type from the registry
        private static string GetMimeTypeFromRegistry(string fileName)
        {
            string result = "";
            // GetExtension keeps the leading dot, e.g. ".png", which is how extension keys are
            // named under HKEY_CLASSES_ROOT.
            string extension = System.IO.Path.GetExtension(fileName).ToLower();
            using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(extension))
            {
                // A missing key or a key without a Content Type value yields an empty string,
                // which sends GetMimeType on to the built-in list.
                if (regKey != null && regKey.GetValue("Content Type") != null)
                {
                    result = regKey.GetValue("Content Type").ToString();
                }
            }
            return result;
        }
    }
}
