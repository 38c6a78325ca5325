/*
 * Builds and configures one HTTP call to the storage service and maps its failures onto typed
 * exceptions. A subclass supplies the method, URI, query parameters, body and response parsing.
 * Execute combines these into an HttpWebRequestWrapper with headers and hands it to a Response
 * together with a body writer, a response processor and a tracer. The processor routes success to
 * ProcessResponseInternal and failure to ParseError, which throws either a CommunicationException
 * or a ServiceException subtype through ProcessError. RequestWithToken adds an Authorization
 * header and reports authentication failures to its token handler.
 */
using NLog;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.ServiceModel;
using System.Collections.Generic;
using Guard = Sync.Common.Contracts.Guard;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public abstract class Request<TResponse> : IRequest<TResponse>, IRequestTraceableToFile
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly Uri baseUri;
        /// <summary>
        /// Created once per instance, so every Execute on the same object sends, and traces under,
        /// the same X-Request-ID.
        /// </summary>
        private readonly string requestID = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Stays null unless ConfigureTrace runs before Execute; in that case null is what reaches
        /// the tracer.
        /// </summary>
        private IRequestTraceFileManager requestTraceFileManager;
        /// <summary>
        /// Assigned by Execute and read by ParseError, so an error can only be traced after Execute
        /// has run on this instance.
        /// </summary>
        private RequestTracer requestTracer;

        protected abstract RequestMethod Method { get; }

        protected Request(Uri baseUri)
        {
            Guard.NotNull(baseUri, "baseUri");

            this.baseUri = baseUri;
        }

        public Guid ClientID { get; set; }

        public TimeSpan KeepAlivePeriod { get; set; }

        public TimeSpan? Timeout { get; set; }

        public string UserAgent { get; set; }

        /// <summary>
        /// False for GET and HEAD, which makes RequestBodyWriter skip WriteRequestBody for them;
        /// every other method may send a body.
        /// </summary>
        protected bool CanHaveRequestBody
        {
            get { return !(Method.IsOneOf(RequestMethod.Get, RequestMethod.Head)); }
        }

        protected virtual string ContentType
        {
            get { return ""; }
        }

        /// <summary>
        /// Read each time Execute builds a tracer: Full when this class's NLog logger has Trace
        /// enabled, otherwise None.
        /// </summary>
        protected virtual TraceOptions TraceOptions
        {
            get
            {
                if (Logger.IsTraceEnabled)
                {
                    return Server.WebServices.StorageService.Client.Common.Impl.TraceOptions.Full;
                }
                else
                {
                    return Server.WebServices.StorageService.Client.Common.Impl.TraceOptions.None;
                }
            }
        }

        protected abstract Uri GetUri();

        public void ConfigureTrace(IRequestTraceFileManager requestTraceFileManager)
        {
            Guard.NotNull(requestTraceFileManager, "requestTraceFileManager");

            this.requestTraceFileManager = requestTraceFileManager;
        }

        /// <summary>
        /// Only assembles the call: the URI with its query string, the configured request and its
        /// headers, plus the helpers that write the body, read the response and trace, all handed
        /// to the returned Response.
        /// </summary>
        public virtual Response<TResponse> Execute()
        {
            var uriBuilder = new UriBuilder(GetUri());
            List<NameValue> queryStringParameters = GetQueryStringParameters();
            // Setting the builder's Query replaces any query already in GetUri's result, and every
            // '+' in the encoded string becomes %20.
            uriBuilder.Query = RequestHelpers.ToQueryString(queryStringParameters).Replace("+", "%20");
            var httpRequest = new HttpWebRequestWrapper(uriBuilder.Uri);

            // Runs before any headers are added, so an override of InitializeRequest sees no
            // custom headers yet.
            InitializeRequest(httpRequest);

            httpRequest.Headers.Add(GetHeaders());
            httpRequest.Headers.Add("X-Request-ID", requestID);
            // The method groups bind to this instance, so the processor calls back into the
            // subclass's ProcessResponse and ParseError overrides.
            var responseProcessor = new ResponseProcessor<TResponse>(ProcessResponseInternal, ParseError);
            var requestBodyWriter = new RequestBodyWriter(CanHaveRequestBody, WriteRequestBody);

            requestTracer = new RequestTracer(TraceOptions, requestID, requestTraceFileManager, Logger);

            return new Response<TResponse>(httpRequest, requestBodyWriter, responseProcessor, requestTracer);
        }

        protected virtual void InitializeRequest(HttpWebRequestWrapper httpRequest)
        {
            // Important note: to prevent the Expect 100-continue request header for larger upload,
            // which is automatically added to all POST requests larger than 256 bytes by .NET.
            // Failing to do so would render all 307 redirect-base uploads a failure because after receiving the
            // Expect 100-continue, the client issues another request instead of re-using the current one.
            httpRequest.ServicePoint.Expect100Continue = false;
            httpRequest.KeepAlive = true;
            // Converted to whole milliseconds: 90 seconds gives 90000, and the default zero period
            // gives 0.
            httpRequest.ServicePoint.MaxIdleTime = (int)KeepAlivePeriod.TotalMilliseconds;
            httpRequest.Method = Method.ToUpperString();

            if (Timeout.HasValue)
            {
                httpRequest.Timeout = (int)Timeout.Value.TotalMilliseconds;
            }
            httpRequest.UserAgent = UserAgent;
            httpRequest.AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip;
            // The empty string means no content type, so the header is set only when a subclass
            // overrides ContentType.
            if (ContentType != "")
            {
                httpRequest.ContentType = ContentType;
            }
        }

        protected virtual WebHeaderCollection GetHeaders()
        {
            return new WebHeaderCollection
            {
                { "X-Client-ID", ClientID.ToString() }
            };
        }

        protected virtual List<NameValue> GetQueryStringParameters()
        {
            return new List<NameValue>();
        }

        /// <summary>
        /// Joins with exactly one slash: a base ending in 'api/' and a relative '/files' both lose
        /// their slash and give 'api/files'.
        /// </summary>
        protected Uri GetUriFromRelative(string relativeUri)
        {
            return new Uri(string.Format("{0}/{1}", baseUri.ToString().TrimEnd('/'), relativeUri.TrimStart('/')));
        }

        /// <summary>
        /// Turns a failed call into an exception; with the ProcessError versions shown, every path
        /// ends in a throw.
        /// </summary>
        protected virtual void ParseError(WebException exception, HttpWebResponseWrapper httpResponse)
        {
            // Unavailable means the failure is neither Success nor ProtocolError (for example a
            // connection failure or a timeout), or the server answered 502, 503 or 504.
            bool isServiceUnavailable = exception.Status.IsOneOf(WebExceptionStatus.Success, WebExceptionStatus.ProtocolError) == false
                || (httpResponse != null && httpResponse.StatusCode.IsOneOf(HttpStatusCode.BadGateway, HttpStatusCode.GatewayTimeout, HttpStatusCode.ServiceUnavailable));
            // With no response, 500 is assumed, and that falls through to the default case below.
            HttpStatusCode actualCode = (httpResponse != null ? httpResponse.StatusCode : HttpStatusCode.InternalServerError);
            requestTracer.WriteErrorToTrace(string.Format("Response for {0} : {1} {2}. ", requestID, exception.Status, (int)actualCode) +
                                            string.Format("CommunicationException: {0}. Message: {1}.", isServiceUnavailable, exception.Message));

            // This path throws directly, so ProcessError and any token handler are not involved.
            if (isServiceUnavailable)
            {
                throw new CommunicationException("Storage service is unavailable: " + exception.Message, exception);
            }

            ServiceException serviceException;

            switch (actualCode)
            {
                case HttpStatusCode.Unauthorized:
                    var errorCode = RequestHelpers.ParseErrorCode(httpResponse);

                    // A null code is treated as an invalid password; PasswordChanged is kept, and
                    // any other code becomes InvalidCredentials.
                    if (errorCode == null || errorCode == StorageServiceErrorCode.InvalidPassword)
                    {
                        serviceException = new AuthenticationException(AuthenticationErrorCode.InvalidPassword);
                    }
                    else if (errorCode == StorageServiceErrorCode.PasswordChanged)
                    {
                        serviceException = new AuthenticationException(AuthenticationErrorCode.PasswordChanged);
                    }
                    else
                    {
                        serviceException = new AuthenticationException(AuthenticationErrorCode.InvalidCredentials);
                    }
                    break;
                case HttpStatusCode.Forbidden:
                    // Reuses the errorCode variable declared in the Unauthorized section, since
                    // all switch sections share one scope.
                    errorCode = RequestHelpers.ParseErrorCode(httpResponse);

                    // Null gives a plain AccessDeniedException with code Forbidden; Forbidden and
                    // FileServerSyncDisabled keep their code; WipeRequested becomes
                    // WipeRequestedException; other codes go to the generic helper.
                    if (errorCode == null)
                    {
                        serviceException = new AccessDeniedException();
                    }
                    else if (errorCode == StorageServiceErrorCode.Forbidden ||
                             errorCode == StorageServiceErrorCode.FileServerSyncDisabled)
                    {
                        serviceException = new AccessDeniedException(errorCode.Value);
                    }
                    else if (errorCode == StorageServiceErrorCode.WipeRequested)
                    {
                        serviceException = new WipeRequestedException();
                    }
                    else
                    {
                        serviceException = RequestHelpers.CreateServiceException(exception, actualCode, httpResponse);
                    }
                    break;
                default:
                    {
                        serviceException = RequestHelpers.CreateServiceException(exception, actualCode, httpResponse);
                        break;
                    }
            }

            // Goes through the virtual ProcessError so that subclasses can react before the
            // exception is thrown.
            ProcessError(serviceException);
        }

        /// <summary>
        /// Throws the mapped exception; overrides that add handling call this base version to keep
        /// the throw, as RequestWithToken does.
        /// </summary>
        protected virtual void ProcessError(ServiceException exception)
        {
            throw exception;
        }

        /// <summary>
        /// The revision is read from the response headers before the body is parsed, and both are
        /// packaged into a ServerResponse.
        /// </summary>
        protected ServerResponse<TResponse> ProcessResponseInternal(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            long revision = RequestHelpers.GetRevisionFromHeaders(httpResponse.Headers);
            TResponse content = ProcessResponse(httpResponse, responseStream);

            return new ServerResponse<TResponse>(revision, content);
        }

        /// <summary>
        /// The default ignores the body and yields null or zero, so a subclass that does not
        /// override it gets only the revision.
        /// </summary>
        protected virtual TResponse ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            return default(TResponse);
        }

        protected virtual void WriteRequestBody(Stream httpRequestStream)
        {
        }

        /// <summary>
        /// Adapts the two callbacks to IResponseProcessor. Success requires both a response and a
        /// stream, while ParseError accepts a null response, which the ParseError above treats as
        /// status 500.
        /// </summary>
        private class ResponseProcessor<T> : IResponseProcessor<T>
        {
            private readonly Func<HttpWebResponseWrapper, Stream, ServerResponse<T>> processResponseFunc;
            private readonly Action<WebException, HttpWebResponseWrapper> parseErrorAction;

            public ResponseProcessor(Func<HttpWebResponseWrapper, Stream, ServerResponse<T>> processResponseFunc, Action<WebException, HttpWebResponseWrapper> parseErrorAction)
            {
                Guard.NotNull(processResponseFunc, "processResponseFunc");
                Guard.NotNull(parseErrorAction, "parseErrorAction");

                this.processResponseFunc = processResponseFunc;
                this.parseErrorAction = parseErrorAction;
            }

            public ServerResponse<T> ProcessResponse(HttpWebResponseWrapper response, Stream stream)
            {
                Guard.NotNull(response, "response");
                Guard.NotNull(stream, "stream");

                return processResponseFunc(response, stream);
            }

            public void ParseError(WebException ex, HttpWebResponseWrapper responseWrapper)
            {
                Guard.NotNull(ex, "ex");

                parseErrorAction(ex, responseWrapper);
            }
        }

        /// <summary>
        /// Gates the body callback on CanWriteBody, so GET and HEAD requests never reach
        /// WriteRequestBody even if a subclass overrides it.
        /// </summary>
        private class RequestBodyWriter : IRequestBodyWriter
        {
            private readonly Action<Stream> requestBodyWriteAction;

            public RequestBodyWriter(bool canHaveRequestBody, Action<Stream> requestBodyWriteAction)
            {
                Guard.NotNull(requestBodyWriteAction, "requestBodyWriteAction");

                CanWriteBody = canHaveRequestBody;
                this.requestBodyWriteAction = requestBodyWriteAction;
            }

            public bool CanWriteBody { get; private set; }

            public void WriteRequestBody(Stream requestStream)
            {
                Guard.NotNull(requestStream, "requestStream");

                if (CanWriteBody)
                {
                    requestBodyWriteAction(requestStream);
                }
            }
        }
    }

    /// <summary>
    /// Set Token and InvalidTokenHandler before Execute, because GetHeaders reads Token and
    /// ProcessError calls the handler.
    /// </summary>
    public abstract class RequestWithToken<TResponse> : Request<TResponse>, IRequestWithToken<TResponse>
    {
        protected RequestWithToken(Uri baseUri) : base(baseUri)
        {
        }

        public InvalidRequestTokenHandler InvalidTokenHandler { get; set; }

        public string Token { get; set; }

        protected override void ProcessError(ServiceException exception)
        {
            // Any authentication failure, whatever its code, passes the token used for this call
            // to the handler, and the exception is then still thrown.
            if (exception is AuthenticationException)
            {
                InvalidTokenHandler.HandleInvalidToken(Token);
            }

            base.ProcessError(exception);
        }

        protected override WebHeaderCollection GetHeaders()
        {
            var headers = base.GetHeaders();
            // Adds Authorization to the headers from the base, which already hold X-Client-ID.
            var authentication = new Authentication.TokenAuthentication(Token);
            headers.Add("Authorization", authentication.GetHeader());

            return headers;
        }
    }
}
