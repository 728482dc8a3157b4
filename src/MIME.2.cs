using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;

namespace SolvoFen
{
    public class MIME
    {
        /// <summary>
        /// To get the media type of the file
        /// </summary>
        /// <param name="filename">Name of the file</param>
        /// <returns></returns>
        public static string GetMimeType(string filename)
        {
            string ret = string.Empty;
            try
            {
                ret = GetMimeTypeFromRegistry(filename);
                // The registry is tried first, so its value for an extension overrides the
                // built-in list below.
                if (ret == "")
                {
                    ret = GetWellKnownMimeType(filename);
                }

                //if we still don't get it then the value is infact undefined.
                //As Quoted by RFC 2045, unknown data depiction in the form of eight bytes is known as "application/octet-stream" type
                if (ret == "")
                {
                    ret = "application/octet-stream";
                }
                MqEventLog.LogInformation("GetMimeType for " + filename + " returning " + ret, MqEventLog.EventLogLevel.Debug);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return ret;
        }


        private static string GetWellKnownMimeType(string fileName)
        {
            string ret = string.Empty;
            try
            {
                int lastDot = fileName.LastIndexOf('.');
                if (lastDot != -1)
                {
                    string ext = fileName.Substring(lastDot + 1);
                    // Matching is case-sensitive, so "PNG" finds no entry here and falls through
                    // to octet-stream.
                    switch (ext)
                    {
                        case "bmp":
                            ret = "image/bmp";
                            break;
                        case "gif":
                            ret = "image/gif";
                            break;
                        case "jpg":
                        case "jpeg":
                        case "jpe":
                            ret = "image/jpeg";
                            break;
                        case "pic":
                        case "pict":
                            ret = "image/pict";
                            break;
                        case "png":
                            ret = "image/png";
                            break;
                        case "tif":
                        case "tiff":
                            ret = "image/tiff";
                            break;
                    }//fin switch
                }//fin if
            }//fin try glogal
            catch(Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return ret;
        }

        private static string GetMimeTypeFromRegistry(string fileName)
        {
            string ret = "";
            //gets the file's extension (ie: .img, .doc, .jpg, etc)
            string ext = Path.GetExtension(fileName).ToLower();
            //Open the registry key correspondig to the file extensión
            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(ext);
            //if the result was OK, then check if have a value for "Content Type"
            if ((registryKey != null) && (registryKey.GetValue("Content Type") != null))
            {
                //get the Media Type from the register
                ret = registryKey.GetValue("Content Type").ToString();
            }
            return ret;
        }
    }
}
