/*
 * Each request gets one tracer that is bound to its id. Request and response headers are formatted
 * only when the Headers flag is set. Error messages always go to the debug log and are also traced
 * when any option is set. Every traced text goes first to the Trace log level and only then,
 * possibly, to a file.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using NLog;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// Writes a request's headers and errors, as its trace options allow, to the log and, while trace logging is
    /// on and a trace file manager is configured, to a trace file named after the request id.
    /// </summary>
    public class RequestTracer
    {
        private readonly TraceOptions traceOptions;
        private readonly string requestID;
        private readonly IRequestTraceFileManager requestTraceFileManager;
        private readonly Logger logger;

        public RequestTracer(TraceOptions traceOptions, string requestID, IRequestTraceFileManager requestTraceFileManager, Logger logger)
        {
            this.traceOptions = traceOptions;
            this.requestID = requestID;
            this.requestTraceFileManager = requestTraceFileManager;
            this.logger = logger;
        }

        public void WriteRequestToTrace(IHttpWebRequest httpRequest)
        {
            // HasFlag tests only the Headers bit, so combined options that include it also trace
            // headers.
            if (traceOptions.HasFlag(TraceOptions.Headers))
            {
                WriteToTrace(string.Format("Request {0}: {1} {2}\r\n{3}", requestID, httpRequest.Method, httpRequest.RequestUri, httpRequest.Headers));
            }
        }

        public void WriteResponseToTrace(IHttpWebResponse httpResponse)
        {
            if (traceOptions.HasFlag(TraceOptions.Headers))
            {
                WriteToTrace(string.Format("Response for {0}: {1} {2}\r\n{3}", requestID, (int)httpResponse.StatusCode, httpResponse.StatusDescription, httpResponse.Headers));
            }
        }

        public void WriteErrorToTrace(string message)
        {
            logger.Debug(message);

            // Unlike the header methods, any option at all, not only Headers, lets errors through
            // to the trace.
            if (traceOptions != TraceOptions.None)
            {
                WriteToTrace(message);
            }
        }

        private void WriteToTrace(string text)
        {
            logger.Trace(text);

            // Trace files are written only while trace logging is on.
            if (requestTraceFileManager == null || !logger.IsTraceEnabled)
            {
                return;
            }

            try
            {
                string filePath;
                // On every call this asks the manager for a trace file for the same request id,
                // writes one UTF-8 block ending in a newline, and then disposes the stream.
                using (Stream stream = requestTraceFileManager.CreateTraceFile(requestID, out filePath))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text + Environment.NewLine);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex)
            {
                // A failure to create or write the file is logged as a warning and swallowed, so
                // it does not reach the request's caller.
                logger.Warn(ex, "Cannot write the trace of request {0}", requestID);
            }
        }
    }
}
