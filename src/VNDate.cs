/*
 * Converts between DateTime values and a few text and numeric forms, logging conversion failures
 * at debug level.
 */
using System;
using System.Globalization;

namespace SolvoFen {
    public class VNDate {
        public static DateTime TZuluToDateTime(string dateTZulu) {
            try {
                // Expects a compact form with no separators inside the time part. The Z is matched
                // as a literal, so the result's Kind is Unspecified. Any other text falls back to
                // MqCenUtils.IfNullDate.
                return DateTime.ParseExact(dateTZulu,
                                           "yyyy-MM-dd'T'HHmmss'Z'",
                                           CultureInfo.InvariantCulture);
            } catch (Exception ex) {
                MqEventLog.LogWarning(ex + "\nInput date: " + dateTZulu, MqEventLog.EventLogLevel.Debug);
                return MqCenUtils.IfNullDate(dateTZulu);
            }
        }

        public static DateTime UnixTimestampToDate(long unixSeconds) {
            DateTime dt = DateTime.MinValue;
            try {
                DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // The seconds are added to the UTC epoch and the result is converted to local
                // time. A value outside DateTime's range throws, is logged, and gives
                // DateTime.MinValue.
                dt = unixStart.AddSeconds(unixSeconds).ToLocalTime();
            } catch (Exception ex) {
                MqEventLog.LogWarning(ex + "\nInput ts: " + unixSeconds, MqEventLog.EventLogLevel.Debug);
            }
            return dt;
        }

        public static string FormatDT(DateTime value) {
            return value.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string GetToday(string format) {
            return DateTime.Now.ToString(format);
        }
    }
}
