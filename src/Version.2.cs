/*
 * Compares dotted version strings numerically, part by part. It also turns a version string into a
 * decimal whose integer part is the first field and whose fraction packs each later field as a
 * four-digit group, scaled down when too long.
 */
using System;
using System.Linq;
using System.Text;
using SolvoFen;

namespace SolvoFen
{
    public class Version
    {
        //format version is 7.2.0002
        public static bool IsVersionGreater(string v1, string v2)
        {
            // Returns true only when v1 is strictly greater. The first numeric difference decides,
            // equal versions give false, and missing parts count as 0, so "7.2" against "7.2.0" is
            // false. "7.10" beats "7.9", and "7.2.0002" beats "7.2.1" because 2 > 1.
            bool ret = false;
            string[] arr1 = v1.Split('.');
            string[] arr2 = v2.Split('.');
            int arrSize = Math.Max(arr1.Length, arr2.Length);
            int[] a1 = new int[arrSize];
            int[] a2 = new int[arrSize];
            Array.Clear(a1, 0, arrSize);
            Array.Clear(a2, 0, arrSize);

            int i = 0;
            foreach (string s in arr1)
            {
                if (int.TryParse(s, out int a))
                {
                    a1[i] = a;
                }
                else
                {
                    // A part that is not an integer becomes -999, and that position is skipped for
                    // both strings, so "7.x.5" against "7.3.4" is decided by 5 > 4.
                    a1[i] = -999;
                }
                i = i + 1;
            }
            i = 0;
            foreach (string s in arr2)
            {
                if (int.TryParse(s, out int a))
                {
                    a2[i] = a;
                }
                else
                {
                    a2[i] = -999;
                }
                i = i + 1;
            }
            for (i = 0; i <= arrSize - 1; i++)
            {
                if (a1[i] != -999 && a2[i] != -999)
                {
                    if (a1[i] < a2[i])
                    {
                        ret = false;
                        break;
                    }
                    else if (a1[i] > a2[i])
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        public static decimal ConvertVersionNumberToDecimal(string versionNumber)
        {
            StringBuilder sb = new StringBuilder();
            char delimiter = '.';
            string[] versionNumbers = versionNumber.Split(delimiter);
            for (int i = 0; i < versionNumbers.Length; i++)
            {
                if (i == 0)
                {
                    sb.Append(versionNumbers[i]).Append(delimiter);
                }
                else
                {
                    long versionPart = MqCenUtils.IfNullL(versionNumbers[i]);
                    // "7.2.0002" becomes "7.00020002". A part above 9999 takes more than four
                    // digits and shifts the groups that follow it.
                    sb.Append(versionPart.ToString("0000"));
                }
            }
            string s = sb.ToString();
            // If the built text does not parse, result stays 0 and 0 is returned.
            decimal.TryParse(s, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal result);

            int pos = s.IndexOf('.');
            int decimals = s.Length - pos - 1;
            if (pos > 4 || decimals > 14)//if not able to accomondate all, divide by 10 untill it can fit,
                                         //we don't care the decimal value anyway, just the integer part
            {
                do
                {
                    // Each pass divides by 10 and rechecks the digit counts. For example,
                    // "12345.0001" has five integer digits, and one pass gives 1234.50001.
                    result = result / 10;
                    s = result.ToString("G29", System.Globalization.CultureInfo.InvariantCulture);
                    pos = s.IndexOf('.');
                    decimals = s.Length - pos - 1;
                    if (decimals > 14) // decimals part needs trimming too
                    {
                        int trimSize = pos + 1 + 14;
                        s = s.Substring(0, Math.Min(trimSize, s.Length));
                        decimal.TryParse(s, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out result);
                    }

                } while (pos > 4 || decimals > 14);
            }

            return result;
        }
    }
}
