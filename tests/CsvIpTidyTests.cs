/*
 * Exercises the CSV reader and writer, the IP range matcher and the HTML tidier by writing inputs
 * and checking the returned values, tables and files. The CSV test reads a file into a DataTable,
 * writes it back and reads it again, so the reader and writer must agree on quoting. The IP test
 * builds one range list from mixed entries and probes the edges of each entry. The HTML test
 * checks the repaired markup by substring.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using SolvoFen;
using Xunit;

namespace SolvoFen.Tests
{
    public class CsvIpTidyTests : HostTest
    {
        [Fact]
        public void CsvFileToDataTableAndBack()
        {
            string folder = NewFolder("csv");
            string csv = Path.Combine(folder, "in.csv");
            // The input has padded headers and values, a quoted comma, an all-empty line, and a
            // quoted field with doubled quotes and a bare newline, written with a byte order mark.
            // The assertions show that the all-empty line is not counted as a row and that the
            // quoted newline stays inside one field.
            File.WriteAllText(csv, "ID, Name ,Note\r\n1, Ann ,\"Smith, Jr.\"\r\n,,\r\n2,Bob,\"said \"\"hi\"\"\nthen left\"\r\n", new UTF8Encoding(true));
            DataTable table = CSV.CSVFileToDataSet(csv, true);
            Assert.Equal(new[] { "ID", "Name", "Note" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Ann", table.Rows[0]["Name"]);
            Assert.Equal("Smith, Jr.", table.Rows[0]["Note"]);
            Assert.Equal("said \"hi\"\nthen left", table.Rows[1]["Note"]);
            // With false, the value keeps its surrounding spaces, but the column is still found
            // under the name Name.
            Assert.Equal(" Ann ", CSV.CSVFileToDataSet(csv, false).Rows[0]["Name"]);

            string output = Path.Combine(folder, "made", "out.csv");
            Assert.True(CSV.DataTableToCSVFile(table, output));
            // Writing the same path twice leaves exactly one backup named after the output, so an
            // existing output is set aside before it is replaced. The missing made folder is
            // created on the first write.
            Assert.True(CSV.DataTableToCSVFile(table, output));
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(output), "out.csv_*.bak"));
            DataTable back = CSV.CSVFileToDataSet(output, false);
            Assert.Equal(2, back.Rows.Count);
            Assert.Equal("Smith, Jr.", back.Rows[0]["Note"]);
            Assert.Equal("2", back.Rows[1]["ID"]);
            // GetIDsOfRows reads raw lines, not parsed records. It skips the header, keeps the
            // empty first field of the all-empty line, and splits at the quoted newline, so the
            // text after it becomes a fourth entry.
            Assert.Equal(new[] { "1", "", "2", "then left\"" }, CSV.GetIDsOfRows(csv));
            Assert.Throws<MqException>(() => CSV.CSVFileToDataSet(Path.Combine(folder, "missing.csv"), true));
        }

        [Fact]
        public void EscapeAndSplitValues()
        {
            // Only values that hold a comma or a newline are quoted, and null is rejected with
            // MqException.
            Assert.Equal("plain", CSV.EscapeValue("plain"));
            Assert.Equal("\"a,b\"", CSV.EscapeValue("a,b"));
            Assert.Equal("\"two\nlines\"", CSV.EscapeValue("two\nlines"));
            Assert.Throws<MqException>(() => CSV.EscapeValue(null));
            Assert.Equal(new[] { "1", "Smith, Jr.", "", "x" }, CSV.SplitLine("1,\"Smith, Jr.\",,x"));
            // A doubled quote inside a quoted field reads back as one quote.
            Assert.Equal(new[] { "\"5\" disk", "x" }, CSV.SplitLine("\"\"\"5\"\" disk\",x"));
        }

        [Fact]
        public void IpRangeFilter()
        {
            // Entries are separated by semicolons with optional spaces. Each entry is a dash span,
            // a CIDR block or a single address. The unparsable entry and the trailing empty entry
            // do not make the constructor fail.
            var range = new IPRange("10.0.0.1-10.0.0.20; 192.168.1.0/24;172.16.5.5;not-a-range;");
            Assert.True(range.IsInRange("10.0.0.1"));
            Assert.True(range.IsInRange("10.0.0.20"));
            Assert.False(range.IsInRange("10.0.0.21"));
            Assert.True(range.IsInRange("192.168.1.255"));
            Assert.False(range.IsInRange("192.168.2.0"));
            Assert.True(range.IsInRange("172.16.5.5"));
            Assert.False(range.IsInRange("172.16.5.6"));
            Assert.False(range.IsInRange("garbage"));
            Assert.False(range.IsInRange("::1"));
            // An IPv6 prefix added after construction matches, though the IPv4 list did not match
            // ::1.
            range.Add("2001:db8::/32");
            Assert.True(range.IsInRange("2001:db8::1"));
            Assert.False(new IPRange("").IsInRange("10.0.0.1"));
        }

        [Fact]
        public void CleanHtml()
        {
            // The input has an unclosed paragraph, a mismatched closing tag and no html or body.
            // The output is expected to gain a doctype and a body, close the paragraphs, close the
            // bold with its own tag and carry no generator text.
            string cleaned = MqHTMLTidy.CleanHTML("<title>T</title><p>one<p>two <b>bold</i>");
            Assert.StartsWith("<!DOCTYPE html>", cleaned);
            Assert.Contains("<body>", cleaned);
            Assert.Contains("<p>one</p>", cleaned);
            Assert.Contains("<b>bold</b>", cleaned);
            Assert.Contains("</html>", cleaned);
            Assert.DoesNotContain("generator", cleaned);
            Assert.Contains("<p>two ", cleaned);
            // The first character after the paragraph tag must be the accented letter itself, not
            // an entity.
            Assert.Equal("é", MqHTMLTidy.CleanHTML("<p>é</p>").Split(new[] { "<p>" }, StringSplitOptions.None)[1].Substring(0, 1));
        }
    }
}
