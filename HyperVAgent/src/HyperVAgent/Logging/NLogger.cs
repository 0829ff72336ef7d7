using System;
using System.Net.Http;
using System.Web.Http.Tracing;
using NLog;

namespace HyperVAgent.Logging
{
    /// <summary>
    /// The application's NLog logger, and a Web API trace writer that writes trace records to it.
    /// </summary>
    public class NLogger : ITraceWriter
    {
        public static readonly Logger logger = LogManager.GetLogger("HyperVAgent");

        public void Trace(HttpRequestMessage request, string category, TraceLevel level, Action<TraceRecord> traceAction)
        {
            if (level == TraceLevel.Off)
                return;
            var record = new TraceRecord(request, category, level);
            traceAction(record);
            // Web API's Debug to Fatal share their ordinals with NLog's levels.
            logger.Log(LogLevel.FromOrdinal((int)level), record.Exception, "{0} {1} {2} {3}",
                request?.Method, request?.RequestUri, record.Category, record.Message);
        }
    }
}
