// Stand-in for the outside logging library BitFactory.Logging: Logging.WriteLog writes one error
// entry to System.Diagnostics.Trace. Where it ends up is the host's trace configuration
// (<system.diagnostics> listeners in Web.config / App.config, e.g. a TextWriterTraceListener).
using System;
using System.Diagnostics;

namespace BitFactory.Logging
{
    public static class Logging
    {
        public static void WriteLog(string userId, string source, Exception ex)
        {
            Write(userId, source, null, null, ex);
        }

        public static void WriteLog(string userId, string source, string reason, string message, Exception ex)
        {
            Write(userId, source, reason, message, ex);
        }

        private static void Write(string userId, string source, string reason, string message, Exception ex)
        {
            string entry = string.Format("{0:u} user={1} source={2}", DateTime.UtcNow, userId, source);
            if (reason != null)
            {
                entry += " reason=" + reason;
            }
            if (message != null)
            {
                entry += " message=" + message;
            }
            if (ex != null)
            {
                entry += Environment.NewLine + ex;
            }
            Trace.TraceError(entry);
            Trace.Flush();
        }
    }
}
