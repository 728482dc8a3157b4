// Stand-in for Microsoft ADO (the ADODB COM library), which is neither on NuGet here nor runnable
// without COM. Only the members SolvoFen calls: a Connection over a real SQLite database
// (Mono.Data.Sqlite), a Recordset held in memory and filled from SQL or from the ADO
// persisted-XML rowset format, and a text Stream.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Mono.Data.Sqlite;

namespace ADODB
{
    public enum ObjectStateEnum { adStateClosed = 0, adStateOpen = 1 }
    public enum ConnectModeEnum { adModeUnknown = 0 }
    public enum StreamOpenOptionsEnum { adOpenStreamUnspecified = -1 }
    public enum StreamWriteEnum { adWriteChar = 0 }
    public enum StreamTypeEnum { adTypeBinary = 1, adTypeText = 2 }
    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenForwardOnly = 0, adOpenKeyset = 1, adOpenDynamic = 2, adOpenStatic = 3 }
    public enum LockTypeEnum { adLockUnspecified = -1, adLockReadOnly = 1, adLockPessimistic = 2, adLockOptimistic = 3, adLockBatchOptimistic = 4 }
    public enum CursorLocationEnum { adUseServer = 2, adUseClient = 3 }
    public enum PersistFormatEnum { adPersistADTG = 0, adPersistXML = 1 }

    /// <summary>
    /// A connection to a SQLite database; the connection string is handed to SQLite as it is.
    /// </summary>
    public class Connection
    {
        private SqliteConnection _connection;

        public string ConnectionString { get; set; } = "";

        public int State
        {
            get { return _connection == null ? (int)ObjectStateEnum.adStateClosed : (int)ObjectStateEnum.adStateOpen; }
        }

        /// <summary>
        /// UserID, Password and Options are ignored here, unlike ADO, which passes the user name
        /// and password to the provider.
        /// </summary>
        public void Open(string ConnectionString = "", string UserID = "", string Password = "", int Options = -1)
        {
            if (!string.IsNullOrEmpty(ConnectionString))
            {
                this.ConnectionString = ConnectionString;
            }
            _connection = new SqliteConnection(this.ConnectionString);
            _connection.Open();
        }

        /// <summary>
        /// Runs the command; a query gives its rows as an open Recordset.
        /// </summary>
        public Recordset Execute(string CommandText)
        {
            var recordset = new RecordsetClass();
            recordset.Open(CommandText, this);
            return recordset;
        }

        public void Close()
        {
            if (_connection == null)
            {
                throw new InvalidOperationException("Operation is not allowed when the object is closed.");
            }
            _connection.Close();
            _connection = null;
        }

        internal SqliteConnection Native
        {
            get
            {
                if (_connection == null)
                {
                    throw new InvalidOperationException("Operation is not allowed when the object is closed.");
                }
                return _connection;
            }
        }
    }

    public class Field
    {
        internal Field(Recordset owner, int index, string name, Type type)
        {
            _owner = owner;
            _index = index;
            Name = name;
            DataType = type;
        }

        private readonly Recordset _owner;
        private readonly int _index;

        public string Name { get; }

        internal Type DataType { get; }

        public object Value
        {
            get { return _owner.CurrentRow()[_index]; }
            // The assignment goes straight into the in-memory row whatever LockType says, unlike
            // ADO, where a read-only recordset rejects it.
            set { _owner.CurrentRow()[_index] = value ?? DBNull.Value; }
        }
    }

    public class Fields : IEnumerable<Field>
    {
        private readonly List<Field> _fields = new List<Field>();

        internal void Add(Field field)
        {
            _fields.Add(field);
        }

        public int Count
        {
            get { return _fields.Count; }
        }

        public Field this[int index]
        {
            get { return _fields[index]; }
        }

        /// <summary>
        /// Names are matched ignoring case; a missing name throws as ADO does.
        /// </summary>
        public Field this[string name]
        {
            get
            {
                foreach (Field field in _fields)
                {
                    if (string.Equals(field.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return field;
                    }
                }
                throw new ArgumentException("Item cannot be found in the collection corresponding to the requested name or ordinal: " + name);
            }
        }

        public IEnumerator<Field> GetEnumerator()
        {
            return _fields.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _fields.GetEnumerator();
        }
    }

    /// <summary>
    /// Rows held in memory, opened from SQL over a Connection or from a Stream holding the ADO
    /// persisted-XML format, and saved in that format.
    /// </summary>
    public class Recordset
    {
        private const string NS_SCHEMA = "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882";
        private const string NS_DATATYPE = "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882";
        private const string NS_ROWSET = "urn:schemas-microsoft-com:rowset";
        private const string NS_ROW = "#RowsetSchema";

        private Fields _fields = new Fields();
        private readonly List<object[]> _rows = new List<object[]>();
        private int _position;
        private bool _open;

        public Fields Fields
        {
            get { return _fields; }
        }

        public string Source { get; private set; } = "";
        public CursorLocationEnum CursorLocation { get; set; } = CursorLocationEnum.adUseServer;
        public CursorTypeEnum CursorType { get; set; } = CursorTypeEnum.adOpenForwardOnly;
        public LockTypeEnum LockType { get; set; } = LockTypeEnum.adLockReadOnly;

        public int State
        {
            get { return _open ? (int)ObjectStateEnum.adStateOpen : (int)ObjectStateEnum.adStateClosed; }
        }

        /// <summary>
        /// A closed recordset gives true here, where ADO raises an error for a closed object.
        /// </summary>
        public bool EOF
        {
            get { return _position >= _rows.Count; }
        }

        /// <summary>
        /// This always gives the real count, where ADO gives -1 when it cannot tell, as with a
        /// forward-only server cursor.
        /// </summary>
        public int RecordCount
        {
            get { return _rows.Count; }
        }

        public void MoveNext()
        {
            if (EOF)
            {
                throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
            }
            _position++;
        }

        internal object[] CurrentRow()
        {
            if (EOF)
            {
                throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
            }
            return _rows[_position];
        }

        /// <summary>
        /// Source is a Stream holding persisted XML, or SQL text run over ActiveConnection.
        /// </summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified, LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
        {
            // Reopening an open recordset just starts over here, where ADO raises an error. The
            // CursorType, LockType and Options arguments are also ignored, while ADO opens with
            // the cursor and lock they ask for.
            Reset();
            if (Source is Stream stream)
            {
                LoadXml(stream.ReadText(-1));
            }
            else if (Source is string sql && ActiveConnection is Connection connection)
            {
                this.Source = sql;
                LoadQuery(sql, connection);
            }
            else
            {
                // A connection string passed as ActiveConnection also ends here, whereas ADO opens
                // a connection from it.
                throw new ArgumentException("Arguments are of the wrong type, are out of acceptable range, or are in conflict with one another.");
            }
            _open = true;
        }

        public void Close()
        {
            if (!_open)
            {
                throw new InvalidOperationException("Operation is not allowed when the object is closed.");
            }
            Reset();
        }

        /// <summary>
        /// Destination is a file path (which must not exist yet) or a Stream, left at position 0.
        /// </summary>
        public void Save(object Destination, PersistFormatEnum PersistFormat = PersistFormatEnum.adPersistADTG)
        {
            // The default adPersistADTG throws here, where ADO writes its binary format.
            if (PersistFormat != PersistFormatEnum.adPersistXML)
            {
                throw new NotSupportedException("Only adPersistXML is supported.");
            }
            string xml = ToXml();
            if (Destination is Stream stream)
            {
                stream.SetText(xml);
            }
            else
            {
                string path = (string)Destination;
                if (File.Exists(path))
                {
                    throw new IOException("File already exists: " + path);
                }
                File.WriteAllText(path, xml, new UTF8Encoding(false));
            }
        }

        private void Reset()
        {
            _fields = new Fields();
            _rows.Clear();
            _position = 0;
            _open = false;
            Source = "";
        }

        private void LoadQuery(string sql, Connection connection)
        {
            using (SqliteCommand command = connection.Native.CreateCommand())
            {
                command.CommandText = sql;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        _fields.Add(new Field(this, i, reader.GetName(i), reader.GetFieldType(i)));
                    }
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        _rows.Add(row);
                    }
                }
            }
        }

        private void LoadXml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", NS_SCHEMA);
            ns.AddNamespace("dt", NS_DATATYPE);
            ns.AddNamespace("rs", NS_ROWSET);
            ns.AddNamespace("z", NS_ROW);

            var attributeNames = new List<string>();
            var dataTypes = new List<string>();
            foreach (XmlElement attributeType in doc.SelectNodes("//s:ElementType[@name='row']/s:AttributeType", ns))
            {
                string attributeName = attributeType.GetAttribute("name");
                string name = attributeType.HasAttribute("name", NS_ROWSET) ? attributeType.GetAttribute("name", NS_ROWSET) : attributeName;
                var datatype = (XmlElement)attributeType.SelectSingleNode("s:datatype", ns);
                string dataType = datatype == null ? "string" : datatype.GetAttribute("type", NS_DATATYPE);
                _fields.Add(new Field(this, attributeNames.Count, name, ToClrType(dataType)));
                attributeNames.Add(attributeName);
                dataTypes.Add(dataType);
            }

            foreach (XmlElement rowElement in doc.SelectNodes("//rs:data/z:row | //rs:data/rs:insert/z:row", ns))
            {
                var row = new object[attributeNames.Count];
                for (int i = 0; i < row.Length; i++)
                {
                    XmlAttribute attribute = rowElement.Attributes[attributeNames[i]];
                    row[i] = attribute == null ? DBNull.Value : FromXmlText(attribute.Value, dataTypes[i]);
                }
                _rows.Add(row);
            }
        }

        private string ToXml()
        {
            var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, Encoding = new UTF8Encoding(false) };
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                writer.WriteStartElement("xml");
                writer.WriteAttributeString("xmlns", "s", null, NS_SCHEMA);
                writer.WriteAttributeString("xmlns", "dt", null, NS_DATATYPE);
                writer.WriteAttributeString("xmlns", "rs", null, NS_ROWSET);
                writer.WriteAttributeString("xmlns", "z", null, NS_ROW);

                var attributeNames = new List<string>();
                writer.WriteStartElement("s", "Schema", NS_SCHEMA);
                writer.WriteAttributeString("id", "RowsetSchema");
                writer.WriteStartElement("s", "ElementType", NS_SCHEMA);
                writer.WriteAttributeString("name", "row");
                writer.WriteAttributeString("content", "eltOnly");
                int number = 1;
                foreach (Field field in _fields)
                {
                    // A name that is not a valid XML name is written as c0, c1... with rs:name.
                    string attributeName = IsXmlName(field.Name) ? field.Name : "c" + (number - 1);
                    attributeNames.Add(attributeName);
                    writer.WriteStartElement("s", "AttributeType", NS_SCHEMA);
                    writer.WriteAttributeString("name", attributeName);
                    if (attributeName != field.Name)
                    {
                        writer.WriteAttributeString("rs", "name", NS_ROWSET, field.Name);
                    }
                    writer.WriteAttributeString("rs", "number", NS_ROWSET, number.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("rs", "nullable", NS_ROWSET, "true");
                    writer.WriteStartElement("s", "datatype", NS_SCHEMA);
                    writer.WriteAttributeString("dt", "type", NS_DATATYPE, ToXmlType(field.DataType));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    number++;
                }
                writer.WriteStartElement("s", "extends", NS_SCHEMA);
                writer.WriteAttributeString("type", "rs:rowbase");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteStartElement("rs", "data", NS_ROWSET);
                foreach (object[] row in _rows)
                {
                    writer.WriteStartElement("z", "row", NS_ROW);
                    for (int i = 0; i < row.Length; i++)
                    {
                        if (row[i] != null && row[i] != DBNull.Value)
                        {
                            writer.WriteAttributeString(attributeNames[i], ToXmlText(row[i]));
                        }
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        private static bool IsXmlName(string name)
        {
            try
            {
                return XmlConvert.VerifyNCName(name) == name;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        private static Type ToClrType(string dataType)
        {
            switch (dataType)
            {
                case "i1": case "i2": case "int": case "ui1": case "ui2": return typeof(int);
                case "i8": case "ui4": case "ui8": return typeof(long);
                case "r4": case "float": case "r8": return typeof(double);
                case "number": case "fixed.14.4": return typeof(decimal);
                case "boolean": return typeof(bool);
                case "dateTime": case "dateTime.iso8601tz": case "date": return typeof(DateTime);
                default: return typeof(string);
            }
        }

        private static string ToXmlType(Type type)
        {
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte)) return "int";
            if (type == typeof(long)) return "i8";
            if (type == typeof(double) || type == typeof(float)) return "float";
            if (type == typeof(decimal)) return "number";
            if (type == typeof(bool)) return "boolean";
            if (type == typeof(DateTime)) return "dateTime";
            return "string";
        }

        private static object FromXmlText(string text, string dataType)
        {
            Type type = ToClrType(dataType);
            if (type == typeof(bool)) return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(string)) return text;
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string ToXmlText(object value)
        {
            if (value is bool b) return b ? "True" : "False";
            if (value is DateTime d) return d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class RecordsetClass : Recordset
    {
    }

    /// <summary>
    /// A text stream: written or loaded whole, read from Position.
    /// </summary>
    public class Stream
    {
        private StringBuilder _text = new StringBuilder();

        /// <summary>
        /// This counts characters, while ADO's Position counts bytes.
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// Type is stored but never acted on: the text methods work whatever Type is, unlike ADO,
        /// where they fail on an adTypeBinary stream.
        /// </summary>
        public StreamTypeEnum Type { get; set; } = StreamTypeEnum.adTypeText;
        public string Charset { get; set; } = "unicode";

        public void Open(object Source, ConnectModeEnum Mode, StreamOpenOptionsEnum Options, string UserName, string Password)
        {
            // Every argument is ignored and an empty stream is opened, where ADO would open the
            // resource that Source names.
            _text = new StringBuilder();
            Position = 0;
        }

        public void WriteText(string Data, StreamWriteEnum Options = StreamWriteEnum.adWriteChar)
        {
            // Everything from Position on is dropped before the text is appended, whereas ADO
            // overwrites from Position and keeps any longer tail until SetEOS is called.
            _text.Remove(Position, _text.Length - Position);
            _text.Append(Data);
            Position = _text.Length;
        }

        /// <summary>
        /// Reads NumChars characters from Position, or all that is left when it is -1.
        /// </summary>
        public string ReadText(int NumChars = -1)
        {
            int count = NumChars < 0 ? _text.Length - Position : Math.Min(NumChars, _text.Length - Position);
            string result = _text.ToString(Position, count);
            Position += count;
            return result;
        }

        public void LoadFromFile(string FileName)
        {
            _text = new StringBuilder(File.ReadAllText(FileName, Encoding.GetEncoding(Charset)));
            Position = 0;
        }

        public void Close()
        {
            _text = new StringBuilder();
            Position = 0;
        }

        internal void SetText(string text)
        {
            _text = new StringBuilder(text);
            Position = 0;
        }
    }

    public class StreamClass : Stream
    {
    }
}
