/*
 * Wraps any exception so it can carry a logged-once flag and be turned into ErrorCode records.
 * Wrap returns an existing MqException as is, keeping its WasLogged flag, and otherwise builds one
 * whose inner exception, message and reported stack trace come from the original. MqEventLog's
 * MqException overloads read and set WasLogged. The nested ExceptionSearch looks for text anywhere
 * in an exception tree.
 */
using System;
using System.Collections.Generic;

namespace SolvoFen
{
    public class MqException : Exception
    {
        public bool WasLogged { get; set; }
        private readonly Exception _exception;
        /// <summary>
        /// Captured once at construction and empty for an instance built from a message; StackTrace
        /// returns this field in place of the trace the runtime records when the instance is
        /// thrown.
        /// </summary>
        private string stackTrace = String.Empty;

        /// <summary>
        /// gets the StackTrace of the wrapped exception
        /// e in Wrap(e) and same as what e.StackTrace returns
        /// </summary>
        public override string StackTrace
        {
            get { return stackTrace; }
        }

        public MqException(string message) : base(message) { }

        public MqException(Exception e) : base(e.Message, e)
        {
            _exception = e;
            stackTrace = e.StackTrace;
        }

        /// <summary>
        /// Returns an ErrorCode with every property unset for an instance built from a message;
        /// otherwise EntityValidation with the wrapped message followed directly by its stack
        /// trace.
        /// </summary>
        public ErrorCode GetErrorCode()
        {
            var errorCode = new ErrorCode();
            try
            {
                if (_exception != null)
                {
                    errorCode = new ErrorCode
                    {
                        ErrorId = ErrorId.EntityValidation,
                        ErrorMessage = _exception.Message + _exception.StackTrace
                    };
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }

            return errorCode;
        }

        public static MqException Wrap(Exception e)
        {
            // An exact type match is required, so an instance of a subclass of MqException is
            // wrapped again rather than returned.
            return e.GetType() == typeof(MqException) ? (MqException)e : new MqException(e);
        }

        /// <summary>
        /// Always returns a list of exactly one entry.
        /// </summary>
        public static List<ErrorCode> CreateErrorCodes(ErrorId errorId, string message)
        {
            var errors = new List<ErrorCode> { new ErrorCode { ErrorMessage = message, ErrorId = errorId } };
            return errors;
        }

        public static class ExceptionSearch
        {
            /// <summary>
            /// Recursively checks an exception (and its inner/aggregate exceptions) for a token.
            /// </summary>
            public static bool ContainsToken(Exception ex, string token, StringComparison cmp = StringComparison.OrdinalIgnoreCase)
            {
                bool found = false;
                // A null exception or empty token gives false without searching; the tree is
                // walked depth-first with an explicit stack, and the first match stops the walk.
                if (ex != null && !string.IsNullOrEmpty(token))
                {
                    var stack = new Stack<Exception>();
                    stack.Push(ex);
                    while (stack.Count > 0 && !found)
                    {
                        var cur = stack.Pop();

                        // 1) exception message
                        if (!string.IsNullOrEmpty(cur.Message) &&
                            cur.Message.IndexOf(token, cmp) >= 0)
                        {
                            found = true; break;
                        }

                        // 2) string exception Data entries
                        foreach (var key in cur.Data.Keys)
                        {
                            var val = cur.Data[key]?.ToString();
                            if (!string.IsNullOrEmpty(val) &&
                                val.IndexOf(token, cmp) >= 0)
                            {
                                found = true; break;
                            }
                        }
                        if (found) break;

                        // 3) a string ErrorCode property, if the exception type has one
                        var codeProp = cur.GetType().GetProperty("ErrorCode");
                        // Only a string ErrorCode counts; types whose ErrorCode is an int, such as
                        // ExternalException, are passed over.
                        if (codeProp?.GetValue(cur) is string code &&
                            code.IndexOf(token, cmp) >= 0)
                        {
                            found = true; break;
                        }

                        // 4) drill into the tree
                        if (cur is AggregateException agg)
                        {
                            // Flatten lifts exceptions out of nested AggregateExceptions into one
                            // list; the aggregate's InnerException needs no separate push since it
                            // is the first of these.
                            foreach (var inner in agg.Flatten().InnerExceptions)
                            {
                                stack.Push(inner);
                            }
                        }
                        else if (cur.InnerException != null)
                        {
                            stack.Push(cur.InnerException);
                        }
                    }
                }
                return found;
            }
        }
    }
}
