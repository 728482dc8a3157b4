/*
 * Converts tabular data between ADO recordsets, ADO.NET DataSets and XML text or files for COM and
 * .NET callers. Get turns the first table of a DataSet into XML after encoding its column names
 * with Encode. The recordset methods load and save ADO's XML persistence format through an
 * ADODB.Stream or a file. XMLADOFileToDataSet loads such a file as a recordset, fills a DataSet
 * table named "data" from it, and decodes every cell using either HTML entities or URL encoding.
 * Failures are logged through MqEventLog; the recordset readers rethrow, while Get returns "".
 */
using System;
using System.Runtime.InteropServices;
using ADODB;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Net;

namespace SolvoFen
{
    [Guid("9FCFAAF7-2941-403c-987F-98D89E8B2370"),
        ComVisible(true),
        ClassInterface(ClassInterfaceType.None),
        ComDefaultInterface(typeof(IXML)),
        ProgId("SolvoFen.XML")]
    public class XML : IXML
    {
        //used for XML
        public string RootName
        {
            get;
            set;
        }

        //used for XML
        public string RowName
        {
            get;
            set;
        }

        #region old methods
        public string Get(System.Data.DataSet ds)
        {
            try
            {
                string sRet = "";

                if (ds != null)
                {
                    // The caller's DataSet is changed in place: its name, the first table's name
                    // and every column name of that table are overwritten.
                    if (!string.IsNullOrEmpty(this.RootName))
                    {
                        ds.DataSetName = this.RootName;
                    }

                    // A DataSet with no tables, or whose first table has no rows, produces "" even
                    // though it may have columns.
                    if (ds.Tables.Count > 0 &&
                        ds.Tables[0].Rows.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(this.RowName))
                        {
                            ds.Tables[0].TableName = this.RowName;
                        }

                        foreach (DataColumn column in ds.Tables[0].Columns)
                        {
                            column.ColumnName = Encode(column.ColumnName);
                        }
                        sRet = ds.GetXml();
                    }
                }

                return sRet;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return "";
            }
        }

        /// <summary>
        /// Explicit interface member so COM callers reach the static Encode through IXML.
        /// </summary>
        string IXML.Encode(string str)
        {
            return Encode(str);
        }
        public static string Encode(string str)
        {
            try
            {
                string strRet = "";

                if (!string.IsNullOrEmpty(str))
                {
                    string strValue = str;

                    for (int iStrCount = 0; iStrCount < strValue.Length; iStrCount++)
                    {
                        char chXMLchar = strValue[iStrCount];
                        // The character's UTF-16 code is used below when it needs escaping.
                        int i = Convert.ToInt32(chXMLchar);

                        if (chXMLchar == '-' ||
                            chXMLchar == '.' ||
                            chXMLchar == '_' ||
                            (chXMLchar >= 'A' && chXMLchar <= 'Z') ||
                            (chXMLchar >= 'a' && chXMLchar <= 'z') ||
                            (chXMLchar >= '0' && chXMLchar <= '9'))
                        {
                            strRet += chXMLchar;
                        }
                        else
                        {
                            // The code is written as uppercase hex padded to four digits, so a
                            // space (32) becomes "x0020" and "Order Id" becomes "Orderx0020Id".
                            string temp = string.Format("{0:X}", i);

                            //add the extra 0 to replace the missing values
                            temp = temp.PadLeft(4, '0');
                            strRet = strRet + "x" + temp;
                        }
                    }
                }
                return strRet;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return str;
            }
        }
        #endregion

        //----------------------------------
        // purpose: turn an XML string into a recordset
        // 
        //----------------------------------
        public ADODB.Recordset XMLStringToRecordset(string XMLRecordset)
        {
            ADODB.Stream stream;
            // The recordset is created outside the try, so a failure while creating it is not
            // wrapped or logged here.
            ADODB.Recordset xrs = new ADODB.RecordsetClass();

            try
            {
                stream = new ADODB.StreamClass();
                stream.Open(System.Reflection.Missing.Value, ADODB.ConnectModeEnum.adModeUnknown, ADODB.StreamOpenOptionsEnum.adOpenStreamUnspecified, null, null);
                try
                {
                    stream.WriteText(XMLRecordset, ADODB.StreamWriteEnum.adWriteChar);
                    stream.Position = 0;
                    // The whole XML text is written to the stream before it is rewound and parsed. The
                    // stream is closed once the recordset's rows are loaded, or when parsing fails.
                    xrs.Open(stream, System.Reflection.Missing.Value, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, 0);
                }
                finally
                {
                    stream.Close();
                }

                return xrs;
            }
            catch (Exception ex)
            {
                // Errors are wrapped with MqException.Wrap, logged and thrown again, so callers
                // always receive an exception on failure.
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        //----------------------------------
        // purpose: To read a recordset serialized as XML and return as ADO Recordset
        // 
        //----------------------------------
        public static ADODB.Recordset ADOXMLToRecordset(string XMLFile)
        {
            try
            {
                string connectionString = string.Empty;

                ADODB.Stream adoStream = new ADODB.StreamClass();
                adoStream.Open(System.Reflection.Missing.Value, ADODB.ConnectModeEnum.adModeUnknown, ADODB.StreamOpenOptionsEnum.adOpenStreamUnspecified, connectionString, string.Empty);

                try
                {
                    //Only has effect when Stream object contains a Recordset. ADO return an error when TypeName is set and objects don't contain a Recordset.
                    adoStream.Type = ADODB.StreamTypeEnum.adTypeText;
                    adoStream.Charset = "us-ascii";

                    adoStream.LoadFromFile(XMLFile);

                    //open recordset using the stream
                    ADODB.Recordset rs = new ADODB.RecordsetClass();
                    // A client-side cursor keeps the rows in the recordset, which is why it stays
                    // usable after the stream is closed in the finally block.
                    rs.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                    rs.CursorType = ADODB.CursorTypeEnum.adOpenDynamic;
                    rs.LockType = ADODB.LockTypeEnum.adLockOptimistic;
                    rs.Open(adoStream, System.Reflection.Missing.Value, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);

                    return rs;
                }
                finally
                {
                    //Closing Stream will not close recordset
                    adoStream.Close();
                    adoStream = null;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex,"Error opening file: " + XMLFile);
                throw ex;
            }
        }

        //---------------------------------------------------
        // purpose: To serialize recordset as XML to the file system using ADO
        // 
        //---------------------------------------------------
        public static void RecordsetToADOXML(ADODB.Recordset recordset, string filePath)
        {
            if (recordset != null)
            {
                string directory = Path.GetDirectoryName(filePath);
                // When the folder is missing it is created; the backup check runs only when the
                // folder already existed, since only then can the file already be there.
                if (!Directory.Exists(directory))
                {
                    //create the directory
                    MqEventLog.LogInformation("XML.RecordsetToADOXML, Creating folder:" + directory, MqEventLog.EventLogLevel.Debug);
                    Directory.CreateDirectory(directory);
                }
                else if (File.Exists(filePath))
                {
                    /*
					 * this is a backup -- the file acutually needs to move to another destination
					 */
                    MqFileUtils.Backup(filePath, false);
                }
                // Writes the recordset in ADO's XML persistence format, which ADOXMLToRecordset
                // can read back.
                recordset.Save(filePath, (ADODB.PersistFormatEnum.adPersistXML));
                MqEventLog.LogInformation("XML.RecordsetToADOXML, Saving to:" + filePath.ToString(), MqEventLog.EventLogLevel.Debug);
            }
        }

        //---------------------------------------------------
        // purpose: To serialize the recordset as an XML "String" -- this can be parsed by MSXML or other engine
        // 
        //---------------------------------------------------
        [ComVisible(false)]
        public string RecordsetToXMLString(ADODB.Recordset recordset)
        {
            string ret = "";

            // A null recordset or one at EOF gives "", so an empty recordset produces no XML at
            // all.
            if (recordset != null && !recordset.EOF)
            {
                ADODB.Stream adoStream = new ADODB.StreamClass();
                recordset.Save(adoStream, ADODB.PersistFormatEnum.adPersistXML);

                ret = adoStream.ReadText(-1);
                adoStream.Close();
            }
            return ret;
        }

        //---------------------------------------------------
        // purpose: To read the file and return a dataset
        // 
        //---------------------------------------------------
        [ComVisible(false)]
        public static DataSet XMLADOFileToDataSet(string XMLFile)
        {
            // Files are decoded as HTML entities unless the caller asks otherwise.
            return XMLADOFileToDataSet(XMLFile, Encoding.XML);
        }

        [ComVisible(false)]
        public static DataSet XMLADOFileToDataSet(string XMLFile, XML.Encoding encoding)
        {
            try
            {
                ADODB.Recordset rs = XML.ADOXMLToRecordset(XMLFile);
                OleDbDataAdapter da = new OleDbDataAdapter();
                DataSet ds = new DataSet();
                // The recordset's rows go into a new table named "data", which is the only table
                // and is therefore read as Tables[0] below.
                da.Fill(ds, rs, "data");

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    foreach (DataColumn cl in dr.Table.Columns)
                    {
                        if (dr.IsNull(cl))
                            continue;
                        switch (encoding)
                        {
                            // Every cell is decoded according to the encoding the file was written
                            // with. Null cells stay null.
                            case XML.Encoding.URI:
                                dr[cl] = MqCenUtils.URLDecode(MqCenUtils.IfNull(dr[cl]));
                                break;
                            default:
                                // HtmlDecode turns entities such as "&amp;" back into "&".
                                dr[cl] = WebUtility.HtmlDecode(MqCenUtils.IfNull(dr[cl]));
                                break;
                        }
                    }
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        //ENUM
        [ComVisible(false)]
        public enum Encoding
        {
            XML = 1,
            URI = 2
        }
    }
}
