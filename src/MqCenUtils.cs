/*
 * Static helpers that turn database values (ADO fields, DBNull, null, text) into plain strings,
 * integers, doubles, decimals, booleans and dates, returning a default instead of throwing, plus
 * thin wrappers that hand string, ADO, SQL-condition and connection work to external helper
 * objects. Each helper object sits in a private static field and is built on first use by its Init
 * method, so every wrapper calls the matching Init before delegating. Most conversions catch
 * exceptions, log them through MqEventLog and return a default such as "", 0, false, new
 * DateTime(0) or null. The attachment-list and SMTP methods instead log and rethrow a wrapped
 * exception. Scripting.Dictionary contents are read by fetching its Keys and Items arrays and
 * pairing them by position.
 */
using ADODB;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SolvoFen
{

    public class MqCenUtils
    {

        /// <summary>
        /// Text that IfNullDate treats like an empty value: a value whose text equals this marker
        /// is not parsed.
        /// </summary>
        public const string MQ_NULL = "<mqnull>";
        /// <summary>
        /// Built lazily by InitMqStringManipulation and then shared by every string wrapper in the
        /// class.
        /// </summary>
        private static Mqsysutils40.CMqStringManipulation mqStringManipulation;
        private static Mqsysutils40.CMqNumberManipulation mqNumberManipulation;

        /// <summary>
        /// Built lazily by InitMqADOUtilities and shared by CloseRecordsetADO, CloseConnection and
        /// GetNewID.
        /// </summary>
        private static MqDBTools404.CMQADOUtilities mqADOUtilities;

        /// <summary>
        /// Declared as the interface but filled with the CMqSQLWhereHelper implementation by
        /// InitMqSQLWhereHelper.
        /// </summary>
        private static MqCenInt.IMqSQLWhereHelper mqSQLWhereHelper;

        /// <summary>
        /// Creates the helper only while the field is still null, so later calls reuse the same
        /// instance.
        /// </summary>
        private static void InitMqStringManipulation()
        {
            if (mqStringManipulation == null)
            {
                mqStringManipulation = new Mqsysutils40.CMqStringManipulation();
            }
        }

        /// <summary>
        /// Returns the field's value as text. IsNullValue is checked first, so a null field or a
        /// DBNull value gives "" without Value being passed on.
        /// </summary>
        public static string IfNull(Field field)
        {
            string result = string.Empty;
            try
            {
                if (!(IsNullValue(field)))
                {
                    result = IfNull(field.Value);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure while reading the field is logged and the empty default is returned.
                MqEventLog.LogError(ex);
                return result;
            }
        }

        /// <summary>
        /// null, DBNull and values that Convert.ToString rejects all give "". Other values are
        /// formatted with Convert.ToString; for example, the integer 12 gives "12".
        /// </summary>
        public static string IfNull(object value)
        {
            string result = "";
            try
            {
                if (!(value == null))
                {
                    if (!(value == System.DBNull.Value))
                    {
                        try
                        {
                            // This inner catch keeps "" when the conversion throws, so such a
                            // failure does not reach the outer catch and is not logged.
                            result = Convert.ToString(value);
                        }
                        catch
                        {
                            //do nothing, keep default value of ""
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return result;
            }
        }

        /// <summary>
        /// True for null and for any value whose text from IfNull is empty, which includes DBNull.
        /// For example, 0 gives "0" and so returns false.
        /// </summary>
        public static bool IsNullOrEmpty(object val)
        {
            bool isNulloEmpty = false;

            try
            {
                if (val == null)
                {
                    isNulloEmpty = true;
                }
                else
                {
                    string strVal = IfNull(val);
                    isNulloEmpty = string.IsNullOrEmpty(strVal);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return isNulloEmpty;
        }


        /// <summary>
        /// True for a null field or a DBNull value. If reading Value throws, the error is logged
        /// and false is returned, so callers then read Value themselves and hit their own catch.
        /// </summary>
        public static bool IsNullValue(Field field)
        {
            try
            {
                bool blnIsNull = false;

                if (field == null)
                {
                    blnIsNull = true;
                }
                else if (field.Value is System.DBNull)
                {
                    blnIsNull = true;
                }

                return blnIsNull;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Forwards to the shared string helper after making sure it exists; the same two-step
        /// pattern holds for every string wrapper below.
        /// </summary>
        public static string URLEncode(string stringToEncode)
        {
            InitMqStringManipulation();
            return mqStringManipulation.URLEncode(stringToEncode);
        }

        public static string URLDecode(string stringToDecode)
        {
            InitMqStringManipulation();
            return mqStringManipulation.URLDecode(stringToDecode);
        }

        public static string HTMLEncode(string stringToEncode)
        {
            InitMqStringManipulation();
            // The helper takes its argument by ref. Passing the parameter copy means the caller's
            // own variable is never changed.
            return mqStringManipulation.MqHtmlEncode(ref stringToEncode);
        }

        /// <summary>
        /// Delegates straight to VNString.Bracket; no helper field is involved.
        /// </summary>
        public static string BracketString(string stringToBracket)
        {
            return VNString.Bracket(stringToBracket);
        }

        public static string SurroundString(string stringToSurrond, string surroundString, bool skipIfAlready)
        {
            InitMqStringManipulation();
            // Copied into a local because the helper takes the flag by ref, so the caller's bool
            // stays untouched whatever the helper does with it.
            bool skipIfAlready1 = skipIfAlready;
            return mqStringManipulation.SurroundString(stringToSurrond, surroundString, ref skipIfAlready1);
        }

        /// <summary>
        /// The two-argument form always passes true for the helper's skip flag.
        /// </summary>
        public static string SurroundString(string stringToSurrond, string surroundString)
        {
            InitMqStringManipulation();
            bool blnTemp = true;
            return mqStringManipulation.SurroundString(stringToSurrond, surroundString, ref blnTemp);
        }

        /// <summary>
        /// Same as the two-argument form, with "#" as the surrounding text.
        /// </summary>
        public static string SurroundStringSharp(string stringToSurrond)
        {
            InitMqStringManipulation();
            bool blnTemp = true;
            return mqStringManipulation.SurroundString(stringToSurrond, "#", ref blnTemp);
        }

        /// <summary>
        /// Forwards to the string helper's MqEncrypt; the ref goes to the parameter copy, not the
        /// caller's variable.
        /// </summary>
        public static string Encrypt(string stringToEncrypt)
        {
            InitMqStringManipulation();
            return mqStringManipulation.MqEncrypt(ref stringToEncrypt);
        }

        /// <summary>
        /// Forwards to the string helper's MqDecrypt; the ref goes to the parameter copy, not the
        /// caller's variable.
        /// </summary>
        public static string Decrypt(string stringToDecrypt)
        {
            InitMqStringManipulation();
            return mqStringManipulation.MqDecrypt(ref stringToDecrypt);
        }

        /// <summary>
        /// Same lazy pattern as InitMqStringManipulation, for the number helper field.
        /// </summary>
        private static void InitMqNumberManipulation()
        {
            if (mqNumberManipulation == null)
            {
                mqNumberManipulation = new Mqsysutils40.CMqNumberManipulation();
            }
        }

        /// <summary>
        /// Accepts either an ADODB.Field or a raw value and returns it as an Int32. null, DBNull,
        /// "" and text that Int32.TryParse rejects all give 0. For example, "42" gives 42, while
        /// "4.5" and "3000000000" both give 0 because of the decimal point and overflow.
        /// </summary>
        public static Int32 IfNullL(object field)
        {
            int intReturn = 0;

            try
            {
                if (field != null)
                {
                    // Unwraps a field to its Value so the null, DBNull and parse checks below
                    // apply to the stored value rather than to the Field object.
                    if (field is ADODB.Field)
                    {
                        ADODB.Field adoField = (ADODB.Field)field;
                        field = adoField.Value;
                    }
                }

                if (field != null)
                {
                    if (field != System.DBNull.Value)
                    {
                        if (field.ToString() != "")
                        {
                            // TryParse writes 0 into intReturn when it fails, so no separate
                            // fallback assignment is needed.
                            Int32.TryParse(field.ToString(), out intReturn);
                        }
                    }
                }

                return intReturn;
            }
            catch (Exception ex)
            {
                // Appends the input's text to the logged error and logs the current call stack as
                // a warning, so the caller can be traced from the log.
                string strThrowMsg = "";
                if (field != null)
                {
                    strThrowMsg = "\nConverting input:" + field.ToString();
                }
                MqEventLog.LogError(ex + strThrowMsg);
                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                MqEventLog.LogWarning("IfNullL, Stack:" + stackTrace);

                return intReturn;
            }
        }

        private static void InitMqADOUtilities()
        {
            if (mqADOUtilities == null)
            {
                mqADOUtilities = new MqDBTools404.CMQADOUtilities();
            }
        }

        /// <summary>
        /// The ref goes to this method's parameter copy, so the caller's recordset variable is not
        /// reassigned by the helper.
        /// </summary>
        public static void CloseRecordsetADO(Recordset recordSet)
        {
            InitMqADOUtilities();

            mqADOUtilities.CloseRecordsetADO(ref recordSet);
        }

        public static void CloseConnection(Connection connection)
        {
            InitMqADOUtilities();

            mqADOUtilities.CloseConnection(ref connection);
        }

        /// <summary>
        /// Passes an empty where clause to the four-argument overload.
        /// </summary>
        public static Int32 GetNewID(Connection connection, string tableName, string fieldName)
        {
            string strWhereClause = string.Empty;
            return GetNewID(connection, tableName, fieldName, strWhereClause);
        }

        public static Int32 GetNewID(Connection connection, string tableName, string fieldName, string whereClause)
        {
            int intReturnValue = 0;

            InitMqADOUtilities();

            // The new ID is the helper's maximum for the column plus one.
            intReturnValue = mqADOUtilities.GetMaxID(ref connection, ref tableName, ref fieldName, ref whereClause) + 1;

            // Any result of 0 or less is raised to 1. For example, a helper result of 0 gives 1,
            // and a result of -5 gives -4, which is also raised to 1.
            if (intReturnValue <= 0)
            {
                intReturnValue = 1;
            }

            // Logged only at Debug level, recording the table and column the ID was generated for.
            MqEventLog.LogInformation("MqCenUtils.GetNewID, New ID:" + intReturnValue + ", assigned to [" + fieldName + "] in table [" + tableName + "]", MqEventLog.EventLogLevel.Debug);

            return intReturnValue;
        }

        private static void InitMqSQLWhereHelper()
        {
            if (mqSQLWhereHelper == null)
            {
                mqSQLWhereHelper = new MqSQL10.CMqSQLWhereHelper();
            }
        }

        /// <summary>
        /// dataType and executionProviderType are passed through unchanged; their meanings are
        /// defined by the SQL-where helper.
        /// </summary>
        public static string FormatValue(string valueString, Int32 dataType, Int32 executionProviderType, bool choiceFieldsByValue)
        {
            InitMqSQLWhereHelper();

            return mqSQLWhereHelper.FormatValue(valueString, dataType, executionProviderType, choiceFieldsByValue);
        }

        public static string FormatColumn(string sqlColumn, Int32 dataType, Int32 executionProviderType)
        {
            InitMqSQLWhereHelper();

            return mqSQLWhereHelper.FormatColumn(sqlColumn, dataType, executionProviderType);
        }

        /// <summary>
        /// Builds a whole condition in one call, using the same data type and provider arguments as
        /// FormatValue and FormatColumn.
        /// </summary>
        public static string FormatCondition(string sqlColumn, string operatorValue, string valueString, Int32 dataType, Int32 executionProviderType, bool choiceFieldsByValue)
        {
            InitMqSQLWhereHelper();

            return mqSQLWhereHelper.FormatCondition(sqlColumn, operatorValue, valueString, dataType, executionProviderType, choiceFieldsByValue);
        }

        /// <summary>
        /// True exactly when IfNullDouble reports a successful conversion. For example, "abc", null
        /// and DBNull give false, while a boxed int 5 gives true because its text "5" parses.
        /// </summary>
        public static bool IsNumeric(object valueToCheck)
        {
            try
            {
                bool blnIsNumeric;

                MqCenUtils.IfNullDouble(valueToCheck, out blnIsNumeric);

                return blnIsNumeric;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex, MqEventLog.EventLogLevel.Debug);
                return false;
            }
        }

        /// <summary>
        /// Uses an empty format mask, so no item's FormatMask is changed.
        /// </summary>
        public static string Dictionary_ToString(Scripting.Dictionary dictionary, string fieldDelimiter, string childrenFieldDelimiter, bool encodeFields)
        {
            return Dictionary_ToString(dictionary, fieldDelimiter, childrenFieldDelimiter, encodeFields, string.Empty);
        }
        /// <summary>
        /// Walks the keys, unboxes each one to int and finds its item with GetObjectFromArray,
        /// which scans the key array each time. A key that is not a boxed int makes the cast throw,
        /// so the whole call logs and returns "".
        /// </summary>
        public static string Dictionary_ToString_OLD(Scripting.Dictionary dictionary, string fieldDelimiter, string childrenFieldDelimiter, bool encodeFields, string strFormatMask)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                if (dictionary.Count > 0)
                {
                    Array Keys = (Array)dictionary.Keys();
                    for (int i = Keys.GetLowerBound(0); i <= Keys.GetUpperBound(0); i++)
                    {
                        Array Items = (Array)dictionary.Items();
                        MqCenInt.IMqSerializable item = (MqCenInt.IMqSerializable)MqCenUtils.GetObjectFromArray(Items, (Array)dictionary.Keys(), ((int)Keys.GetValue(i)));

                        if (item != null)
                        {
                            item.EncodeFields = encodeFields;
                            item.FieldDelimiter = childrenFieldDelimiter;
                            if (strFormatMask.Length > 0)
                            {
                                item.FormatMask = strFormatMask;
                            }

                            builder.Append(item.ToString());
                            builder.Append(fieldDelimiter);
                        }
                    }
                }
                return builder.ToString();

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Serialises every non-null item in dictionary order. Before each item's ToString, its
        /// EncodeFields and FieldDelimiter are set, and FormatMask too when the mask is not empty.
        /// These settings stay on the items afterwards. Each item is followed by fieldDelimiter;
        /// for example, items giving "a" and "b" with "|" produce "a|b|".
        /// </summary>
        public static string Dictionary_ToString(Scripting.Dictionary dictionary, string fieldDelimiter, string childrenFieldDelimiter, bool encodeFields, string strFormatMask)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                // An empty dictionary skips the loop and yields "". A null mask throws on Length
                // and is caught, so the result is "".
                if (dictionary.Count > 0)
                {
                    var Items = (Array)dictionary.Items();
                    for (int i = Items.GetLowerBound(0); i <= Items.GetUpperBound(0); i++)
                    {
                        // An item that does not implement IMqSerializable makes this cast throw,
                        // so the whole result becomes "" after logging.
                        MqCenInt.IMqSerializable item = (MqCenInt.IMqSerializable)Items.GetValue(i);

                        if (item != null)
                        {
                            item.EncodeFields = encodeFields;
                            item.FieldDelimiter = childrenFieldDelimiter;
                            if (strFormatMask.Length > 0)
                            {
                                item.FormatMask = strFormatMask;
                            }

                            builder.Append(item.ToString());
                            builder.Append(fieldDelimiter);
                        }
                    }
                }
                return builder.ToString();

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the store type's enum value as an int key and pairs the collection's keys with its
        /// items by position. Returns null when no key matches or when anything throws.
        /// </summary>
        public static MqDBTools404.CMqDataStore GetDataStore(MqDBTools404.CMqDataStoreCollection dataStoreCollection, MqDBTools404.cenDataStoreType dataStoreType)
        {
            try
            {
                Array Items = (Array)dataStoreCollection.ItemsArray();

                var Keys = dataStoreCollection.Keys();

                return (MqDBTools404.CMqDataStore)MqCenUtils.GetObjectFromArray(Items, (Array)Keys, (int)dataStoreType);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return null;
            }

        }

        /// <summary>
        /// Uses cenDSEnsureOpenConnection as the connection return mode.
        /// </summary>
        public static ADODB.Connection GetDefConnection(MqDBTools404.CMqDataStoreCollection dataStoreCollection)
        {
            var dsConnection = MqDBTools404.cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
            return GetDefConnection(dataStoreCollection, dsConnection);
        }
        /// <summary>
        /// No catch here: if GetDataStore returns null because no cenDef store exists, the
        /// GetConnection call throws to the caller.
        /// </summary>
        public static ADODB.Connection GetDefConnection(MqDBTools404.CMqDataStoreCollection dataStoreCollection, MqDBTools404.cenDSConnectionReturnEnum dsConnection)
        {
            MqDBTools404.CMqDataStore dataStore = MqCenUtils.GetDataStore(dataStoreCollection, MqDBTools404.cenDataStoreType.cenDef);

            return dataStore.GetConnection(ref dsConnection);
        }

        public static ADODB.Connection GetDatConnection(MqDBTools404.CMqDataStoreCollection dataStoreCollection)
        {
            var dsConnection = MqDBTools404.cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
            return GetDatConnection(dataStoreCollection, dsConnection);
        }
        /// <summary>
        /// Same as GetDefConnection but for the cenDat store, with the same behaviour when the
        /// store is missing.
        /// </summary>
        public static ADODB.Connection GetDatConnection(MqDBTools404.CMqDataStoreCollection dataStoreCollection, MqDBTools404.cenDSConnectionReturnEnum dsConnection)
        {
            MqDBTools404.CMqDataStore dataStore = MqCenUtils.GetDataStore(dataStoreCollection, MqDBTools404.cenDataStoreType.cenDat);

            return dataStore.GetConnection(ref dsConnection);
        }

        /// <summary>
        /// Has only this form and always asks for cenDSEnsureOpenConnection.
        /// </summary>
        public static ADODB.Connection GetUsersConnection(MqDBTools404.CMqDataStoreCollection dataStoreCollection)
        {
            MqDBTools404.CMqDataStore datastore = MqCenUtils.GetDataStore(dataStoreCollection, MqDBTools404.cenDataStoreType.cenUsers);
            MqDBTools404.cenDSConnectionReturnEnum dsConnection = MqDBTools404.cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;

            return datastore.GetConnection(ref dsConnection);
        }

        /// <summary>
        /// Searches the project's fields by name starting from ID 0 and returns whatever
        /// FindNextFieldIDByName gives. Returns -1 only when an exception is caught.
        /// </summary>
        public static int GetFieldID(MqCenX20.CMqProject project, string fieldName)
        {
            try
            {
                string strFieldName = fieldName;
                int intFieldID = 0;

                return project.Fields.FindNextFieldIDByName(ref strFieldName, ref intFieldID);

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return -1;
            }
        }

        /// <summary>
        /// Relies on ADO throwing when Fields is indexed by an unknown name: reading Name forces
        /// the lookup. A miss is logged as Debug information and gives false.
        /// </summary>
        public static bool FieldExistsInRec(Recordset recordset, string fieldName)
        {
            try
            {
                string strFieldName = recordset.Fields[fieldName].Name;
                return true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogInformation(ex + "\n" + "Did not find field:" + fieldName + " in recordset " + recordset.Source, MqEventLog.EventLogLevel.Debug);
                return false;
            }
        }

        /// <summary>
        /// Returns true whenever the field exists, whether or not a write happened. Returns false
        /// when the field is missing or the write throws.
        /// </summary>
        public static bool SetFieldValue(Recordset recordset, string fieldName, object valueToSet)
        {
            try
            {
                if (MqCenUtils.FieldExistsInRec(recordset, fieldName))
                {
                    object objCurVal;
                    bool blnSetValue = true;

                    objCurVal = recordset.Fields[fieldName].Value;

                    if (objCurVal != null)
                    {
                        // Both operands are typed object, so == compares references. The write is
                        // skipped only when the very same instance is already stored; an equal
                        // value held in a separate boxed object is still written.
                        if (objCurVal == valueToSet)
                        {
                            blnSetValue = false;
                        }
                    }

                    if (blnSetValue)
                    {
                        recordset.Fields[fieldName].Value = valueToSet;
                    }
                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when a write happened. For example, a stored "abc" with "abc" gives
        /// false, and with "abd" gives true.
        /// </summary>
        public static bool SetFieldValue_String(ADODB.Field field, string valueToSet)
        {
            try
            {
                // A DBNull field is always written, even when valueToSet is null.
                if (System.Convert.IsDBNull(field.Value))
                {
                    field.Value = valueToSet;
                    return true;
                }

                object objCurVal = field.Value;
                // A stored value that is not a string, such as an int, makes this cast throw,
                // which is logged and gives false.
                string strValue = (string)objCurVal;
                if (strValue != null)
                {
                    if (strValue != valueToSet)
                    {
                        field.Value = valueToSet;
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                return false;

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }
        /// <summary>
        /// Finds the first key whose text equals key using a case-sensitive comparison, and returns
        /// the item at the same position, counted from 0. Returns null when nothing matches, or
        /// after logging when key is null.
        /// </summary>
        public static object Dictionary_GetItem(Scripting.Dictionary dictionary, string key)
        {
            try
            {
                Array Items = (Array)dictionary.Items();
                Array Keys = (Array)dictionary.Keys();
                int i = 0;
                foreach (object objKey in Keys)
                {
                    if (key.Equals(objKey.ToString()))
                    {
                        return Items.GetValue(i);
                    }
                    i++;
                }
                return null;

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return null;
            }
        }
        /// <summary>
        /// Unboxes each key to int while scanning. For example, keys {3, 7} with key 7 return
        /// list's second element. A key that is not a boxed int throws, is logged, and gives null,
        /// as does a missing key.
        /// </summary>
        public static object GetObjectFromArray(Array list, Array keys, int key)
        {
            try
            {
                int i = 0;
                foreach (int intKey in keys)
                {
                    if (intKey == key)
                    {
                        return list.GetValue(i);
                    }
                    i++;
                }
                return null;

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return null;
            }
        }

        public static DateTime IfNullDate(object fieldValue, CultureInfo culture = null)
        {
            // Return the value passed in. If it is dbnull, return the dateTime equivalent of 0

            DateTime result = new DateTime(0);
            // Each later culture is tried only while every earlier attempt has failed.
            bool success = false;

            if ((fieldValue != null) && (fieldValue != System.DBNull.Value))
            {
                if (fieldValue.GetType() == typeof(DateTime))
                {
                    result = (DateTime)fieldValue;
                }
                else
                {
                    string dateString = fieldValue.ToString();

                    if ((dateString != "") && (dateString != MqCenUtils.MQ_NULL))
                    {
                        // The caller's culture comes first, or the current culture when none is
                        // passed. For text whose day and month order is ambiguous, the first
                        // culture that accepts it decides the reading.
                        if (TryParseD(dateString, culture, out result))
                        {
                            success = true;
                        }
                        if (!success)
                        {
                            if (TryParseD(dateString, new CultureInfo("en-US"), out result))
                            {
                                success = true;
                            }
                        }
                        if (!success)
                        {
                            if (TryParseD(dateString, new CultureInfo("en-CA"), out result))
                            {
                                success = true;
                            }
                        }
                        if (!success)
                        {
                            if (TryParseD(dateString, new CultureInfo("en-GB"), out result))
                            {
                                success = true;
                            }
                        }
                        if (!success)
                        {
                            if (TryParseD(dateString, new CultureInfo("fr-CA"), out result))
                            {
                                success = true;
                            }
                        }
                    }
                }

            }
            // When every attempt fails, TryParse has left result at DateTime.MinValue, which has
            // the same ticks as new DateTime(0).
            return result;
        }

        /// <summary>
        /// Uses the current culture when culture is null. Every attempt with an explicit culture is
        /// logged at Debug level, so one date can log up to five messages.
        /// </summary>
        private static bool TryParseD(string dateString, System.IFormatProvider culture, out DateTime result)
        {
            bool bln = false;
            result = DateTime.MinValue;
            try
            {
                if (culture != null)
                {
                    MqEventLog.LogWarning("Trying to resolve the date with culture: " + culture, MqEventLog.EventLogLevel.Debug);
                    bln = DateTime.TryParse(dateString, culture, System.Globalization.DateTimeStyles.None, out result);
                }
                else
                {
                    bln = DateTime.TryParse(dateString, out result);
                }
            }
            catch (Exception ex)
            {

                MqEventLog.LogError(ex + "\n" + "String passed:" + dateString, MqEventLog.EventLogLevel.Debug);
            }
            return bln;
        }
        /// <summary>
        /// Passes the field's value to the object overload without a culture, so the same culture
        /// sequence applies.
        /// </summary>
        public static DateTime IfNullDate(ADODB.Field field)
        {
            DateTime result = new DateTime(0);
            try
            {
                if (!(IsNullValue(field)))
                {
                    result = MqCenUtils.IfNullDate(field.Value);
                }

                return result;

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return result;
            }
        }

        /// <summary>
        /// First unboxes Value as decimal. If that fails, it unboxes Value as double, so a boxed
        /// 12.5 double gives 12.5m. Any other stored type, such as int or string, throws, is
        /// logged, and gives 0.
        /// </summary>
        public static decimal IfNullCurrency(ADODB.Field field)
        {
            decimal result = 0;
            try
            {
                bool blnConvertedToDecimal = false;

                if (!(IsNullValue(field)))
                {
                    try
                    {
                        result = (decimal)field.Value;
                        blnConvertedToDecimal = true;
                    }
                    catch { }

                    if (!blnConvertedToDecimal)
                    {
                        // The double-to-decimal conversion throws for NaN or values beyond
                        // decimal's range, and that is caught by the outer handler.
                        double dblTemp = (double)field.Value;
                        result = (decimal)dblTemp;
                    }
                }
                return result;

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return result;
            }
        }

        /// <summary>
        /// A decimal is returned as is. Other values go through their text with decimal.TryParse
        /// and then double.TryParse. For example, "1E3" fails as a decimal but parses as a double,
        /// giving 1000.
        /// </summary>
        public static decimal IfNullCurrency(object fieldValue)
        {
            decimal result = 0;
            try
            {
                bool boolConvertedToDecimal = false;

                if ((fieldValue != null) && (fieldValue != System.DBNull.Value))
                {
                    if (fieldValue.GetType() == typeof(decimal))
                    {
                        result = (decimal)fieldValue;
                        boolConvertedToDecimal = true;
                    }
                    else
                    {
                        string strVal = fieldValue.ToString();
                        if (!string.IsNullOrEmpty(strVal))
                        {
                            try
                            {
                                if (decimal.TryParse(strVal, out result))
                                {
                                    boolConvertedToDecimal = true;
                                }
                            }
                            catch { }

                            if (!boolConvertedToDecimal)
                            {
                                //cannot convert to decimal
                                if (double.TryParse(strVal, out double dblTemp))
                                {
                                    // Text such as "1E300" parses as a double but overflows this
                                    // cast. The outer catch logs it, and result is still the 0
                                    // left by the failed decimal.TryParse.
                                    result = (decimal)dblTemp;
                                    boolConvertedToDecimal = true;
                                }
                            }
                        }
                    } //not a decimal type, will attempt to convert
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return result;
        }

        /// <summary>
        /// Same conversion, with the success flag dropped.
        /// </summary>
        public static double IfNullDouble(object value)
        {
            bool isNumeric;
            return MqCenUtils.IfNullDouble(value, out isNumeric);
        }

        /// <summary>
        /// null and DBNull give 0 with the flag false. Every other value is parsed from its text,
        /// so a boxed int 5 gives 5.0 and true, while a boolean's "True" gives 0 and false.
        /// </summary>
        public static double IfNullDouble(object value, out bool convertedToDouble)
        {
            double result = 0;
            convertedToDouble = false;

            try
            {

                if ((value != null) && (value != System.DBNull.Value))
                {
                    if (value.GetType() == typeof(double))
                    {
                        result = (double)value;
                        convertedToDouble = true;
                    }

                    // This parse also runs for a value that is already a double, and its outcome
                    // replaces both result and the flag set just above.
                    try
                    {
                        if (double.TryParse(value.ToString(), out result))
                        {
                            convertedToDouble = true;
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return result;
        }

        /// <summary>
        /// Unboxes Value directly as bool, so a field holding, for example, an integer throws, is
        /// logged, and gives false.
        /// </summary>
        public static bool IfNullBoolean(ADODB.Field field)
        {
            bool result = false;

            try
            {
                if (!(IsNullValue(field)))
                {
                    result = (bool)field.Value;
                }
                return result;

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return result;
            }
        }

        /// <summary>
        /// Convert.ToBoolean handles real booleans, numbers (nonzero is true) and the texts
        /// "True"/"False" in any case.
        /// </summary>
        public static bool IfNullBoolean(object value)
        {
            bool result = false;

            try
            {
                if (!(value == null))
                {
                    if (!(value == System.DBNull.Value))
                    {
                        try
                        {
                            result = Convert.ToBoolean(value);
                        }
                        catch
                        {
                            // Text that Convert.ToBoolean rejects is retried as an integer through
                            // IfNullL. For example, "1" gives 1 and so true, while "yes" gives 0
                            // and so false.
                            value = IfNullL(value);
                            result = Convert.ToBoolean(value);
                        }
                    }
                }

                return result;

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return result;
            }
        }

        /// <summary>
        /// Only a value stored as a double is read. Any other type makes the unboxing throw, and 0
        /// is returned without logging, unlike the other overloads.
        /// </summary>
        public static double IfNullDouble(ADODB.Field field)
        {
            double result = 0;

            try
            {
                if (!(IsNullValue(field)))
                {
                    result = (double)field.Value;
                }
                return result;

            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// Keeps the calendar date of dateOnly and the hour, minute and second of timeOnly.
        /// Milliseconds are dropped and the result's Kind is Unspecified.
        /// </summary>
        public static DateTime MergeDateAndTime(DateTime dateOnly, DateTime timeOnly)
        {
            DateTime result;
            result = new DateTime(dateOnly.Year, dateOnly.Month, dateOnly.Day, timeOnly.Hour, timeOnly.Minute, timeOnly.Second);
            return result;
        }

        /// <summary>
        /// Joins the items, skipping null and empty ones. The separator is written when the next
        /// element is visited, after an element has been added, so {"a", null, "b"} with "," gives
        /// "a,b". A null list throws, since there is no catch.
        /// </summary>
        public static string GetSeperatedString(string[] list, string seperator)
        {
            string result = string.Empty;
            bool blnAddedPrevious = false;
            foreach (string item in list)
            {
                if (blnAddedPrevious)
                {
                    result += seperator;
                    blnAddedPrevious = false;
                }

                if (item != null)
                {
                    if (item.Length > 0)
                    {
                        result += item;
                        blnAddedPrevious = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses ';' as the list separator.
        /// </summary>
        public static void ConvertAttachmentList_FullToSimple(string attachments, out string files, out string path)
        {
            MqCenUtils.ConvertAttachmentList_FullToSimple(attachments, out files, out path, ';');
        }
        /// <summary>
        /// For each non-empty entry, an existing file contributes only its name and sets path to
        /// its directory, so path ends as the directory of the last existing file. Entries that do
        /// not exist are kept as written. For example, "dir\x.txt;y.txt" where only x exists gives
        /// files "x.txt;y.txt" and path "dir".
        /// </summary>
        public static void ConvertAttachmentList_FullToSimple(string attachments, out string files, out string path, char seperator)
        {

            try
            {
                files = string.Empty;
                path = string.Empty;

                if (attachments.Length > 0)
                {
                    string[] arrayAttachments = attachments.Split(seperator);
                    for (int i = 0; i < arrayAttachments.Length; i++)
                    {
                        string strAttachment = arrayAttachments[i];

                        if (strAttachment.Length > 0)
                        {
                            MqEventLog.LogInformation("Verifying if attachment file [" + strAttachment + "] exists.", MqEventLog.EventLogLevel.Debug);
                            // The separator depends on the entry's index rather than on whether
                            // anything was added yet, so the output keeps the same number of slots
                            // as the input for non-empty entries.
                            if (i > 0)
                            {
                                files += seperator;
                            }

                            if (File.Exists(strAttachment))
                            {
                                FileInfo info = new FileInfo(strAttachment);
                                files += info.Name;
                                path = info.DirectoryName;
                            }
                            else
                            {
                                files += strAttachment;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // LogError returns the exception it logs, so the wrapped exception is both
                // recorded and rethrown. This includes the NullReferenceException that a null
                // attachments string causes.
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        public static string ConvertAttachmentList_SimpleToFull(string files, string path)
        {
            return MqCenUtils.ConvertAttachmentList_SimpleToFull(files, path, ';');
        }

        /// <summary>
        /// Joins path with each name using Path.Combine. For example, "x.txt;y.txt" with "dir"
        /// gives dir\x.txt and dir\y.txt joined by ';'. A rooted name replaces path, and an empty
        /// name gives path itself.
        /// </summary>
        public static string ConvertAttachmentList_SimpleToFull(string files, string path, char seperator)
        {

            try
            {
                string result = string.Empty;

                if (files.Length > 0)
                {
                    string[] arrayFiles = files.Split(seperator);
                    for (int i = 0; i < arrayFiles.Length; i++)
                    {
                        if (i > 0)
                        {
                            result += seperator;
                        }
                        result += System.IO.Path.Combine(path, arrayFiles[i]);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        public static bool SMTP_ServerHasBeenSet(MqCenX20.IMqCenApp cenApp)
        {

            try
            {
                // The cast works only when cenApp is a CMqCensusSession. Any other implementation
                // throws InvalidCastException, which is wrapped and rethrown.
                MqCenX20.CMqCensusSession censusSession = (MqCenX20.CMqCensusSession)cenApp;
                MqCenX20.cenSetting smtpSetting = (MqCenX20.cenSetting)CenUtilsNETConstants.SETTINGS_SMTP_SERVER;
                string strCurrentSetting = censusSession.GetSettingValue(ref smtpSetting);
                // Any non-empty setting text counts as set. A null setting value throws on Length
                // and is rethrown wrapped.
                if (strCurrentSetting.Length > 0)
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }

        }

        public static string FormatString(string str, string[] args)
        {
            bool percentPresent = false; // will help optimize performances, if false, no need to wast time looking for & replacing '%'
            string result = str;

            //using a reverse for as string argument might include reference to other argument placeholder. Fixes MQ25646.
            for (int i = args.Length - 1; i >= 0; i--)
            {
                // A null argument becomes "", so its placeholder is removed rather than left in
                // place.
                string replacementValue = MqCenUtils.IfNull(args[i]);

                if (replacementValue.IndexOf("%") >= 0)
                {
                    // Hiding percent signs behind a marker means that text inserted here cannot be
                    // taken for a lower-numbered placeholder when that one is replaced later in
                    // the loop.
                    replacementValue = replacementValue.Replace("%", "MqVN9821VarArgPlaceHolder7643");
                    percentPresent = true;
                }

                // Going from the highest index replaces "%10" before "%1", so "%1" never takes the
                // first two characters of "%10". For example, "%1 of %2" with {"50%", "x"} gives
                // "50% of x".
                result = result.Replace("%" + (i + 1), replacementValue);
            }


            //put back the percents in case we found ones we replaced...
            if (percentPresent)
            {
                result = result.Replace("MqVN9821VarArgPlaceHolder7643", "%");
            }

            return result;
        }

    }

    public partial class MqFieldColHelper
    {
        /// <summary>
        /// Passes null as the third argument of the three-argument overload.
        /// </summary>
        public static MqDBTools404.cenDataStoreType GetMainDSType_DataView(int DataViewID, MqDBTools404.CMqFieldCollection FieldCol)
        {
            return GetMainDSType_DataView(DataViewID, FieldCol, null);
        }

    }
}
