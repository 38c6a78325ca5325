/*
 * Runs one HTTP exchange. The first read of Result, under a lock, traces the request, writes any
 * body, gets the response (or the error response a WebException carries), traces it and hands the
 * open response stream to the processor. The result is cached, so later reads do not send the
 * request again. Dispose closes the stream and the response that Execute kept open.
 */
using System;
using System.IO;
using System.Net;
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// A request on its way: reading <see cref="Result"/> sends the request, writes its body and processes the
    /// response. The response stays open until disposal, so that the data may be read from it lazily.
    /// </summary>
    public class Response<T> : IDisposable
    {
        private readonly HttpWebRequestWrapper httpRequest;
        private readonly IRequestBodyWriter requestBodyWriter;
        private readonly IResponseProcessor<T> responseProcessor;
        private readonly RequestTracer requestTracer;
        private readonly object syncRoot = new object();

        private HttpWebResponseWrapper httpResponse;
        private Stream responseStream;
        private ServerResponse<T> result;
        private bool executed;

        public Response(HttpWebRequestWrapper httpRequest, IRequestBodyWriter requestBodyWriter, IResponseProcessor<T> responseProcessor, RequestTracer requestTracer)
        {
            Guard.NotNull(httpRequest, "httpRequest");
            Guard.NotNull(requestBodyWriter, "requestBodyWriter");
            Guard.NotNull(responseProcessor, "responseProcessor");
            Guard.NotNull(requestTracer, "requestTracer");

            this.httpRequest = httpRequest;
            this.requestBodyWriter = requestBodyWriter;
            this.responseProcessor = responseProcessor;
            this.requestTracer = requestTracer;
        }

        public ServerResponse<T> Result
        {
            get
            {
                lock (syncRoot)
                {
                    // The flag is set before Execute runs, so if Execute throws, later reads do
                    // not retry and return the still-null result.
                    if (!executed)
                    {
                        executed = true;
                        result = Execute();
                    }

                    return result;
                }
            }
        }

        public void Dispose()
        {
            if (responseStream != null)
            {
                responseStream.Dispose();
            }

            if (httpResponse != null)
            {
                httpResponse.Close();
            }
        }

        private ServerResponse<T> Execute()
        {
            requestTracer.WriteRequestToTrace(httpRequest);

            try
            {
                if (requestBodyWriter.CanWriteBody)
                {
                    try
                    {
                        using (Stream requestStream = httpRequest.GetRequestStream())
                        {
                            requestBodyWriter.WriteRequestBody(requestStream);
                        }
                    }
                    catch
                    {
                        // A body left half written keeps its connection taken until the request is aborted.
                        httpRequest.Abort();
                        // A plain rethrow keeps the original exception; a WebException still
                        // reaches the outer handler below, and any other exception leaves Execute.
                        throw;
                    }
                }

                httpResponse = httpRequest.GetResponse();
            }
            catch (WebException ex)
            {
                var errorResponse = ex.Response as HttpWebResponse;
                // An HTTP error response is kept in the field so that Dispose closes it too; a
                // WebException that carries no response, such as a failed connection, leaves null.
                httpResponse = errorResponse != null ? new HttpWebResponseWrapper(errorResponse) : null;

                // Throws unless the request accepts this error as a result.
                responseProcessor.ParseError(ex, httpResponse);

                if (httpResponse == null)
                {
                    // With no response there is nothing to process, so the original WebException
                    // propagates even when the processor accepted the error.
                    throw;
                }
            }

            // Reached both on success and on an error response that the processor accepted; in the
            // second case the processor reads the error body as it would a normal one.
            requestTracer.WriteResponseToTrace(httpResponse);
            responseStream = httpResponse.GetResponseStream();

            return responseProcessor.ProcessResponse(httpResponse, responseStream);
        }
    }
}
