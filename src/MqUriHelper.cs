using System;
using System.Collections;

namespace SolvoFen
{
    public class MqUriHelper
    {
        private String uri = String.Empty;

        public MqUriHelper(String uri)
        {
            this.uri = uri;
        }

        public String Query
        {
            get
            {
                // Only the first '?' counts; the returned query keeps the '?' itself.
                int qIndex = uri.IndexOf("?");
                if (qIndex != -1)
                {
                    return uri.Substring(qIndex);
                }

                return String.Empty;
            }
        }

        public Hashtable GetArguments()
        {
            String key, value;
            Hashtable args = new Hashtable();
            String query = Query;

            if (query.Length > 0)
            {
                // Drop the leading '?'. For "a?x=1&y=2" this leaves "x=1&y=2".
                query = query.Substring(1, query.Length - 1);

                int index = query.IndexOf('=');
                int nextIndex = -1;
                while (index > 0)
                {
                    key = query.Substring(0, index);
                    key = key.Substring(key.LastIndexOf('&') + 1);
                    nextIndex = query.IndexOf('&', index + 1);

                    if (nextIndex != -1)
                    {
                        value = query.Substring(index + 1, nextIndex - index - 1);
                        // A name that appears twice keeps its last value.
                        args[key] = value;
                    }
                    else
                    {
                        value = query.Substring(index + 1);
                        args[key] = value;
                        break;
                    }
                    // After an '&', parsing resumes on the rest of the string. A field with no '='
                    // is skipped; an empty name stops the loop, so any pairs after it are dropped.
                    query = query.Substring(nextIndex + 1);
                    index = query.IndexOf('=');
                }

            }

            return args;
        }
    }
}
