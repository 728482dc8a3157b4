// Stand-in for MqDBTools404, the host application's outside COM library of ADO helpers and data
// stores. Only the members SolvoFen calls, working over the ADODB stand-in and a real database.
using System;
using System.Collections.Generic;
using ADODB;

namespace MqDBTools404
{
    public enum cenDataStoreType
    {
        cenDef = 0,
        cenDat = 1,
        cenUsers = 2
    }

    public enum cenDSConnectionReturnEnum
    {
        cenDSEnsureOpenConnection = 0
    }

    public class CMQADOUtilities
    {
        public void CloseRecordsetADO(ref Recordset recordSet)
        {
            if (recordSet != null && recordSet.State == (int)ObjectStateEnum.adStateOpen)
            {
                recordSet.Close();
            }
            recordSet = null;
        }

        public void CloseConnection(ref Connection connection)
        {
            if (connection != null && connection.State == (int)ObjectStateEnum.adStateOpen)
            {
                connection.Close();
            }
            connection = null;
        }

        /// <summary>
        /// The largest value of the field in the table, limited by the where clause when one is
        /// given; 0 when there is no row.
        /// </summary>
        public int GetMaxID(ref Connection connection, ref string tableName, ref string fieldName, ref string whereClause)
        {
            string sql = "SELECT MAX([" + fieldName + "]) FROM [" + tableName + "]";
            if (!string.IsNullOrEmpty(whereClause))
            {
                sql += " WHERE " + whereClause;
            }
            Recordset recordset = connection.Execute(sql);
            object max = recordset.Fields[0].Value;
            recordset.Close();
            return max == DBNull.Value ? 0 : Convert.ToInt32(max);
        }
    }

    /// <summary>
    /// One of the host's databases, reached through its connection string.
    /// </summary>
    public class CMqDataStore
    {
        private Connection _connection;

        public CMqDataStore(cenDataStoreType dataStoreType, string connectionString)
        {
            DataStoreType = dataStoreType;
            ConnectionString = connectionString;
        }

        public cenDataStoreType DataStoreType { get; }

        public string ConnectionString { get; }

        /// <summary>
        /// The store keeps one connection, opened here when it is not open.
        /// </summary>
        public Connection GetConnection(ref cenDSConnectionReturnEnum dsConnection)
        {
            if (_connection == null)
            {
                _connection = new Connection();
            }
            if (_connection.State != (int)ObjectStateEnum.adStateOpen)
            {
                _connection.Open(ConnectionString);
            }
            return _connection;
        }
    }

    /// <summary>
    /// Data stores keyed by (int)cenDataStoreType.
    /// </summary>
    public class CMqDataStoreCollection
    {
        private readonly List<object> _keys = new List<object>();
        private readonly List<object> _items = new List<object>();

        public void Add(CMqDataStore dataStore)
        {
            _keys.Add((int)dataStore.DataStoreType);
            _items.Add(dataStore);
        }

        public object ItemsArray()
        {
            return _items.ToArray();
        }

        public object Keys()
        {
            return _keys.ToArray();
        }
    }

    /// <summary>
    /// A field of the host's project: which data view it belongs to, and in which data store the
    /// data view's main table lies when it is a main field.
    /// </summary>
    public class CMqField
    {
        public int FieldID { get; set; }
        public string Name { get; set; }
        public int DataViewID { get; set; }
        public bool IsMain { get; set; }
        public cenDataStoreType DataStoreType { get; set; }
    }

    public class CMqFieldCollection
    {
        private readonly List<CMqField> _fields = new List<CMqField>();

        public void Add(CMqField field)
        {
            _fields.Add(field);
        }

        public object ItemsArray()
        {
            return _fields.ToArray();
        }

        /// <summary>
        /// The ID of the first field named fieldName (ignoring case) whose ID is above
        /// startFieldID; 0 when there is none.
        /// </summary>
        public int FindNextFieldIDByName(ref string fieldName, ref int startFieldID)
        {
            foreach (CMqField field in _fields)
            {
                if (field.FieldID > startFieldID && string.Equals(field.Name, fieldName, StringComparison.OrdinalIgnoreCase))
                {
                    return field.FieldID;
                }
            }
            return 0;
        }
    }
}
