using System;
using System.Text;

namespace SolvoFen
{
    public partial class MqFieldColHelper
    {
        /// <summary>
        /// The data store type of the first main field of the data view in the collection. A
        /// data view with no main field there gives cenDef, with a warning. When log is given,
        /// what was found is appended to it.
        /// </summary>
        public static MqDBTools404.cenDataStoreType GetMainDSType_DataView(int DataViewID, MqDBTools404.CMqFieldCollection FieldCol, StringBuilder log)
        {
            foreach (MqDBTools404.CMqField field in (Array)FieldCol.ItemsArray())
            {
                if (field.DataViewID == DataViewID && field.IsMain)
                {
                    log?.Append("Data view " + DataViewID + ": main field " + field.Name + " in " + field.DataStoreType + Environment.NewLine);
                    return field.DataStoreType;
                }
            }
            MqEventLog.LogWarning("MqFieldColHelper.GetMainDSType_DataView, no main field for data view " + DataViewID, MqEventLog.EventLogLevel.Debug);
            log?.Append("Data view " + DataViewID + ": no main field" + Environment.NewLine);
            return MqDBTools404.cenDataStoreType.cenDef;
        }
    }
}
