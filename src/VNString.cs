/*
 * Collects stateless string helpers: adding or removing brackets, quotes and parentheses, escaping
 * the characters that separate property strings, XML entity encoding, Base64, JSON through
 * Newtonsoft, a reflection-based property dump, and a Replace that takes a StringComparison. Most
 * helpers return null or empty input unchanged. Several of them catch exceptions, log them through
 * MqEventLog and return whatever they had built or received, so callers get text back instead of
 * an exception. The quoting helpers rely on MakeStartWith and MakeEndWith, and Trim combines
 * TrimStart and TrimEnd.
 */
using System;
using System.Text;
using System.Net.Mail;
using System.Web;
using Newtonsoft.Json;

namespace SolvoFen
{
    public class VNString
    {
        public const char BEGINNING_BRAKET = '[';
        public const char END_BRAKET = ']';
        public const char BEGINNING_CURLY_BRAKET = '{';
        public const char END_CURLY_BRAKET = '}';
        public const char BEGINNING_PARENTHESES = '(';
        public const char END_PARENTHESES = ')';
        
        public const string VNNUM1 = "<VNNUM1_PLACEHOLDER>";
        public const string VNNUM2 = "<VNNUM2_PLACEHOLDER>";
        
        public static string Bracket(string stringToBracket)
        {
            // The input is trimmed before checking, so " abc]" becomes "[abc]" and "[x]" is left
            // as it is. Null input throws here.
            stringToBracket = stringToBracket.Trim();

            if (!stringToBracket.StartsWith(BEGINNING_BRAKET.ToString()))
            {
                stringToBracket = "[" + stringToBracket;
            }

            if (!stringToBracket.EndsWith(END_BRAKET.ToString()))
            {
                stringToBracket = stringToBracket + "]";
            }
            
            return stringToBracket;            
        }
        
        public static string Unbracket(string stringToUnbracket)
        {
            // TrimStart and TrimEnd remove every repeat, so "[[a]]" becomes "a", not "[a]".
            stringToUnbracket = stringToUnbracket.TrimStart(new char[] { '[' });
            stringToUnbracket = stringToUnbracket.TrimEnd(new char[] {']'});
            return stringToUnbracket;
        }
        
        public static string Unbracket_Curly(string stringToUnbracket)
        {
            stringToUnbracket = stringToUnbracket.TrimStart(new char[] {'{'});
            stringToUnbracket = stringToUnbracket.TrimEnd(new char[] { '}' });
            return stringToUnbracket;
        }

		private const string CHAR_AMPERSAND = "&";
		private const string CHAR_SEMI_COLON = ";";
		private const string CHAR_EQUAL_SIGN = "=";

		/// <summary>
		/// '&amp;' is escaped first, then ';' and '=', giving "%26", "%3B" and "%3D". For example
		/// "a=1;b&amp;c" becomes "a%3D1%3Bb%26c". Null input throws inside the try; the error is
		/// logged and null is returned.
		/// </summary>
		public static string PropStringEncode(string strPropString)
		{
			try
			{
				foreach (string charString in new string[] { CHAR_AMPERSAND, CHAR_SEMI_COLON, CHAR_EQUAL_SIGN })
				{
                    strPropString = strPropString.Replace(charString, Uri.EscapeDataString(charString));
				}

				return strPropString;
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
				return strPropString;
			}
		}

		public static string PropStringDecode(string strPropString)
		{
			try
			{
                foreach (string charString in new string[] { CHAR_AMPERSAND, CHAR_SEMI_COLON, CHAR_EQUAL_SIGN })
				{
					// Turns the "%26", "%3B" and "%3D" written by PropStringEncode back into
					// '&', ';' and '='.
					strPropString = strPropString.Replace(Uri.EscapeDataString(charString), charString);
				}

				return strPropString;
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
				return strPropString;
			}
		}

        /// <summary>
        /// With addOnlyIfMissing false an embedded quote is doubled: "O'Brien" becomes
        /// "'O''Brien'". With true, quotes are only added where missing and nothing inside is
        /// doubled.
        /// </summary>
        public static string SurroundSingleQuote(string stringToQuote, bool addOnlyIfMissing = false)
        {
            return QuoteValue(stringToQuote, "'", addOnlyIfMissing);
        }
        
        public static string SurroundQuote(string stringToQuote)
        {
            return QuoteValue(stringToQuote, "\"");
        }
        
		/// <summary>
		/// Treats null, empty and whitespace-only strings alike, so "   " counts as null.
		/// </summary>
		public static bool isNull(string str)
        {
            return String.IsNullOrWhiteSpace(str);
        }
        
        public static bool IsNull(params string[] values)
        {
            // Returns true only when every argument is null or whitespace; called with no
            // arguments it returns true, because TrueForAll holds on an empty array.
            return Array.TrueForAll(values, s => string.IsNullOrWhiteSpace(s));
        }

        public static string QuoteValue(string stringToQuote, string quoteCharToWrapWith, bool addOnlyIfMissing = false)
        {
            string strValueToReturn = stringToQuote;

            try
            {
                // A null value or an empty or null quote string skips quoting, and the input is
                // returned as it was.
                if ((quoteCharToWrapWith != "") &&
                    (quoteCharToWrapWith != null) &&
                    (stringToQuote != null))
                {
                    //If all you want to do is quote just once then set last parameter to "true".
                    if (addOnlyIfMissing == true)
                    {
                        // MakeStartWith and MakeEndWith leave an empty string alone, so "" stays
                        // "" on this path, while the other path turns it into two quote
                        // characters.
                        strValueToReturn = MakeStartWith(stringToQuote, quoteCharToWrapWith);
                        strValueToReturn = MakeEndWith(strValueToReturn, quoteCharToWrapWith);
                    }
                    else
                    {
                        strValueToReturn = quoteCharToWrapWith + stringToQuote.Replace(quoteCharToWrapWith, quoteCharToWrapWith + quoteCharToWrapWith) + quoteCharToWrapWith;
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            
            return strValueToReturn;
        }

        public static string AddParentheses(string stringToWrapInParentheses)
        {
            string result = stringToWrapInParentheses;
            // Null and empty input come back unwrapped, so the result never becomes "()".
            if (!string.IsNullOrEmpty(stringToWrapInParentheses))
            {
                result = BEGINNING_PARENTHESES + stringToWrapInParentheses + END_PARENTHESES;
            }
            return result;
        }

        public static string RemoveParentheses(string stringToUnbracket)
        {
            // Every leading '(' and trailing ')' is removed, so "((a))" becomes "a" even when the
            // parentheses are unbalanced.
            stringToUnbracket = stringToUnbracket.TrimStart(BEGINNING_PARENTHESES);
            stringToUnbracket = stringToUnbracket.TrimEnd(END_PARENTHESES);
            return stringToUnbracket;
        } 
        
        public static bool IsAlphaNum(string str, ref char firstNonAlphanumeric )
        {
            bool isAlphaNumeric = true;
                        
            // For empty or null input the method returns false without setting
            // firstNonAlphanumeric, so the caller's char keeps its previous value.
            if (string.IsNullOrEmpty(str))
            {
                isAlphaNumeric = false;
            }
            else
            {
                for (int i = 0; i < str.Length; i++)
                {
                    // Char.IsLetter and Char.IsNumber accept any Unicode letter or number, so 'é'
                    // passes as well as ASCII characters. Only the first offending character is
                    // reported.
                    if (!Char.IsLetter(str[i]) && (!Char.IsNumber(str[i])))
                    {
                        isAlphaNumeric = false;
                        firstNonAlphanumeric = str[i];
                        break;
                    }
                }
            }
            
            return isAlphaNumeric;
        }
        
        public static string XMLAttributeEncode(string str)
        {
            StringBuilder s = new StringBuilder(str);

            // '&' must be replaced first; otherwise the ampersands in the entities added below
            // would be escaped a second time.
            s.Replace("&", "&amp;");
            s.Replace("<", "&lt;");
            s.Replace(">", "&gt;");
            s.Replace("\"", "&quot;");
            s.Replace("'", "&#39;");

            return s.ToString();
        }

        public static string EncodeXMLValueForDataGrid(string str)
        {
            StringBuilder s = new StringBuilder(str);

            s.Replace("&", "&amp;");
            // '<' and '>' are escaped twice on purpose, so one level of decoding still leaves
            // "&lt;" and "&gt;". For example, "<" becomes "&amp;lt;".
            s.Replace(">", "&amp;gt;");
            s.Replace("<", "&amp;lt;");

            return s.ToString();
        }

        public static string ToUpperFirst(string str)
        {
            string Ret = str;

            if (!string.IsNullOrEmpty(str))
            {
                // Only the first character changes case, so "aBC" becomes "ABC" and the rest is
                // kept as it was.
                Ret = char.ToUpper(str[0]).ToString() + str.Substring(1);
            }

            return Ret;
        }

        /// <summary>
        /// convert plain text to base 64 encoded text
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            // The text is encoded as UTF-8 bytes before conversion, so Base64Decode, which decodes
            // UTF-8, reverses it.
            byte[] b = ASCIIEncoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(b);
        }

        /// <summary>
        /// Deserializes a JSON string and returns the deserialized object.
        /// </summary>
        public static R JSON_Deserialize<R>(string json)
        {
            return JsonConvert.DeserializeObject<R>(json);
        }

        internal static bool ContainsNewLine(string textToSearch)
        {
            bool contains = false;
            if (!String.IsNullOrEmpty(textToSearch))
            {
				// Matches a bare "\n" as well as a full CRLF pair; a lone "\r" is not matched.
				contains = textToSearch.Contains(Environment.NewLine) || textToSearch.Contains("\n");
            }
            return contains;
        }

        public static R JSON_DeserealizaObject<R>(string json)
        {
            return JsonConvert.DeserializeObject<R>(json);
        }

        public static string JSON_Serialize(object json)
        {
            return JsonConvert.SerializeObject(json); 
        }

        public static string JSON_Serialize_ForDisplay(object json)
        {
            return JsonConvert.SerializeObject(json, Formatting.Indented); 
        }

        public static string ToString(object objToConvertToSerialize)
        {
            StringBuilder strBuilder = new StringBuilder();

            try
            {
                // Every public property is read; values of other types, including null values, are
                // skipped. The output is a comma-separated list with a trailing comma and no
                // braces, for example "\"Id\":5,\"Name\":\"x\",".
                System.Reflection.PropertyInfo[] arr_pi = objToConvertToSerialize.GetType().GetProperties();
                
                //Get only attributes that can be serialized: int, bool, Datetime and string
                foreach (System.Reflection.PropertyInfo pi in arr_pi)
                {
                    object o = pi.GetValue(objToConvertToSerialize);

                    if (o is int ||
                            o is string ||
                            o is DateTime ||
                            o is Boolean)
                    {
                        strBuilder.Append(RestSharp.SimpleJson.SerializeObject(pi.Name) + ":" + RestSharp.SimpleJson.SerializeObject(o) + ",");
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return strBuilder.ToString();
        }

        public static string Trim(string str, string stringToRemove)
        {
            // Removes at most one copy from each end: Trim("ababa", "a") gives "bab".
            str = VNString.TrimStart(str, stringToRemove);
            str = VNString.TrimEnd(str, stringToRemove);
            return str;
        }

        public static string TrimStart(string str, string stringToRemove)
        {
            if (!string.IsNullOrEmpty(str) &&
                !string.IsNullOrEmpty(stringToRemove) &&
                str.StartsWith(stringToRemove))
            {
                // Only a single leading copy is removed, so TrimStart("abab", "ab") gives "ab".
                str = str.Substring(stringToRemove.Length);
            }

            return str;
        }

        public static string TrimEnd(string str, string stringToRemove)
        {
            if ((!string.IsNullOrEmpty(str)) &&
                (!string.IsNullOrEmpty(stringToRemove)) &&
                str.EndsWith (stringToRemove))
            {
                str = str.Substring(0, str.Length - stringToRemove.Length);
            }

            return str;
        }

        /// <summary>
        /// Unlike string.Replace on older frameworks, matches use the given comparison. For example
        /// Replace("Hello HELLO", "hello", "Hi", StringComparison.OrdinalIgnoreCase) gives "Hi Hi".
        /// A null or empty newValue removes every match.
        /// </summary>
        public static string Replace(string str, string oldValue, string newValue, StringComparison comparisonType)
        {
            // Check inputs.
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }
            if (str.Length == 0)
            {
                // Same as original .NET C# string.Replace behavior.
                return str;
            }
            if (oldValue == null)
            {
                throw new ArgumentNullException("oldValue");
            }
            if (oldValue.Length == 0)
            {
                throw new ArgumentException("String cannot be of zero length.");
            }

            // Prepare string builder for storing the processed string.
            StringBuilder resultStringBuilder = new StringBuilder(str.Length);

            // Analyze the replacement: replace or remove.
            bool isReplacementNullOrEmpty = string.IsNullOrEmpty(newValue);

            // Replace all values.
            const int valueNotFound = -1;
            int foundAt;
            int startSearchFromIndex = 0;
            while ((foundAt = str.IndexOf(oldValue, startSearchFromIndex, comparisonType)) != valueNotFound)
            {
                // Append all characters until the found replacement.
                int charsUntilReplacment = foundAt - startSearchFromIndex;
                bool isNothingToAppend = charsUntilReplacment == 0;
                if (!isNothingToAppend)
                {
                    resultStringBuilder.Append(str, startSearchFromIndex, charsUntilReplacment);
                }

                // Process the replacement.
                if (!isReplacementNullOrEmpty)
                {
                    resultStringBuilder.Append(newValue);
                }

                // Prepare start index for the next search.
                // This needed to prevent infinite loop, otherwise method always start search 
                // from the start of the string. For example: if an oldValue == "EXAMPLE", newValue ==
                // "example" and comparisonType == "any ignore case" will conquer to replacing:
                // "EXAMPLE" to "example" to "example" to "example" … infinite loop.
                startSearchFromIndex = foundAt + oldValue.Length;
                // This early return is needed because IndexOf with a start index equal to the
                // length would find nothing anyway, and no tail would remain to append.
                if (startSearchFromIndex == str.Length)
                {
                    // It is end of the input string: no more space for the next search.
                    // The input string ends with a value that has already been replaced.
                    // Therefore, the string builder with the result is complete and no further action is required.
                    return resultStringBuilder.ToString();
                }
            }

            // Append the last part to the result.
            int charsUntilStringEnd = str.Length - startSearchFromIndex;
            resultStringBuilder.Append(str, startSearchFromIndex, charsUntilStringEnd);

            return resultStringBuilder.ToString();
        }
        
        /// <summary>
        /// The sign of maxLength is ignored: Left("abcdef", -3) gives "abc". A string shorter than
        /// the limit is returned whole.
        /// </summary>
        public static string Left(string value, int maxLength)
        {
            string strOut = value;

            if (!string.IsNullOrEmpty(value))
            {
                maxLength = Math.Abs(maxLength);

                if (value.Length > maxLength)
                {
                    strOut = value.Substring(0, maxLength); 
                }
            }

            return strOut;
        }
        
        public static string Base64Decode(string b64Text)
        {
            //-- Ensure the string is padded correctly -- 
            int m4 = b64Text.Length % 4;
            // Missing padding is restored before decoding: a 6-character input gets "==" so its
            // length becomes 8.
            if (m4 > 0)//if not a multiple of 4, add enough padding so that it is.
            {
                b64Text += new string('=', 4 - m4);
            }
            //--Convert the Base 64 text to a byte array --
            byte[] encDataByte = Convert.FromBase64String(b64Text);
            //-- Decode the string --
            string decodedString = ASCIIEncoding.UTF8.GetString(encDataByte);

            return decodedString;
        }

        // Convert unicode input to UTF8
        public static string EncodeUCToUTF8(string unicodeString)
        {
            Encoding utf8 = Encoding.UTF8;
            Encoding unicode = Encoding.Unicode;

            // Convert the string into a byte[].
            byte[] unicodeBytes = unicode.GetBytes(unicodeString);

            // Perform the conversion from one encoding to the other.
            byte[] utf8Bytes = Encoding.Convert(unicode, utf8, unicodeBytes);

            string utf8String = Encoding.UTF8.GetString(utf8Bytes);
            return utf8String;
        }

        public static string MakeStartWith(string str, string startWith)
        {
            if (!String.IsNullOrEmpty(str))
            {
                if (str.StartsWith(startWith, StringComparison.OrdinalIgnoreCase) == false)
                {
                    str = startWith + str;
                }
            }
            return str;
        }

        public static string MakeEndWith(string str, string endWith)
        {
            if (!String.IsNullOrEmpty(str))
            {
                if (str.EndsWith(endWith, StringComparison.OrdinalIgnoreCase) == false)
                {
                    str = str + endWith;
                }
            }
            return str;
        }        
    }
}
