/*
 * Declares a COM-visible contract with two settable name properties, a DataSet-to-string method, a
 * string encoder and a conversion from XML text to an ADODB Recordset.
 */
using System.Runtime.InteropServices;

namespace SolvoFen
{
    /// <summary>
    /// COM default interface of XML.
    /// </summary>
    [ComVisible(true)]
    public interface IXML
    {
        string RootName { get; set; }
        string RowName { get; set; }
        string Get(System.Data.DataSet ds);
        string Encode(string str);
        ADODB.Recordset XMLStringToRecordset(string XMLRecordset);
    }
}
