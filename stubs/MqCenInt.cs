// Stand-in for MqCenInt, the outside COM type library of the host application's interfaces.
// Only the two interfaces SolvoFen uses.
namespace MqCenInt
{
    public interface IMqSQLWhereHelper
    {
        string FormatValue(string valueString, int dataType, int executionProviderType, bool choiceFieldsByValue);
        string FormatColumn(string sqlColumn, int dataType, int executionProviderType);
        string FormatCondition(string sqlColumn, string operatorValue, string valueString, int dataType, int executionProviderType, bool choiceFieldsByValue);
    }

    /// <summary>
    /// An item that serializes itself to delimited text.
    /// </summary>
    public interface IMqSerializable
    {
        bool EncodeFields { get; set; }
        string FieldDelimiter { get; set; }
        string FormatMask { get; set; }
        string ToString();
    }
}
