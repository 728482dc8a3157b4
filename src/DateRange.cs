/*
 * Holds an inclusive start and end moment parsed from a text formula, which is either a single
 * date or two dates joined by a double hyphen.
 */
using System.Runtime.InteropServices;
using System;

namespace SolvoFen {
    [ComVisible(false)]
    [ClassInterface(ClassInterfaceType.None)]
    public class DateRange {
        private const string DateRangeSeparator = "--";

        public DateTime StartDate;
        public DateTime EndDate;

        public DateRange() {
        }

        public DateRange(string dateRangeFormula) {
            try {
                if (dateRangeFormula.Contains(DateRangeSeparator)) {
                    string[] stringSeparators = new string[] { DateRangeSeparator };
                    // Only the first two parts are used, and any further separators are ignored.
                    // Parsing follows the current culture. On failure the error is logged, and any
                    // field not yet set stays at DateTime.MinValue.
                    string[] datelist = dateRangeFormula.Split(stringSeparators, StringSplitOptions.None);
                    StartDate = DateTime.Parse(datelist[0]);
                    EndDate = DateTime.Parse(datelist[1]);
                } else {
                    StartDate = DateTime.Parse(dateRangeFormula);
                    EndDate = DateTime.Parse(dateRangeFormula);
                }
            } catch (Exception ex) {
                MqEventLog.LogError("DateRange.DateRange, Invalid Date Formula:" + dateRangeFormula);
                MqEventLog.LogError(ex);
            }
        }

        public bool DateInRange(DateTime dateToCheck) {
            // Both ends are inclusive and times count. A single-date formula parses to midnight,
            // so a moment later that same day falls outside the range.
            bool retVal = StartDate <= dateToCheck && dateToCheck <= EndDate;
            return retVal;
        }

        public override string ToString() {
            return "Start:" + StartDate.ToLongDateString() + "\nEnd:" + EndDate.ToLongDateString();
        }
    }
}
