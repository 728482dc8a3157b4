/*
 * Checks the library's text and value helpers with input and expected output pairs. It covers
 * quoting and bracketing, trimming and comparison-aware replace, and XML, property-string, Base64
 * and JSON encoding. It also covers null-safe conversions from database values, placeholder
 * formatting, and date and version parsing. Small parsers for locations, logons and key=value
 * strings are tested too, along with process-wide variables, stored procedure parameters,
 * exception wrapping and search, and encryption and hashing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using SolvoFen;
using Xunit;

namespace SolvoFen.Tests
{
    public class TextTests : HostTest
    {
        /// <summary>
        /// Plain class for the JSON round trip; VNString.ToString leaves out its double property.
        /// </summary>
        public class Item
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public bool Active { get; set; }
            public double Ignored { get; set; }
        }

        [Fact]
        public void QuoteAndBracketValues()
        {
            // Bracket trims surrounding spaces and does not add a second pair to a value already
            // bracketed.
            Assert.Equal("[a]", VNString.Bracket(" [a] "));
            Assert.Equal("[b c]", VNString.Bracket("b c"));
            // Unbracket strips every layer of brackets, as RemoveParentheses below does for
            // parentheses.
            Assert.Equal("a", VNString.Unbracket("[[a]]"));
            Assert.Equal("x", VNString.Unbracket_Curly("{x}"));
            // QuoteValue doubles each quote character inside the value, and SurroundQuote does the
            // same with double quotes.
            Assert.Equal("'O''Brien'", VNString.QuoteValue("O'Brien", "'"));
            Assert.Equal("\"say \"\"hi\"\"\"", VNString.SurroundQuote("say \"hi\""));
            // With true, a leading quote already present is reused, giving 'abc'. Without it, that
            // quote is doubled and the whole is wrapped, giving '''abc'.
            Assert.Equal("'abc'", VNString.SurroundSingleQuote("'abc", true));
            Assert.Equal("'''abc'", VNString.SurroundSingleQuote("'abc"));
            Assert.Equal("(x)", VNString.AddParentheses("x"));
            // An empty string gets no parentheses.
            Assert.Equal("", VNString.AddParentheses(""));
            Assert.Equal("x", VNString.RemoveParentheses("((x))"));
            Assert.Equal("[Name]", MqCenUtils.BracketString("Name"));
        }

        [Fact]
        public void TrimCutAndCompareText()
        {
            // Trim removes the given string, not a set of characters, from both ends; TrimStart
            // and TrimEnd act on one end only.
            Assert.Equal("middle", VNString.Trim("--middle--", "--"));
            Assert.Equal("b--", VNString.TrimStart("--b--", "--"));
            Assert.Equal("--b", VNString.TrimEnd("--b--", "--"));
            // Matching follows the given comparison, so ONE and One are both replaced; a null new
            // value deletes the matches.
            Assert.Equal("one TWO one", VNString.Replace("ONE TWO One", "one", "one", StringComparison.OrdinalIgnoreCase));
            Assert.Equal(" TWO ", VNString.Replace("ONE TWO One", "one", null, StringComparison.OrdinalIgnoreCase));
            // A count of -3 still yields three characters, and a count beyond the length returns
            // the whole string.
            Assert.Equal("abc", VNString.Left("abcdef", -3));
            Assert.Equal("ab", VNString.Left("ab", 5));
            Assert.Equal("Hello", VNString.ToUpperFirst("hello"));
            Assert.Equal("http://x", VNString.MakeStartWith("http://x", "HTTP://"));
            Assert.Equal("/x/", VNString.MakeEndWith("/x", "/"));
            char bad = ' ';
            // IsAlphaNum returns the offending character through the ref parameter: '-' for ab-c.
            Assert.True(VNString.IsAlphaNum("abc123", ref bad));
            Assert.False(VNString.IsAlphaNum("ab-c", ref bad));
            Assert.Equal('-', bad);
            // isNull treats whitespace as null. IsNull over several values is true for null, empty
            // and blank, and false once one value has text.
            Assert.True(VNString.isNull("  "));
            Assert.True(VNString.IsNull(null, "", " "));
            Assert.False(VNString.IsNull(null, "a"));
        }

        [Fact]
        public void ReplaceRejectsEmptyOldValueButNotEmptyText()
        {
            // Empty text returns empty even with a null old value. Null text throws
            // ArgumentNullException, and an empty old value throws ArgumentException.
            Assert.Equal("", VNString.Replace("", null, "x", StringComparison.Ordinal));
            Assert.Throws<ArgumentNullException>(() => VNString.Replace(null, "a", "b", StringComparison.Ordinal));
            Assert.Throws<ArgumentException>(() => VNString.Replace("abc", "", "b", StringComparison.Ordinal));
        }

        [Fact]
        public void EncodeForXmlAndPropertyStrings()
        {
            // Ampersand, angle brackets and both kinds of quote become entities.
            Assert.Equal("a &amp; &lt;b&gt; &quot;c&quot; &#39;d&#39;", VNString.XMLAttributeEncode("a & <b> \"c\" 'd'"));
            // Escapes the ampersand first and then escapes the entities again, so < ends up as
            // &amp;lt;.
            Assert.Equal("&amp;&amp;lt;b&amp;gt;", VNString.EncodeXMLValueForDataGrid("&<b>"));
            string encoded = VNString.PropStringEncode("a=1;b&c");
            // =, ; and & become %3D, %3B and %26, and PropStringDecode reverses it exactly.
            Assert.Equal("a%3D1%3Bb%26c", encoded);
            Assert.Equal("a=1;b&c", VNString.PropStringDecode(encoded));
            // XML.Encode keeps letters, digits, underscore, hyphen and period. Any other character
            // becomes x plus four hex digits of its code: space x0020, & x0026, tab x0009.
            Assert.Equal("First_Name-1.x0020x0026", XML.Encode("First_Name-1. &"));
            Assert.Equal("ax0009b", XML.Encode("a\tb"));
        }

        [Fact]
        public void Base64Utf8AndJson()
        {
            // Base64 is taken over the UTF-8 bytes, and decoding accepts input without the
            // trailing = padding.
            Assert.Equal("w6l0w6k=", VNString.Base64Encode("été"));
            Assert.Equal("été", VNString.Base64Decode("w6l0w6k"));
            // Text already held as a .NET string comes back unchanged.
            Assert.Equal("日本", VNString.EncodeUCToUTF8("日本"));
            var item = new Item { Id = 7, Name = "n", Active = true, Ignored = 1.5 };
            string json = VNString.JSON_Serialize(item);
            // Compact JSON in declaration order, while the display form contains line breaks.
            Assert.Equal("{\"Id\":7,\"Name\":\"n\",\"Active\":true,\"Ignored\":1.5}", json);
            Assert.Contains("\n", VNString.JSON_Serialize_ForDisplay(item));
            Assert.Equal("n", VNString.JSON_Deserialize<Item>(json).Name);
            Assert.Equal(7, VNString.JSON_DeserealizaObject<Item>(json).Id);
            // name:value pairs, each followed by a comma, with no braces and without the double
            // property.
            Assert.Equal("\"Id\":7,\"Name\":\"n\",\"Active\":true,", VNString.ToString(item));
        }

        [Fact]
        public void PercentEncoding()
        {
            // Encode writes every character as %XX, letters included. Decode turns %XX back and
            // leaves other characters alone.
            Assert.Equal("%41%42%20", MqHexDecode.Encode("AB "));
            Assert.Equal("Ab c", MqHexDecode.Decode("%41b%20c"));
        }

        [Fact]
        public void NullSafeConversions()
        {
            // DBNull becomes the empty string, and other objects their text.
            Assert.Equal("", MqCenUtils.IfNull((object)DBNull.Value));
            Assert.Equal("12", MqCenUtils.IfNull((object)12));
            // A string that is not a whole number, such as 12.5, gives 0 rather than a rounded
            // value.
            Assert.Equal(0, MqCenUtils.IfNullL("12.5"));
            Assert.Equal(42, MqCenUtils.IfNullL("42"));
            Assert.Equal(2.5, MqCenUtils.IfNullDouble("2.5"));
            // Exponent notation is accepted: 1E3 gives 1000.
            Assert.Equal(1000m, MqCenUtils.IfNullCurrency("1E3"));
            Assert.Equal(3.25m, MqCenUtils.IfNullCurrency(3.25m));
            // 1 and true read as true; other text reads as false, not an error.
            Assert.True(MqCenUtils.IfNullBoolean("1"));
            Assert.True(MqCenUtils.IfNullBoolean("true"));
            Assert.False(MqCenUtils.IfNullBoolean("abc"));
            Assert.Equal(new DateTime(2020, 3, 4), MqCenUtils.IfNullDate("2020-03-04"));
            // MQ_NULL gives DateTime(0) rather than an exception.
            Assert.Equal(new DateTime(0), MqCenUtils.IfNullDate(MqCenUtils.MQ_NULL));
            Assert.True(MqCenUtils.IsNumeric("12"));
            Assert.False(MqCenUtils.IsNumeric("x"));
            Assert.True(MqCenUtils.IsNullOrEmpty(DBNull.Value));
            // Takes the date from the first value and the hours, minutes and seconds from the
            // second, dropping its 500 milliseconds.
            Assert.Equal(new DateTime(2021, 5, 6, 7, 8, 9), MqCenUtils.MergeDateAndTime(new DateTime(2021, 5, 6, 23, 0, 0), new DateTime(1, 1, 1, 7, 8, 9, 500)));
            // Null and empty items are skipped and each kept item is followed by the separator: a,
            // b gives a,b,.
            Assert.Equal("a,b,", MqCenUtils.GetSeperatedString(new[] { "a", null, "b", "" }, ","));
            Assert.Equal("a,", MqCenUtils.GetSeperatedString(new[] { "a", "", "" }, ","));
        }

        [Fact]
        public void IfNullDateFallsBackThroughTheCultures()
        {
            // 25/12/2020 is not a US date, so en-US fails and en-CA or en-GB reads it day first.
            Assert.Equal(new DateTime(2020, 12, 25), MqCenUtils.IfNullDate("25/12/2020", CultureInfo.InvariantCulture));
            // An ambiguous date is read month first.
            Assert.Equal(new DateTime(2020, 3, 4), MqCenUtils.IfNullDate("03/04/2020", new CultureInfo("en-US")));
            // Text that no culture can parse gives DateTime(0).
            Assert.Equal(new DateTime(0), MqCenUtils.IfNullDate("not a date"));
        }

        [Fact]
        public void PlaceholderFormatting()
        {
            // %n takes the nth value, counting from 1, in any order in the pattern.
            Assert.Equal("b and a", MqCenUtils.FormatString("%2 and %1", new[] { "a", "b" }));
            string[] ten = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "ten" };
            // %10 takes the tenth value, not %1 followed by a 0.
            Assert.Equal("ten-1", MqCenUtils.FormatString("%10-%1", ten));
        }

        [Fact]
        public void PercentInAValueDoesNotFormAPlaceholder()
        {
            // Substituted values are not scanned again, so the %1 inside the second value stays
            // literal.
            Assert.Equal("50%1 off, x", MqCenUtils.FormatString("%2 off, %1", new[] { "x", "50%1" }));
            // A null value is substituted as the empty string.
            Assert.Equal("[]", MqCenUtils.FormatString("[%1]", new string[] { null }));
        }

        [Fact]
        public void DatesFromFeeds()
        {
            var expected = new DateTime(2023, 7, 14, 15, 30, 45);
            // The Zulu form packs the time after T as HHmmss with no colons; both helpers give the
            // same result.
            Assert.Equal(expected, DataConversion.DateTimeTZuluToDateTime("2023-07-14T153045Z"));
            Assert.Equal(expected, VNDate.TZuluToDateTime("2023-07-14T153045Z"));
            // Not in the Zulu form: read as an ordinary date instead.
            Assert.Equal(new DateTime(2023, 7, 14), VNDate.TZuluToDateTime("2023-07-14"));
            // Both read seconds since 1970-01-01 UTC and return local time: 1000000000 seconds is
            // 2001-09-09 01:46:40 UTC.
            DateTime epoch = new DateTime(2001, 9, 9, 1, 46, 40, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal(epoch, DataConversion.TimestampToDate(1000000000));
            Assert.Equal(epoch, VNDate.UnixTimestampToDate(1000000000));
            // A timestamp too large for DateTime gives MinValue instead of throwing.
            Assert.Equal(DateTime.MinValue, VNDate.UnixTimestampToDate(long.MaxValue));
            Assert.Equal("2023-07-14 15:30:45", VNDate.FormatDT(expected));
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), VNDate.GetToday("yyyy-MM-dd"));
        }

        [Fact]
        public void DateRanges()
        {
            // A range is written start--end, and the end date itself counts as in range.
            var range = new DateRange("2020-01-01--2020-01-31");
            Assert.True(range.DateInRange(new DateTime(2020, 1, 15)));
            Assert.True(range.DateInRange(new DateTime(2020, 1, 31)));
            Assert.False(range.DateInRange(new DateTime(2020, 2, 1)));
            // ToString uses the current culture's long date strings joined by a newline.
            Assert.Equal("Start:" + new DateTime(2020, 1, 1).ToLongDateString() + "\nEnd:" + new DateTime(2020, 1, 31).ToLongDateString(), range.ToString());
            // A single date makes a one-day range, while unparsable ends make a range that
            // contains nothing.
            var day = new DateRange("2020-05-05");
            Assert.True(day.DateInRange(new DateTime(2020, 5, 5)));
            Assert.False(new DateRange("bad--worse").DateInRange(new DateTime(2020, 5, 5)));
        }

        [Fact]
        public void Versions()
        {
            // Parts compare as numbers, so 10 beats 2. 1.2 is not greater than 1.2.0, while 1.2.1
            // is greater than 1.2.
            Assert.True(SolvoFen.Version.IsVersionGreater("10.10.0", "10.2.1"));
            Assert.False(SolvoFen.Version.IsVersionGreater("1.2", "1.2.0"));
            Assert.True(SolvoFen.Version.IsVersionGreater("1.2.1", "1.2"));
            Assert.False(SolvoFen.Version.IsVersionGreater("2.0", "2.0"));
            // Each part after the first takes four decimal digits: 1.2.3 gives 1 + 0.0002 +
            // 0.00000003 = 1.00020003. Only four parts count, so the 5 in 1.2.3.4.5 is dropped.
            Assert.Equal(1.00020003m, SolvoFen.Version.ConvertVersionNumberToDecimal("1.2.3"));
            Assert.Equal(1.00020003000400m, SolvoFen.Version.ConvertVersionNumberToDecimal("1.2.3.4.5"));
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE uses a comma as decimal separator, so this checks the result does not
                // depend on the current culture; the finally restores it for later tests.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(1.00020003m, SolvoFen.Version.ConvertVersionNumberToDecimal("1.2.3"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NonNumericVersionPartIsSkipped()
        {
            // The non-numeric part is skipped and the next part decides: 3 > 2 makes 1.x.3
            // greater, while 1 < 2 does not.
            Assert.True(SolvoFen.Version.IsVersionGreater("1.x.3", "1.5.2"));
            Assert.False(SolvoFen.Version.IsVersionGreater("1.x.1", "1.5.2"));
        }

        [Fact]
        public void ParseLocationPath()
        {
            // Splits on backslashes, drops empty segments and trims the rest, then fills from
            // Country down to Room.
            LocationBase location = LocationBase.ParseLocation(@"UK\London\\HQ\ 3 \301");
            Assert.Equal("UK", location.Country);
            Assert.Equal("London", location.City);
            Assert.Equal("HQ", location.Building_School);
            Assert.Equal("3", location.Floor);
            Assert.Equal("301", location.Room);
            // A short path fills the last fields, Floor and Room, and leaves City null.
            LocationBase shortPath = LocationBase.ParseLocation(@"3\301");
            Assert.Equal("3", shortPath.Floor);
            Assert.Null(shortPath.City);
        }

        [Fact]
        public void SplitDownLevelLogon()
        {
            // Splits domain from logon name at the backslash and drops the trailing display name
            // in parentheses.
            var logon = new DownLevelLogon("CORP\\jsmith (John Smith)");
            Assert.Equal("CORP", logon.DomainName);
            Assert.Equal("jsmith", logon.LogonName);
            // Without a backslash the domain is null and the whole text is the logon name.
            var bare = new DownLevelLogon("jdoe");
            Assert.Null(bare.DomainName);
            Assert.Equal("jdoe", bare.LogonName);
        }

        [Fact]
        public void YesNoFromBool()
        {
            Assert.Equal(YesNo.Values.Yes, YesNo.Convert(true));
            Assert.Equal(YesNo.Values.No, YesNo.Convert(false));
        }

        [Fact]
        public void KeyValueArgumentStrings()
        {
            // Items are split on ; and =. An item with no = and one with two = are both skipped,
            // leaving only a and b.
            Hashtable args = MqArguments.Parse("a=1;bare;b=2;c=x=y");
            Assert.Equal(2, args.Count);
            Assert.Equal("1", args["a"]);
            Assert.Equal("2", args["b"]);
            // Other separators can be given, and Join ends each pair with the pair separator.
            Assert.Equal("k:v|", MqArguments.Join(MqArguments.Parse("k:v", '|', ':'), '|', ':'));
            // With no key=value item Parse returns null rather than an empty table. A repeated key
            // throws ArgumentException.
            Assert.Null(MqArguments.Parse("nothing;here"));
            Assert.Throws<ArgumentException>(() => MqArguments.Parse("a=1;a=2"));
        }

        [Fact]
        public void ProcessWideVariables()
        {
            // Set replaces the stored value, so the 5 is overwritten by the text 6.
            GlobalVariables.Set("TextTests.count", 5);
            GlobalVariables.Set("TextTests.count", "6");
            GlobalVariables.Set("12", "twelve");
            Assert.Equal("6", GlobalVariables.Get("TextTests.count"));
            Assert.Equal(6, GlobalVariables.GetL("TextTests.count"));
            // An int key is found under its string form, as with 12.
            Assert.Equal("twelve", GlobalVariables.Get(12));
            Assert.True(GlobalVariables.Exists("12"));
            Assert.False(GlobalVariables.Exists("TextTests.missing"));
            // A missing key reads as the empty string.
            Assert.Equal("", GlobalVariables.Get("TextTests.missing"));
            // Variables exposes the stored values by key.
            Assert.Equal("6", GlobalVariables.Variables["TextTests.count"]);
        }

        [Fact]
        public void StoredProcedureParameters()
        {
            var parameters = new ParameterCollection(new List<Parameter>
            {
                new Parameter { Field = "UserID", Value = "17" },
                new Parameter { Field = "Name", Value = "Ann" }
            });
            // Field names match regardless of case. A missing field gives the empty string, and
            // GetParamValueL gives 0 for text that is not a number.
            Assert.Equal(17, parameters.GetParamValueL("userid"));
            Assert.Equal("Ann", parameters.GetParamValue("NAME"));
            Assert.Equal("", parameters.GetParamValue("missing"));
            Assert.Equal(0, parameters.GetParamValueL("Name"));
        }

        [Fact]
        public void ExceptionsAndErrorCodes()
        {
            var inner = new InvalidOperationException("disk quota");
            // Wrapping an MqException returns the same object. Wrapping another exception keeps
            // its stack trace.
            MqException wrapped = MqException.Wrap(inner);
            Assert.Same(wrapped, MqException.Wrap(wrapped));
            Assert.Equal(inner.StackTrace, wrapped.StackTrace);
            // The wrapped error code has ErrorId.EntityValidation and a message starting with the
            // inner message. An MqException built from a string has no error message.
            ErrorCode code = wrapped.GetErrorCode();
            Assert.Equal(ErrorId.EntityValidation, code.ErrorId);
            Assert.StartsWith("disk quota", code.ErrorMessage);
            Assert.Null(new MqException("plain").GetErrorCode().ErrorMessage);
            List<ErrorCode> codes = MqException.CreateErrorCodes(ErrorId.EntityValidation, "bad");
            Assert.Equal("bad", Assert.Single(codes).ErrorMessage);
            // WasLogged turns true once MqEventLog.LogError has written the exception to the event
            // log.
            Assert.False(wrapped.WasLogged);
            MqEventLog.LogError(wrapped);
            Assert.True(wrapped.WasLogged);
        }

        [Fact]
        public void ContainsTokenSearchesTheWholeTree()
        {
            var withData = new Exception("outer");
            withData.Data["detail"] = "TOKEN-42";
            var aggregate = new AggregateException(new Exception("a"), new AggregateException(new Exception("deep", new Exception("needle"))));
            // The search covers Data values as well as messages, and nested AggregateException
            // children with their inner exceptions. It ignores case by default, is case-sensitive
            // with Ordinal, and an empty token matches nothing.
            Assert.True(MqException.ExceptionSearch.ContainsToken(withData, "token-42"));
            Assert.True(MqException.ExceptionSearch.ContainsToken(aggregate, "NEEDLE"));
            Assert.False(MqException.ExceptionSearch.ContainsToken(aggregate, "NEEDLE", StringComparison.Ordinal));
            Assert.False(MqException.ExceptionSearch.ContainsToken(aggregate, ""));
        }

        [Fact]
        public void EncryptionAndHashing()
        {
            // Encrypt and Decrypt round-trip with the same secret, and the AES pair round-trips as
            // well.
            string cipher = Crypto.Encrypt("secret text", "key1");
            Assert.NotEqual("secret text", cipher);
            Assert.Equal("secret text", Crypto.Decrypt(cipher, "key1"));
            Assert.Equal("x", Crypto.DecryptStringAES(Crypto.EncryptStringAES("x", "k"), "k"));
            // Empty text encrypts to the empty string.
            Assert.Equal("", Crypto.Encrypt("", "key1"));
            // The digest comes back as uppercase hex with a 0x prefix.
            Assert.Equal("0xDDAF35A193617ABACC417349AE20413112E6FA4E89A97EA20A9EEEE64B55D39A2192992A274FC1A836BA3C23A3FEEBBD454D4423643CE80E2A9AC94FA54CA49F", Crypto.Hash_SHA512Hex("abc"));
        }

        [Fact]
        public void DecryptWithTheWrongSecretGivesNoText()
        {
            string cipher = Crypto.Encrypt("secret text", "key1");
            // A wrong secret returns something other than the plain text rather than throwing.
            // Input that is not Base64 decrypts to the empty string.
            Assert.NotEqual("secret text", Crypto.Decrypt(cipher, "key2"));
            Assert.Equal("", Crypto.Decrypt("not base64!", "key1"));
        }
    }
}
