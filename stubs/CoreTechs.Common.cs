// Stand-in for the CSV reader of the outside package CoreTechs.Common, which cannot be had here.
// A real CSV parser: quoted values, doubled quotes, and commas and line breaks inside quotes.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CoreTechs.Common
{
    internal static class CsvParser
    {
        /// <summary>
        /// Reads one record, or null at the end of the text.
        /// </summary>
        public static List<string> ReadRecord(TextReader reader)
        {
            if (reader.Peek() < 0)
            {
                return null;
            }
            var values = new List<string>();
            var value = new StringBuilder();
            bool inQuotes = false;
            while (true)
            {
                int c = reader.Read();
                if (c < 0)
                {
                    break;
                }
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (reader.Peek() == '"')
                        {
                            value.Append((char)reader.Read());
                        }
                        else
                        {
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        value.Append((char)c);
                    }
                }
                else if (c == '"')
                {
                    inQuotes = true;
                }
                else if (c == ',')
                {
                    values.Add(value.ToString());
                    value.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && reader.Peek() == '\n')
                    {
                        reader.Read();
                    }
                    break;
                }
                else
                {
                    value.Append((char)c);
                }
            }
            values.Add(value.ToString());
            return values;
        }
    }
}

namespace CoreTechs.Common.Text
{
    public static class CsvExtensions
    {
        /// <summary>
        /// The first record names the columns; each later record comes as a dictionary from those
        /// names to its values, "" where the record is shorter than the header.
        /// </summary>
        public static IEnumerable<Dictionary<string, string>> ReadCsvWithHeader(this TextReader reader)
        {
            List<string> header = CoreTechs.Common.CsvParser.ReadRecord(reader);
            if (header == null)
            {
                yield break;
            }
            List<string> record;
            while ((record = CoreTechs.Common.CsvParser.ReadRecord(reader)) != null)
            {
                var row = new Dictionary<string, string>();
                for (int i = 0; i < header.Count; i++)
                {
                    row[header[i]] = i < record.Count ? record[i] : "";
                }
                yield return row;
            }
        }
    }
}
