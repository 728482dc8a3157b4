/*
 * Wraps a URI string to read its query, subdomain and arguments and to append query fields. It
 * also offers static helpers that join URL parts, set one parameter on a Uri and pick a part of a
 * URL. The instance members search the raw string for '?', '=' and '&' rather than parsing it;
 * only GetSubDomain builds a System.Uri. The params overload of Combine picks each part's
 * separator from whether a query or fragment has begun, then escapes the result while keeping
 * existing percent escapes.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using ADODB;

namespace SolvoFen
{
    public class URI
    {
        public const char PathDelimiter = '/';
        public const char ValueDelimiter = '=';
        public const char FieldDelimiter = '&';
        public const char QueryDelimiter = '?';

        private string _uri = String.Empty;

        public URI(string uri)
        {
            _uri = uri;
        }

        public string Query
        {
            get
            {
                int iQ1 = _uri.IndexOf('?');
                if (iQ1 != -1)
                {
                    return _uri.Substring(iQ1);
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public string GetSubDomain()
        {
            string tempRet = "";
            try
            {
                var uri = new Uri(_uri);
                if (uri.HostNameType == UriHostNameType.Dns)
                {
                    string Host = uri.Host;
                    var DotLength = Host.Split('.');
                    // Only a DNS host with three or more labels has a subdomain, and the last two
                    // labels are cut off: "a.b.example.com" gives "a.b", while "example.com" gives
                    // "". IP hosts and strings that System.Uri rejects also give "".
                    if (DotLength.Length > 2)
                    {
                        int iQ1 = Host.LastIndexOf(".");
                        int iQ2 = Host.LastIndexOf(".", iQ1 - 1);
                        tempRet = Host.Substring(0, iQ2);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return(tempRet);
        }

        public Hashtable GetArguments()
        {
            string tName, tval;
            Hashtable tHash = new Hashtable();
            string tS = Query;
            if (tS.Length > 0)
            {
                //we need to remove the ?, if exists
                tS = tS.Substring(1, tS.Length - 1);
                // An empty name ends parsing, because p must be above zero; a field with no '=' is
                // skipped.
                int p = tS.IndexOf('=');

                int pE = -1;
                while (p > 0)
                {
                    tName = tS.Substring(0, p);
                    // The name is the text after the last '&' before '=', so in "x&b=2" the field
                    // "x" is dropped and the name is "b".
                    tName = tName.Substring(tName.LastIndexOf('&') + 1);
                    pE = tS.IndexOf('&', (p + 1));
                    if (pE != -1)
                    {
                        // The value runs up to the next '&' and may itself contain '=':
                        // "a=x=y&b=1" maps a to "x=y". Values are not URL-decoded, and the last
                        // value keeps any fragment.
                        tval = tS.Substring((p + 1), (pE - p - 1));
                        // A repeated name keeps its last value.
                        tHash[tName] = tval;
                    }
                    else
                    {
                        tval = tS.Substring(p + 1);
                        tHash[tName] = tval;
                        break;
                    }
                    tS = tS.Substring(pE + 1);
                    p = tS.IndexOf('=');
                }
            }
            return tHash;
        }

        /// <summary>
        /// A call with two strings binds to this overload rather than the params one, because C#
        /// prefers the normal form. It forces exactly one '/' at the join and does no escaping:
        /// "a/" and "/b" give "a/b", and a null first part gives "/b".
        /// </summary>
        public static string Combine(string uri1, string uri2)
        {
            uri1 = (uri1 ?? "").TrimEnd('/');
            uri2 = (uri2 ?? "").TrimStart('/');
            return String.Format("{0}/{1}", uri1, uri2);
        }

        public static string Combine(params string[] parts)
        {
            string CombineEnsureSingleSeparator(string first, string second, char separator)
            {
                if (String.IsNullOrEmpty(first))
                    return second;

                if (String.IsNullOrEmpty(second))
                    return first;

                return first.TrimEnd(separator) + separator.ToString() + second.TrimStart(separator);
            }

            //https://stackoverflow.com/questions/372865/path-combine-for-urls
            if (parts == null)
                throw new ArgumentNullException(nameof(parts));

            string result = "";
            bool? needQuerySeparator = null;
            bool needFragmentSeparator = false;

            foreach (string part in parts)
            {
                if (String.IsNullOrEmpty(part))
                    continue;

                if (result.EndsWith("?") || part.StartsWith("?"))
                    result = CombineEnsureSingleSeparator(result, part, '?');
                else if (result.EndsWith("#") || part.StartsWith("#"))
                    result = CombineEnsureSingleSeparator(result, part, '#');
                else if (needFragmentSeparator)
                    result += part;
                else if (needQuerySeparator == true)
                    result = CombineEnsureSingleSeparator(result, part, '&');
                else
                    result = CombineEnsureSingleSeparator(result, part, '/');

                // Once a part contains '#', later parts are appended with no separator at all.
                if (part.Contains("#"))
                {
                    needQuerySeparator = false;
                    needFragmentSeparator = true;
                }
                else if (needFragmentSeparator == false && part.Contains("?"))
                    needQuerySeparator = true;
            }

            return EncodeIllegalCharacters(result);
        }

        private static string EncodeIllegalCharacters(string s, bool encodeSpaceAsPlus = false)
        {
            if (String.IsNullOrEmpty(s))
                return s;

            if (encodeSpaceAsPlus)
                s = s.Replace(" ", "+");

            if (!s.Contains("%"))
                return Uri.EscapeUriString(s);

            // this pattern lets us encode everything except valid RFC3986 unreserved + reserved characters

            // unreserved     = ALPHA / DIGIT / "-" / "." / "_" / "~"
            // reserved       = gen-delims / sub-delims
            // gen-delims     = ":" / "/" / "?" / "#" / "[" / "]" / "@"
            // sub-delims     = "!" / "$" / "&" / "'" / "(" / ")" / "*" / "+" / "," / ";" / "="

            // we encode everything else, such as "%" => "%25" and "^" => "%5E"

            // our pattern enforces 'percent-encoding' in RFC3986, meaning it will not re-encode escape sequences (e.g. "%25")

            string pattern = @"(.*?)((%[0-9A-Fa-f]{2})|$)";

            return Regex.Replace
            (
                s,
                pattern,
                c =>
                {
                    string nonEscaped = c.Groups[1].Value;
                    string escaped = c.Groups[2].Value;

                    // Each match is a run of text up to the next %XX escape or the end of the
                    // string. The run is escaped and the escape is kept, so "a b%20c^" becomes
                    // "a%20b%20c%5E". A '%' without two hex digits stays in the run and becomes
                    // "%25".
                    return Uri.EscapeUriString(nonEscaped) + escaped;
                }
            );
        }

        public void AddToQS(string queryStringToAppend)
        {
            if (queryStringToAppend.Length > 0)
            {
                // Values are decoded by ParseQueryString and then encoded again so that text arriving
                // already escaped is not escaped twice.
                var nvc = HttpUtility.ParseQueryString(queryStringToAppend);
                queryStringToAppend = "";
                foreach (string tKey in nvc.AllKeys)
                {
                    // Keys are written as parsed, and only values are encoded. A key repeated in
                    // the input comes back as one field whose value holds both values joined by a
                    // comma before encoding.
                    if (queryStringToAppend.Length > 0)
                    {
                        queryStringToAppend += "&";
                    }
                    nvc[tKey] = MqCenUtils.URLEncode(nvc[tKey]);
                    queryStringToAppend += tKey + "=" + nvc[tKey];
                }

                // A '?' at any index above 0 means a query already exists, so the new fields
                // follow '&'; otherwise '?' starts the query.
                if (_uri.IndexOf('?') > 0)
                {
                    _uri += "&";
                }
                else
                {
                    _uri += "?";
                }
                _uri += queryStringToAppend;
            }
        }

        public static Uri AddParameter(Uri url, string paramName, string paramValue)
        {
            UriBuilder uriBuilder = new UriBuilder(url);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            // Setting through the indexer replaces any existing values of paramName, and ToString
            // re-encodes the whole query.
            query[paramName] = paramValue;
            uriBuilder.Query = query.ToString();
            return uriBuilder.Uri;
        }

        public static string GetPart(string url, URLPartEnum part)
        {
            string retValue = "";
            Uri uri = null;
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                uri = new Uri(url);
            }

            switch (part)
            {
                case URLPartEnum.Complete:
                    retValue = url;
                    break;
                case URLPartEnum.HostName:
                    retValue = uri != null ? uri.Host : url;
                    break;
                default:
                    throw new ArgumentException("Not valid option");
            }
            return retValue;
        }

        public enum URLPartEnum
        {
            Complete,
            HostName
        }
    }
}
