using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Text.RegularExpressions;

namespace SolvoFen
{
	/// <summary>
	/// Holds the address string exactly as given, with no validation. A null string makes Query,
	/// and every member that reads it, throw.
	/// </summary>
	public class URI
	{
		private string _uri = string.Empty;
		public enum URLPartEnum { Complete=0, HostName=1 };
		public const char PathDelimiter = '/';
		public const char ValueDelimiter = '=';
		public const char FieldDelimiter = '&';
		public const char QueryDelimiter = '?';

		public URI(string uri)
		{
			_uri = uri;
		}

		public string Query
		{
			get
			{
				// Takes everything from the first '?', including the '?' itself and any '#'
				// fragment. So "a/b?x=1" gives "?x=1", and the result is empty when there is no
				// '?'.
				int i = _uri.IndexOf('?');
				if (i !=-1)
				{
					return _uri.Substring(i);
				}
				return string.Empty;
			}
		}
		/// <summary>
		/// Only DNS host names are split. An IP address gives an empty result, and so does an
		/// unparsable string, after the error is logged.
		/// </summary>
		public string GetSubDomain()
		{
			string sd = "";
			try
			{
				Uri h = new Uri(_uri);
				if (h.HostNameType == UriHostNameType.Dns)
				{
                    sd = GetSubDomain(h.Host);
				}
			}
			catch (Exception ex) { MqEventLog.LogError(ex); }
			return sd;
		}
		/// <summary>
		/// Returns the portion of the host before the last two labels (the domain and its top level part).
		/// Returns an empty string when the host has no more than two labels.
		/// </summary>
		public static string GetSubDomain(string host)
		{
			string sd = "";
			try
			{
				// For "a.b.example.com" the last two dots enclose "example.com", so the result is
				// "a.b". For "example.com" the result is an empty string.
				string[] ha = host.Split('.');
				if (ha.Length > 2)
				{
					int z = host.LastIndexOf(".");
					int y = host.LastIndexOf(".", z - 1);
					sd = host.Substring(0, y);
				}
			}
			catch (Exception ex) { MqEventLog.LogError(ex); }
			return sd;
		}

		/// <summary>
		/// Values are returned as written, without URL decoding. A field with no '=' is skipped, a
		/// repeated name keeps its last value, and the scan stops when the remaining text has no
		/// '=' or starts with one.
		/// </summary>
		public Hashtable GetArguments()
		{
			string value,key;
			Hashtable arguments =  new Hashtable();
			string arg= Query;
			if (arg.Length > 0)
			{
				// Drops the leading '?' that Query keeps.
				arg = arg.Substring(1,arg.Length-1);
				int ev = arg.IndexOf(ValueDelimiter);
				int fd = -1;
				while (ev > 0)
				{
					key = arg.Substring(0,ev);
					key = key.Substring(key.LastIndexOf(FieldDelimiter) + 1);
					fd = arg.IndexOf(FieldDelimiter, ev +1);
					if (fd != -1)
					{
						value = arg.Substring(ev+1, fd - ev - 1);
						arguments[key] = value;
					}
					else
					{
						value = arg.Substring(ev+1);
						arguments[key] = value;
						break;
					}
					arg = arg.Substring(fd+1);
					ev = arg.IndexOf(ValueDelimiter);
				}
			}
			return arguments;
		}

		/// <summary>
		/// Combine two URI fragments into a single URI.  Handles trailing
		/// and leading slashes.
		/// </summary>
		/// <param name="uri1">Root uri (ie "http://www.google.com/").  Can be null or empty.</param>
		/// <param name="uri2">Path to append (ie "search.aspx"). Can be null or empty.</param>
		/// <returns>combined result ie uri1="http://www.google.com/" and uri2="search.aspx" -> "http://www.google.com/search.aspx"</returns>
		public static string Combine(string uri1, string uri2)
		{
			uri1 = (uri1 ?? "").TrimEnd('/');
			uri2 = (uri2 ?? "").TrimStart('/');
			return string.Format("{0}/{1}", uri1, uri2);
		}
		/// <summary>
		/// Combine a base URI and any number of partial paths into a single URI.  Handles trailing and leading slashes.
		/// Example: Combine("http://www.somewhere.com/", "/levelA/", "levelB", "#file.aspx?value=XYZ") retuns "http://www.somewhere.com/levelA/levelB#file.aspx?value=XYZ"
		/// </summary>
		/// <param name="parts">partial paths - the first is most likely the base - ie the one with the protocol and hostname part</param>
		/// <returns>combined URI string</returns>
		public static string Combine(params string[] parts)
		{
			if (parts == null)
				throw new ArgumentNullException("parts");

			string result = "";
			bool inQueryString = false;
			bool inHashbang = false;
			foreach (string part in parts)
			{
				if (!String.IsNullOrEmpty(part))
				{
					if (result.EndsWith("?") || part.StartsWith("?"))
					{
						result = CombineEnsureSingleSeparator(result, part, '?');
					}
					else if (result.EndsWith("#") || part.StartsWith("#"))
					{
						result = CombineEnsureSingleSeparator(result, part, '#');
					}
					else if (inHashbang)
					{
						result += part;
					}
					else if (inQueryString)
					{
						result = CombineEnsureSingleSeparator(result, part, '&');
					}
					else
					{
						result = CombineEnsureSingleSeparator(result, part, '/');
					}

					// The flags change only after the current part has been joined, so a part
					// containing '?' is itself still joined by the rules above.
					if (part.Contains("#"))
					{
						inQueryString = false;
						inHashbang = true;
					}
					else if (!inHashbang && part.Contains("?"))
					{
						inQueryString = true;
					}
				}
			}
			return EncodeIllegalCharacters(result);

			string CombineEnsureSingleSeparator(string left, string right, char separator)
			{
				if (string.IsNullOrEmpty(left))
					return right;

				if (string.IsNullOrEmpty(right))
					return left;

				// Every repeat of the separator at the meeting ends is removed, so "a//" and "//b"
				// joined by '/' give "a/b".
				return left.TrimEnd(separator) + separator.ToString() + right.TrimStart(separator);
			}
		}
		private static string EncodeIllegalCharacters(string s, bool encodeSpaceAsPlus = false)
		{
			if (string.IsNullOrEmpty(s))
				return s;

			if (encodeSpaceAsPlus)
				s = s.Replace(" ", "+");

			if (!s.Contains("%"))
				return Uri.EscapeUriString(s); // no need for regexp - just use built-in the built-in routine

			// already has an escape, which we will assume is correct, but we need to escape the other parts separately
			return Regex.Replace(s, "(.*?)((%[0-9A-Fa-f]{2})|$)", c =>
			{
				// Each lazy match runs up to the next valid %XX or to the end of the string. The
				// text before the escape is escaped and the escape is kept, so "a b%20c" becomes
				// "a%20b%20c".
				var escapedPart = c.Groups[1].Value;
				var validEscapeSequence = c.Groups[2].Value;
				return Uri.EscapeUriString(escapedPart) + validEscapeSequence;
			});
		}

		/// <summary>
		/// Each value is decoded once by ParseQueryString and then encoded again, so a value that
		/// arrived already encoded is not encoded twice. Keys are kept as parsed. A null argument throws.
		/// </summary>
		public void AddToQS(string queryStringToAppend)
		{
			if (queryStringToAppend.Length > 0)
			{
				// Some query values might have been previously encoded just before being appended
				// We need to make them unencoded first so that when ParseQueryString() end up having key/values unencoded 
				NameValueCollection nvc =  System.Web.HttpUtility.ParseQueryString(queryStringToAppend);
				queryStringToAppend = "";
				foreach (string key in nvc.AllKeys)
				{
					if (queryStringToAppend.Length > 0) queryStringToAppend += "&";
					nvc[key] = MqCenUtils.URLEncode(nvc[key]);
					queryStringToAppend +=  key + "=" + nvc[key];
				}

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

		/// <summary>
		/// This method adds a new key/value parameter to the query string of a URL. It is mostly used when we want to recycle a URI
		/// after we have authenticated a user or after we have received acknowledgement that the user is valid.
		/// 
		/// NOTES: Scenario - we have a link to an internal site and we click it; that link 
		///		   actually sends us first to where user is authenticated first - via an SSO (Single Sign-On). Then it comes back
		///		   to the intended URL. But there is a catch - the intended path also had value/param(s) so they got lost during the 
		///		   the authentication... hence this method that recycles the nullified path and appends the new key/value.
		/// </summary>
		public static Uri AddParameter(Uri url, string paramName, string paramValue)
		{
			// Assigning through the indexer replaces any existing value with the same name rather
			// than adding a second one. ToString encodes the whole query again.
			var uriBuilder = new UriBuilder(url);
			var query = HttpUtility.ParseQueryString(uriBuilder.Query);
			query[paramName] = paramValue;
			uriBuilder.Query = query.ToString();
			return uriBuilder.Uri;
		}

        /// <summary>
        /// Returns precise information out of URL
        /// </summary>
        public static string GetPart(string url, URLPartEnum part)
        {
            string outPart = "";

            Uri u = null;

            // Only http and https strings are parsed; for anything else HostName returns the input
            // unchanged. A malformed http address throws UriFormatException here, and it is not
            // caught.
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                u = new Uri(url);
            }

            switch (part)
            {
                case URLPartEnum.Complete:
                    outPart = url;
                    break;
                case URLPartEnum.HostName:
                    outPart = u != null ? u.Host :  url;
                    break;                    
                default:
                    throw new ArgumentException("Not valid option");
            }
            return outPart;
        }
    }
}
