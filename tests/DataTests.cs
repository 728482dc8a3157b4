/*
 * Covers the data helpers. These include URL and HTML encoding and encryption, DataSet and ADO
 * rowset XML, ADODB field readers and writers, ID generation and data store lookups, and SQL
 * condition text. They also include Scripting.Dictionary formatting and lookups against a host
 * project and session. The database tests share NewDatabase, which opens an ADODB connection on a
 * fresh SQLite file seeded with ids 3 and 7, the second row holding the nulls. The field tests
 * then walk that recordset forward with MoveNext, so their expected values depend on ORDER BY id.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using SolvoFen;
using Xunit;

namespace SolvoFen.Tests
{
    public class DataTests : HostTest
    {
        /// <summary>
        /// The schema declares each column's type, and column c1 carries the display name Full Name
        /// through rs:name, which is the name fields are looked up by after loading. The second row
        /// omits the nullable columns so they read as null.
        /// </summary>
        private const string ADO_XML = @"<xml xmlns:s='uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882' xmlns:dt='uuid:C2F41010-65B3-11d1-A29F-00AA00C14882' xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>
<s:Schema id='RowsetSchema'>
  <s:ElementType name='row' content='eltOnly'>
    <s:AttributeType name='ID' rs:number='1'><s:datatype dt:type='int' dt:maxLength='4'/></s:AttributeType>
    <s:AttributeType name='c1' rs:name='Full Name' rs:number='2' rs:nullable='true'><s:datatype dt:type='string' dt:maxLength='50'/></s:AttributeType>
    <s:AttributeType name='Price' rs:number='3' rs:nullable='true'><s:datatype dt:type='float'/></s:AttributeType>
    <s:AttributeType name='Active' rs:number='4'><s:datatype dt:type='boolean'/></s:AttributeType>
    <s:extends type='rs:rowbase'/>
  </s:ElementType>
</s:Schema>
<rs:data>
  <z:row ID='1' c1='Ann &amp; Co' Price='2.5' Active='True'/>
  <z:row ID='2' Active='False'/>
</rs:data>
</xml>";

        /// <summary>
        /// A real database file with one table, reached through the ADODB connection.
        /// </summary>
        private static ADODB.Connection NewDatabase(out string connectionString)
        {
            // The out parameter hands this string to tests that open more connections or data
            // stores on the same file.
            connectionString = "Data Source=" + Path.Combine(NewFolder("db"), "data.sqlite");
            var connection = new ADODB.Connection();
            connection.Open(connectionString);
            connection.Execute("CREATE TABLE items (id INTEGER, name TEXT, price FLOAT, active BOOLEAN, created DATETIME, note TEXT)");
            connection.Execute("INSERT INTO items VALUES (3, 'Ann', 2.5, 1, '2020-01-02 03:04:05', NULL)");
            // This row's null created value and whole-number price 4 feed the null-date and
            // currency cases in RecordsetFieldHelpers.
            connection.Execute("INSERT INTO items VALUES (7, 'Bob', 4, 0, NULL, 'n')");
            return connection;
        }

        /// <summary>
        /// The dictionary formatters call Row. The expected strings in Dictionaries show them
        /// setting EncodeFields, FieldDelimiter and FormatMask before calling ToString on each
        /// item.
        /// </summary>
        public class Row : MqCenInt.IMqSerializable
        {
            public string Name;
            public int Value;
            public bool EncodeFields { get; set; }
            public string FieldDelimiter { get; set; } = ";";
            public string FormatMask { get; set; } = "";

            public override string ToString()
            {
                // Uri.EscapeDataString turns the space into %20, which gives the a%20b expected in
                // Dictionaries.
                string name = EncodeFields ? Uri.EscapeDataString(Name) : Name;
                return name + FieldDelimiter + Value.ToString(FormatMask);
            }
        }

        [Fact]
        public void StringComponentEncodingAndEncryption()
        {
            // URLEncode writes a space as a plus and the ampersand as %26, and URLDecode reverses
            // both.
            Assert.Equal("a+b%26c", MqCenUtils.URLEncode("a b&c"));
            Assert.Equal("a b&c", MqCenUtils.URLDecode("a+b%26c"));
            Assert.Equal("&lt;a&gt;&amp;", MqCenUtils.HTMLEncode("<a>&"));
            Assert.Equal("'x'", MqCenUtils.SurroundString("x", "'"));
            // A value that is already surrounded is left as it is, unless the third argument is
            // false.
            Assert.Equal("'x'", MqCenUtils.SurroundString("'x'", "'"));
            Assert.Equal("''x''", MqCenUtils.SurroundString("'x'", "'", false));
            Assert.Equal("#2020-01-02#", MqCenUtils.SurroundStringSharp("2020-01-02"));
            // The cipher is not checked against a fixed value. Only that it differs from the input
            // and decrypts back, with a non-ASCII letter included.
            string cipher = MqCenUtils.Encrypt("pass wörd");
            Assert.NotEqual("pass wörd", cipher);
            Assert.Equal("pass wörd", MqCenUtils.Decrypt(cipher));
        }

        [Fact]
        public void DataSetToXml()
        {
            var ds = new DataSet();
            DataTable table = ds.Tables.Add("t");
            table.Columns.Add("First Name");
            table.Columns.Add("Age", typeof(int));
            table.Rows.Add("Ann", 30);
            table.Rows.Add("Bob", 41);
            // RootName becomes the outer element and RowName the element for each row.
            var xml = new XML { RootName = "People", RowName = "Person" };
            string text = xml.Get(ds);
            Assert.StartsWith("<People>", text);
            Assert.Contains("<Person>", text);
            Assert.Contains("<Firstx0020Name>Bob</Firstx0020Name>", text);
            Assert.Contains("<Age>41</Age>", text);
            // Get renames the columns of the passed table in place, so serializing changes the
            // DataSet. The space becomes x0020, the same text Encode returns.
            Assert.Equal("Firstx0020Name", table.Columns[0].ColumnName);
            Assert.Equal("Ax0020B", ((IXML)xml).Encode("A B"));

            var empty = new DataSet();
            empty.Tables.Add("t").Columns.Add("x");
            // A table with no rows, or a null DataSet, gives an empty string rather than an empty
            // root element.
            Assert.Equal("", xml.Get(empty));
            Assert.Equal("", xml.Get(null));
        }

        [Fact]
        public void AdoRecordsetsAsXml()
        {
            var xml = new XML();
            // The reader positions on the first row and types each value from the schema: an int,
            // a string with its entity decoded, a double and a bool.
            ADODB.Recordset rs = xml.XMLStringToRecordset(ADO_XML);
            Assert.Equal(1, rs.Fields["ID"].Value);
            Assert.Equal("Ann & Co", rs.Fields["Full Name"].Value);
            Assert.Equal(2.5, rs.Fields["Price"].Value);
            Assert.Equal(true, rs.Fields["Active"].Value);

            // The written text keeps the display name in rs:name, so reading it again finds the
            // field under the same name.
            string text = xml.RecordsetToXMLString(rs);
            Assert.Contains("rs:name=\"Full Name\"", text);
            ADODB.Recordset again = xml.XMLStringToRecordset(text);
            again.MoveNext();
            Assert.Equal(2, again.Fields["ID"].Value);
            // A nullable column omitted from the row reads as DBNull.Value.
            Assert.Equal(DBNull.Value, again.Fields["Full Name"].Value);
            again.MoveNext();
            // Past the last row, RecordsetToXMLString returns an empty string.
            Assert.Equal("", xml.RecordsetToXMLString(again));

            string file = Path.Combine(NewFolder("adoxml"), "sub", "rows.xml");
            XML.RecordsetToADOXML(rs, file);
            // As with the CSV writer, the second save backs up the first file, and the missing sub
            // folder is created on the first save.
            XML.RecordsetToADOXML(rs, file);
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(file), "rows.xml_*.bak"));
            ADODB.Recordset read = XML.ADOXMLToRecordset(file);
            Assert.Equal(2, read.RecordCount);
            Assert.Equal("Ann & Co", read.Fields["Full Name"].Value);
            read.MoveNext();
            Assert.Equal(false, read.Fields["Active"].Value);
            // Malformed text is reported as MqException. For a missing file only some exception is
            // required.
            Assert.Throws<MqException>(() => xml.XMLStringToRecordset("<not-a-rowset"));
            Assert.ThrowsAny<Exception>(() => XML.ADOXMLToRecordset(file + ".missing"));
        }

        [Fact]
        public void RecordsetFieldHelpers()
        {
            ADODB.Connection connection = NewDatabase(out _);
            ADODB.Recordset rs = connection.Execute("SELECT * FROM items ORDER BY id");
            // Each IfNull reader takes the Field and returns a typed value, or a default when the
            // value is null. For text that default is an empty string.
            Assert.Equal("Ann", MqCenUtils.IfNull(rs.Fields["name"]));
            Assert.Equal(3, MqCenUtils.IfNullL(rs.Fields["id"]));
            Assert.Equal(2.5, MqCenUtils.IfNullDouble(rs.Fields["price"]));
            Assert.Equal(2.5m, MqCenUtils.IfNullCurrency(rs.Fields["price"]));
            Assert.True(MqCenUtils.IfNullBoolean(rs.Fields["active"]));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), MqCenUtils.IfNullDate(rs.Fields["created"]));
            Assert.True(MqCenUtils.IsNullValue(rs.Fields["note"]));
            // A null Field counts as a null value, just as a null in the row does.
            Assert.True(MqCenUtils.IsNullValue((ADODB.Field)null));
            Assert.Equal("", MqCenUtils.IfNull(rs.Fields["note"]));
            // FieldExistsInRec matches names case-insensitively.
            Assert.True(MqCenUtils.FieldExistsInRec(rs, "NAME"));
            Assert.False(MqCenUtils.FieldExistsInRec(rs, "missing"));

            Assert.True(MqCenUtils.SetFieldValue(rs, "name", "Cy"));
            Assert.Equal("Cy", rs.Fields["name"].Value);
            // An unknown field name returns false instead of throwing.
            Assert.False(MqCenUtils.SetFieldValue(rs, "missing", 1));
            Assert.True(MqCenUtils.SetFieldValue_String(rs.Fields["note"], "x"));
            // SetFieldValue_String reports true only when the stored text changes. Writing x again
            // gives false, and writing y gives true.
            Assert.False(MqCenUtils.SetFieldValue_String(rs.Fields["note"], "x"));
            Assert.True(MqCenUtils.SetFieldValue_String(rs.Fields["note"], "y"));
            // A non-text field is refused and keeps its value, which the SQLite provider returns
            // as a long.
            Assert.False(MqCenUtils.SetFieldValue_String(rs.Fields["id"], "9"));
            Assert.Equal(3L, rs.Fields["id"].Value);

            rs.MoveNext();
            // On the second row, the null created date reads as a DateTime of zero ticks, and the
            // whole-number price 4 still reads as decimal 4.
            Assert.Equal(new DateTime(0), MqCenUtils.IfNullDate(rs.Fields["created"]));
            Assert.Equal(4m, MqCenUtils.IfNullCurrency(rs.Fields["price"]));
            // Only a stored double unboxes: the integer id gives 0 here and as currency.
            Assert.Equal(0, MqCenUtils.IfNullDouble(rs.Fields["id"]));
            Assert.Equal(0m, MqCenUtils.IfNullCurrency(rs.Fields["id"]));
            Assert.False(MqCenUtils.IfNullBoolean(rs.Fields["active"]));
            connection.Close();
        }

        [Fact]
        public void NewIdsAndConnections()
        {
            ADODB.Connection connection = NewDatabase(out string connectionString);
            // The new ID is the column maximum plus one: 7 + 1 = 8. With a condition, only
            // matching rows count: 3 + 1 = 4. An empty table gives 1.
            Assert.Equal(8, MqCenUtils.GetNewID(connection, "items", "id"));
            Assert.Equal(4, MqCenUtils.GetNewID(connection, "items", "id", "name = 'Ann'"));
            connection.Execute("DELETE FROM items");
            Assert.Equal(1, MqCenUtils.GetNewID(connection, "items", "id"));

            ADODB.Recordset rs = connection.Execute("SELECT * FROM items");
            // State 0 is the ADO closed state. The State 1 checked below is open.
            MqCenUtils.CloseRecordsetADO(rs);
            Assert.Equal(0, rs.State);
            MqCenUtils.CloseConnection(connection);
            Assert.Equal(0, connection.State);

            // GetDataStore returns the very instance added for a type, and null when no store of
            // that type was added.
            var stores = new MqDBTools404.CMqDataStoreCollection();
            var dat = new MqDBTools404.CMqDataStore(MqDBTools404.cenDataStoreType.cenDat, connectionString);
            stores.Add(dat);
            stores.Add(new MqDBTools404.CMqDataStore(MqDBTools404.cenDataStoreType.cenUsers, "Data Source=" + Path.Combine(NewFolder("db"), "users.sqlite")));
            Assert.Same(dat, MqCenUtils.GetDataStore(stores, MqDBTools404.cenDataStoreType.cenDat));
            Assert.Null(MqCenUtils.GetDataStore(stores, MqDBTools404.cenDataStoreType.cenDef));

            // The items table was emptied above, so a next id of 1 through this new connection
            // shows it reaches the same file.
            ADODB.Connection datConnection = MqCenUtils.GetDatConnection(stores);
            Assert.Equal(1, datConnection.State);
            Assert.Equal(1, MqCenUtils.GetNewID(datConnection, "items", "id"));
            ADODB.Connection users = MqCenUtils.GetUsersConnection(stores);
            users.Execute("CREATE TABLE u (id INTEGER)");
            Assert.Equal(1, MqCenUtils.GetNewID(users, "u", "id"));
            // Without a default store GetDefConnection throws NullReferenceException. Adding one
            // that points at the same file makes the call work.
            Assert.Throws<NullReferenceException>(() => MqCenUtils.GetDefConnection(stores));
            stores.Add(new MqDBTools404.CMqDataStore(MqDBTools404.cenDataStoreType.cenDef, connectionString));
            Assert.Equal(1, MqCenUtils.GetNewID(MqCenUtils.GetDefConnection(stores), "items", "id"));
        }

        [Fact]
        public void SqlConditionText()
        {
            // The type codes follow the ADO DataTypeEnum names given, and jet and sqlServer pick
            // the SQL dialect.
            const int adVarWChar = 202, adInteger = 3, adDBTimeStamp = 135, jet = 1, sqlServer = 2;
            // Text is put in single quotes, and an embedded quote is doubled.
            Assert.Equal("'O''Brien'", MqCenUtils.FormatValue("O'Brien", adVarWChar, sqlServer, false));
            // A numeric type is rewritten as a number, so the trailing zero is dropped.
            Assert.Equal("12.5", MqCenUtils.FormatValue("12.50", adInteger, sqlServer, false));
            Assert.Equal("20230615123456789", MqCenUtils.FormatValue("20230615123456789", 20, sqlServer, false));
            Assert.Equal("1", MqCenUtils.FormatValue("-1", 11, sqlServer, false));
            // Timestamps go in hash signs for jet and in quotes for sqlServer, where a date
            // without a time gets a midnight time part.
            Assert.Equal("#2020-01-02 03:04:05#", MqCenUtils.FormatValue("2020-01-02 03:04:05", adDBTimeStamp, jet, false));
            Assert.Equal("'2020-01-02 00:00:00'", MqCenUtils.FormatValue("2020-01-02", adDBTimeStamp, sqlServer, false));
            // Brackets are added once and not doubled on a column that already has them.
            Assert.Equal("[Name]", MqCenUtils.FormatColumn("Name", adVarWChar, sqlServer));
            Assert.Equal("[Name]", MqCenUtils.FormatColumn("[Name]", adVarWChar, sqlServer));
            Assert.Equal("[Age] >= 18", MqCenUtils.FormatCondition("Age", ">=", "18", adInteger, sqlServer, false));
            // A value that does not parse as a number for a numeric type throws FormatException
            // instead of reaching the condition text.
            Assert.Throws<FormatException>(() => MqCenUtils.FormatValue("1; DROP TABLE x", adInteger, sqlServer, false));
        }

        [Fact]
        public void Dictionaries()
        {
            var dictionary = new Scripting.Dictionary();
            // Keys are the integer Values and items are the Row objects. Add takes both by ref as
            // the COM interface declares.
            foreach (var row in new[] { new Row { Name = "a b", Value = 1 }, new Row { Name = "c", Value = 22 } })
            {
                object key = row.Value;
                object item = row;
                dictionary.Add(ref key, ref item);
            }
            // Each entry is the item's ToString using the given field delimiter and encoding flag,
            // and a record delimiter follows every entry, the last one too. An empty dictionary
            // gives an empty string.
            Assert.Equal("a%20b,1|c,22|", MqCenUtils.Dictionary_ToString(dictionary, "|", ",", true));
            // The old formatter passes the mask, so 1 formatted with 00 becomes 01.
            Assert.Equal("a b/01|c/22|", MqCenUtils.Dictionary_ToString_OLD(dictionary, "|", "/", false, "00"));
            // The key is passed as text and still finds the integer key 22. A key that is absent
            // gives null.
            Assert.Equal("c", ((Row)MqCenUtils.Dictionary_GetItem(dictionary, "22")).Name);
            Assert.Null(MqCenUtils.Dictionary_GetItem(dictionary, "3"));
            // GetObjectFromArray matches on the key, not on a position: 1 finds the item stored
            // under key 1, and with only the text key k it finds nothing.
            Assert.Equal("a b", ((Row)MqCenUtils.GetObjectFromArray((Array)dictionary.Items(), (Array)dictionary.Keys(), 1)).Name);
            Assert.Equal("", MqCenUtils.Dictionary_ToString(new Scripting.Dictionary(), "|", ",", true));

            object repeated = 1;
            object other = new Row();
            // A repeated key is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => dictionary.Add(ref repeated, ref other));

            var textKeys = new Scripting.Dictionary();
            object textKey = "k";
            textKeys.Add(ref textKey, ref other);
            Assert.Equal("", MqCenUtils.Dictionary_ToString_OLD(textKeys, "|", ",", false, ""));
            Assert.Null(MqCenUtils.GetObjectFromArray((Array)textKeys.Items(), (Array)textKeys.Keys(), 1));
        }

        [Fact]
        public void HostApplicationLookups()
        {
            var project = new MqCenX20.CMqProject();
            project.Fields.Add(new MqDBTools404.CMqField { FieldID = 4, Name = "Name", DataViewID = 2, IsMain = false, DataStoreType = MqDBTools404.cenDataStoreType.cenUsers });
            project.Fields.Add(new MqDBTools404.CMqField { FieldID = 9, Name = "Serial", DataViewID = 2, IsMain = true, DataStoreType = MqDBTools404.cenDataStoreType.cenDat });
            // GetFieldID matches the name case-insensitively and returns that field's FieldID. An
            // unknown name gives 0 and a null project gives -1.
            Assert.Equal(9, MqCenUtils.GetFieldID(project, "serial"));
            Assert.Equal(0, MqCenUtils.GetFieldID(project, "missing"));
            Assert.Equal(-1, MqCenUtils.GetFieldID(null, "Name"));

            var session = new MqCenX20.CMqCensusSession();
            // The check turns true only after the SMTP server setting is given a value. A null
            // session throws MqException.
            Assert.False(MqCenUtils.SMTP_ServerHasBeenSet(session));
            var setting = MqCenX20.cenSetting.cenSettingSMTPServer;
            session.SetSettingValue(ref setting, "smtp.local");
            Assert.True(MqCenUtils.SMTP_ServerHasBeenSet(session));
            Assert.Throws<MqException>(() => MqCenUtils.SMTP_ServerHasBeenSet(null));

            // The view's type comes from the field marked IsMain, here field 9 with cenDat. A view
            // with no main field falls back to cenDef and writes a line to the optional log.
            Assert.Equal(MqDBTools404.cenDataStoreType.cenDat, MqFieldColHelper.GetMainDSType_DataView(2, project.Fields));
            var log = new StringBuilder();
            Assert.Equal(MqDBTools404.cenDataStoreType.cenDef, MqFieldColHelper.GetMainDSType_DataView(3, project.Fields, log));
            Assert.Contains("Data view 3: no main field", log.ToString());
        }
    }
}
