/*
 * Turns an exception and its chain of inner exceptions into text, either a compact indented
 * summary of messages and type names or a full dump with every level's stack trace.
 */
using System;
using System.Linq;

namespace evdaro.Assorted
{
    public static class ExceptionExtensions
    {
        public static string ToCombinedString(this Exception ex, string paddingLeft = "", bool includeStackTrace = false, int stackTraceCountCharacters = int.MaxValue)
        {
            if (ex != null)
            {
                string result = ex.Message + " (" + ex.GetType().Name + ")";
                if (ex.InnerException != null)
                {
                    string padding = paddingLeft + "     ";
                    // Each inner level goes on a new line behind the caller's padding and hands
                    // five more spaces down to its own inner exception; inner levels never show a
                    // stack trace.
                    result += System.Environment.NewLine + paddingLeft + ToCombinedString(ex.InnerException,padding,includeStackTrace: false) + ")";
                }
                if (includeStackTrace)
                {
                    // With a limit of 10 only the first 10 characters are kept; a larger limit
                    // keeps the whole trace.
                    result += System.Environment.NewLine + System.Environment.NewLine + (stackTraceCountCharacters == int.MaxValue ? ex.StackTrace : ex.StackTrace.Substring(0, Math.Min(ex.StackTrace.Length, stackTraceCountCharacters)));
                }
                return result;
            }
            return "--";
        }

        public static string ToFullExceptionString(this Exception ex)
        {
            if (ex != null)
            {
                string result = ex.Message + " (" + ex.GetType().Name + ")" + System.Environment.NewLine;
                result += ex.StackTrace;
                result += "\n\n\n================================================\n\n\n";
                if (ex.InnerException != null)
                {
                    result += ToFullExceptionString(ex.InnerException);
                }
                return result;
            }
            return "--";
        }

    }
}
