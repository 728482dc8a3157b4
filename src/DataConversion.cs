/*
 * Converts compact Zulu-time strings and Unix seconds into DateTime values, logging failures as
 * debug warnings instead of throwing.
 */
using System;
using System.Globalization;

namespace SolvoFen {

    public class DataConversion {
        public static DateTime DateTimeTZuluToDateTime(string dateTZulu) {
            try {
                // The time part has no separators, so "T093000Z" matches but "T09:30:00Z" fails;
                // the quoted Z is matched literally, so no UTC conversion is applied.
                return DateTime.ParseExact(dateTZulu, "yyyy-MM-dd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            }
            catch (Exception ex) {
                MqEventLog.LogWarning(ex + "\nInput date: " + dateTZulu, MqEventLog.EventLogLevel.Debug);
                // On a parse failure, the fallback comes from IfNullDate, given the raw input.
                return MqCenUtils.IfNullDate(dateTZulu);
            }
        }

        public static DateTime TimestampToDate(long unixSeconds) {
            DateTime result = DateTime.MinValue;
            try {
                DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Out-of-range seconds make AddSeconds throw, so MinValue is returned; otherwise
                // the UTC instant is shifted into the machine's local zone.
                result = dtDateTime.AddSeconds(unixSeconds).ToLocalTime();
            }
            catch (Exception ex) {
                MqEventLog.LogWarning(ex + "\nInput ts: " + unixSeconds, MqEventLog.EventLogLevel.Debug);
            }
            return result;
        }
    }
}
