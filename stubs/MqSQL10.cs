// Stand-in for MqSQL10, an outside COM library that builds SQL condition text. Columns are
// bracketed; values are formatted by their ADO data type (DataTypeEnum numbers).
using System;
using System.Globalization;

namespace MqSQL10
{
    public class CMqSQLWhereHelper : MqCenInt.IMqSQLWhereHelper
    {
        /// <summary>
        /// executionProviderType of the Jet (Access) provider, which writes dates as #...#.
        /// </summary>
        public const int PROVIDER_JET = 1;

        /// <summary>
        /// Text is quoted with single quotes doubled, numbers (through decimal, so no digit is lost,
        /// and through double past decimal's range) and booleans are written plainly in the invariant culture, and dates as 'yyyy-MM-dd HH:mm:ss' (#...# for Jet). choiceFieldsByValue does not change how a value is written here.
        /// </summary>
        public string FormatValue(string valueString, int dataType, int executionProviderType, bool choiceFieldsByValue)
        {
            switch (dataType)
            {
                case 2: case 3: case 4: case 5: case 6: case 14: case 16: case 17: case 18: case 19: case 20: case 21: case 131:
                    decimal number;
                    if (decimal.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        return number.ToString("G29", CultureInfo.InvariantCulture);
                    }
                    return double.Parse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
                case 11:
                    // As in COM, any value that is not zero or false is true.
                    double flag;
                    return (valueString.Equals("false", StringComparison.OrdinalIgnoreCase) || (double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out flag) && flag == 0)) ? "0" : "1";
                case 7: case 133: case 134: case 135:
                    string date = DateTime.Parse(valueString, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    return executionProviderType == PROVIDER_JET ? "#" + date + "#" : "'" + date + "'";
                default:
                    return "'" + valueString.Replace("'", "''") + "'";
            }
        }

        public string FormatColumn(string sqlColumn, int dataType, int executionProviderType)
        {
            string column = sqlColumn.Trim();
            if (column.StartsWith("[") && column.EndsWith("]"))
            {
                return column;
            }
            return "[" + column.Replace("]", "]]") + "]";
        }

        public string FormatCondition(string sqlColumn, string operatorValue, string valueString, int dataType, int executionProviderType, bool choiceFieldsByValue)
        {
            return FormatColumn(sqlColumn, dataType, executionProviderType) + " " + operatorValue.Trim() + " " + FormatValue(valueString, dataType, executionProviderType, choiceFieldsByValue);
        }
    }
}
