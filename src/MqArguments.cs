/*
 * Converts between a delimited string of key=value pairs and a Hashtable, with ';' and '=' as the
 * default delimiters; the shorter Parse and Join overloads only fill in those defaults before
 * calling the three-argument forms.
 */
using System;
using System.Collections;


namespace SolvoFen
{
	public class MqArguments
	{
		private static char seperator = ';';
		private static char equal = '=';

		public static Hashtable Parse(string arguments)
		{
			return Parse(arguments, seperator, equal);
		}

		public static Hashtable Parse(string arguments, char seperator)
		{
			return Parse(arguments, seperator, equal);
		}

		public static Hashtable Parse(string arguments, char seperator, char equal)
		{
			Hashtable args = null;
			var keyValues = arguments.Split(seperator);
			foreach (string arg in keyValues)
			{
				var param = arg.Split(equal);
				// Segments without exactly one equals sign, including the empty one after a
				// trailing separator, are skipped; if none qualifies the result is null rather
				// than an empty table.
				if (param.Length == 2)
				{
					if (args == null)
					{
						args = new Hashtable();
					}
					args.Add(param[0], param[1]);
				}
			}
			return args;
		}

		public static string Join(Hashtable arguments)
		{
			return Join(arguments, seperator, equal);
		}

		public static string Join(Hashtable arguments, char seperator)
		{
			return Join(arguments, seperator, equal);
		}

		public static string Join(Hashtable arguments, char seperator, char equal)
		{
			var args = "";
			foreach (DictionaryEntry kvp in arguments)
			{
				// Each pair is followed by the separator, so a table holding a=1 gives "a=1;",
				// which Parse reads back since the empty last segment is skipped.
				args = args + kvp.Key + equal + kvp.Value + seperator;
			}
			return args;
		}
	}
}
