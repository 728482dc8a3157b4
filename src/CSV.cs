/*
 * Moves tabular data between CSV files and DataTables, and offers small helpers that work on
 * single lines. Both readers first call MqFileUtils.ForceEncoding with the same path as source and
 * target, then read the file as UTF-8. The preferred reader walks header-keyed records from the
 * CoreTechs text reader, while the older one queries the file through the Jet OLE DB text driver.
 * The writer escapes each cell with EscapeValue, and SplitLine is the quote-aware counterpart for
 * splitting one line. Any failure is wrapped, logged and thrown, so callers get an exception
 * rather than a partial result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CoreTechs.Common;
using CoreTechs.Common.Text;
using ADODB;
using System.IO;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SolvoFen {
    [ComVisible(false)]
    public class CSV {
        /// <summary>
        /// Field separator for GetIDsOfRows, EscapeValue and SplitLine; the writer uses its own
        /// literal comma, which has the same value.
        /// </summary>
        const char CSV_DELIM = ',';
        /// <summary>
        /// A single double quote. SplitLine strips one from each end of a quoted field and turns
        /// each doubled pair into one.
        /// </summary>
        const string QUOTE_ESCAPE_DELIMITER = "\"";
        /// <summary>
        /// convert a CSV file to a datatable
        /// </summary>
        public static DataTable CSVFileToDataSet_DoNotUse(string csvFile, bool headerInFirstRow = true) {
            try {
                MqFileUtils.ForceEncoding(csvFile, Encoding.UTF8, csvFile);
                string headerVal = "Yes";
                if (!headerInFirstRow) {
                    headerVal = "No";
                }
                // The Jet text driver treats the folder as the database and the file name as a
                // table, so the path is split in two.
                string path = Path.GetDirectoryName(csvFile);
                string file = Path.GetFileName(csvFile);
                // A closing bracket inside the file name is doubled so it cannot end the bracketed
                // table name early.
                string sSQLCmd = "SELECT * FROM [" + file.Replace("]", "]]") + "]";
                // HDR chooses whether the first line names the columns; CharacterSet 65001 is the
                // UTF-8 code page, matching the encoding forced above.
                OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Extended Properties=\"Text;HDR=" + headerVal + ";CharacterSet=65001\"");
                OleDbCommand cmd = new OleDbCommand(sSQLCmd, conn);
                OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                DataTable dt = new DataTable();
                dt.Locale = CultureInfo.CurrentCulture;//required to avoid: Cannot change CaseSensitive or Locale property. This property is already set to non-default value. look at: http://support.microsoft.com/kb/313862
                da.Fill(dt);
                return dt;
            } catch (Exception ex) {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// convert a CSV file to a datatable
        /// </summary>
        public static DataTable CSVFileToDataSet(string csvFile, bool trimValues, bool headerInFirstRow = true) {
            DataTable dt = new DataTable();
            try {
                MqFileUtils.ForceEncoding(csvFile, Encoding.UTF8, csvFile);
                using (var stream = new StreamReader(csvFile, Encoding.UTF8)) {
                    using (var rowEnum = stream.ReadCsvWithHeader().GetEnumerator()) {
                        // The first MoveNext both checks for data and loads the first record,
                        // whose keys supply the column names. If no record comes back, the table
                        // is returned with no columns at all.
                        if (rowEnum.MoveNext()) {
                            List<string> columns = new List<string>();
                            // Blank header keys are skipped. The untrimmed key is kept for looking
                            // up values in each record, while the trimmed form names the DataTable
                            // column, so a header ' Qty ' is read with ' Qty ' and stored under
                            // 'Qty'. Two headers that trim to the same name make Columns.Add
                            // throw, and that exception is wrapped and rethrown.
                            foreach (var key in rowEnum.Current.Keys) {
                                if (!string.IsNullOrWhiteSpace(key)) {
                                    var c = key.Trim();
                                    dt.Columns.Add(c);
                                    columns.Add(key);
                                }
                            }
                            // A do-while is used because the first record was already loaded by
                            // the MoveNext above and must be processed too.
                            do {
                                var row = dt.NewRow();
                                bool isEmpty = true;
                                foreach (string colName in columns) {
                                    string val = MqCenUtils.IfNull(rowEnum.Current[colName]);
                                    if (trimValues) {
                                        val = val.Trim();
                                    }
                                    row[colName.Trim()] = val;
                                    // A row is kept only when at least one value is non-empty.
                                    // With trimValues a row of spaces counts as empty; without it,
                                    // the spaces keep the row.
                                    if (!string.IsNullOrEmpty(val)) {
                                        isEmpty = false;
                                    }
                                }
                                if (!isEmpty) {
                                    dt.Rows.Add(row);
                                }
                            } while (rowEnum.MoveNext());
                        }
                    }
                }
                MqEventLog.LogInformation("CSV converted to datatable:" + csvFile);
            } catch (Exception ex) {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
            return dt;
        }

        /// <summary>
        /// Writes the table as comma-separated UTF-8 text and returns true on success. Any existing
        /// file at the path is handed to MqFileUtils.Backup and then overwritten, since the writer
        /// does not append. Any failure is thrown rather than returned as false.
        /// </summary>
        public static bool DataTableToCSVFile(DataTable dataTable, string csvFilePath, bool headerInFirstRow = true) {
            try {
                string folderPath = Path.GetDirectoryName(csvFilePath);
                if (!Directory.Exists(folderPath)) {
                    MqEventLog.LogInformation("CSV.DataTableToCSVFile, Creating folder:" + folderPath, MqEventLog.EventLogLevel.Debug);
                    Directory.CreateDirectory(folderPath);
                }
                if (File.Exists(csvFilePath)) {
                    MqFileUtils.Backup(csvFilePath, false);
                }
                StreamWriter sw = new StreamWriter(csvFilePath, false, Encoding.UTF8);
                //headers  
                if (headerInFirstRow) {
                    // Header names pass through EscapeValue just like cells, and a comma is
                    // written only between columns, never after the last one.
                    for (int i = 0; i < dataTable.Columns.Count; i++) {// headers
                        sw.Write(EscapeValue(dataTable.Columns[i].ColumnName));
                        if (i < dataTable.Columns.Count - 1) {
                            sw.Write(",");
                        }
                    }
                    sw.Write(sw.NewLine);
                }
                foreach (DataRow dr in dataTable.Rows) {
                    for (int i = 0; i < dataTable.Columns.Count; i++) {
                        // Cells are read by index, so values follow the same column order as the
                        // header line.
                        string val = EscapeValue(MqCenUtils.IfNull(dr[i]));
                        if (i < dataTable.Columns.Count - 1) {
                            val += ",";
                        }
                        sw.Write(val);
                    }
                    sw.Write(sw.NewLine);
                }
                sw.Close();
                return true;
            } catch (Exception ex) {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Returns the text before the first comma of every line after the first. Splitting ignores
        /// quotes, so a line starting with "a,b",c yields "a with its opening quote kept. A blank
        /// line adds an empty string.
        /// </summary>
        public static List<string> GetIDsOfRows(string csvFile) {
            List<string> vals = new List<string>();
            try {
                MqFileUtils.ForceEncoding(csvFile, Encoding.UTF8, csvFile);
                using (var streamReader = new StreamReader(csvFile)) {
                    // The first line is read and discarded as the header.
                    string header = streamReader.ReadLine();
                    while (!streamReader.EndOfStream) {
                        var line = streamReader.ReadLine().Split(CSV_DELIM);
                        if (line != null && line.Count() > 0) {
                            vals.Add(line[0]);
                        }
                    }
                }
            } catch (Exception ex) {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
            return vals;
        }

        /// <summary>
        /// Wraps a value in quotes via VNString.SurroundQuote only when it contains a comma or a
        /// line break. Any other value, including one that holds quotes, is returned unchanged. A
        /// null value makes Contains throw, and that exception is wrapped and rethrown.
        /// </summary>
        public static string EscapeValue(string valueToPrepare) {
            string val = valueToPrepare;
            try {
                if (val.Contains(CSV_DELIM) || VNString.ContainsNewLine(val)) {
                    val = VNString.SurroundQuote(val);
                }
            } catch (Exception ex) {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
            return val;
        }

        public static string[] SplitLine(string csvLine) {
            // Each match starts at the beginning of the line or at a comma. It then takes either a
            // double-quoted run, in which a doubled quote stays inside the field, or everything up
            // to the next comma.
            Regex csvSplit = new Regex("(?:^|,)(\"(?:[^\"]+|\"\")*\"|[^,]*)", RegexOptions.Compiled);
            List<string> list = new List<string>();
            string curr = null;
            foreach (Match match in csvSplit.Matches(csvLine)) {
                // Trace for a,"b,""c""", : the matches are a, then ,"b,""c""", then a lone comma,
                // giving a, then b,"c", then an empty string. A line that starts with a comma
                // first yields an empty match, so the result begins with an empty field.
                curr = match.Value;
                if (curr.Length > 0) {
                    MqEventLog.LogInformation("val=" + curr);
                    // Removes the comma that began the match. The Length check then leaves a lone
                    // quote as it is rather than unquoting it.
                    curr = curr.TrimStart(CSV_DELIM);
                    if (curr.Length > 1 && curr.StartsWith(QUOTE_ESCAPE_DELIMITER) && curr.EndsWith(QUOTE_ESCAPE_DELIMITER)) {
                        curr = curr.Substring(1, curr.Length - 2).Replace(QUOTE_ESCAPE_DELIMITER + QUOTE_ESCAPE_DELIMITER, QUOTE_ESCAPE_DELIMITER);
                    }
                }
                list.Add(curr);
            }
            return list.ToArray();
        }
    }
}
