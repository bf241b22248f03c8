using System;
using System.Diagnostics;

namespace Allador.Diagnostics
{
    /// <summary>
    /// Reports the failures that the data classes catch to the System.Diagnostics.Trace
    /// listeners, with the message, the SQL text and the stack, so a calling program sees them.
    /// </summary>
    public static class CTrace
    {
        public static void TraceException(string sStackTrace, string sMessage, string sSql)
        {
            Trace.TraceError("{0}\nSQL: {1}\n{2}", sMessage, sSql, sStackTrace);
        }

        public static void TraceException(Exception exception, string sSql)
        {
            TraceException(exception.StackTrace, exception.Message, sSql);
        }
    }
}
