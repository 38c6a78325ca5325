/*
 * Serves the Thrift services over HTTP on localhost. Each HTTP request becomes one Thrift
 * connection whose messages are JSON-encoded. StartAcceptingConnections settles a port and starts
 * an HttpListener on it. It then writes the process id and port to a server info file so local
 * clients can find the server, and only then hands over to the base class.
 * StopAcceptingConnections deletes that file before it stops the listener.
 */
namespace Sync.Desktop.Core.Thrift.Server.Impl
{
    using System;
    using System.Diagnostics;
    using System.Net;

    using Sync.Desktop.Core.Thrift.Common;
    using Sync.Desktop.Core.Thrift.Common.Notifications;

    using global::Thrift.Protocol;
    using global::Thrift.Transport;

    using Logger = NLog.Logger;
    using LogManager = NLog.LogManager;
    using Sync.Common.Utils.Extensions;

    public class HttpThriftServer : ThriftServerBase<HttpThriftServerConfiguration, IHttpThriftServiceNotificationManager>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        private ThriftServerInfoFile serverInfoFile;

        private HttpListener httpListener;

        private int portNumber;


        public HttpThriftServer(
            ISyncServiceHandler syncServiceHandler, 
            IManagementServiceHandler managementServiceHandler,
            ITestingServiceHandler testingServiceHandler,
            IHttpThriftServiceNotificationManager notificationManager,
            IHttpThriftServerConfigurationProvider configurationProvider)
            : base(syncServiceHandler, managementServiceHandler, testingServiceHandler, notificationManager, configurationProvider.GetConfiguration(), ClassLogger)
        {
        }

        protected override Connection DoAcceptConnection()
        {
            // GetContext blocks until a request arrives. The loop below keeps blocking until a
            // request comes without an Origin header, and it answers each rejected request with
            // 403 and closes it.
            var context = this.httpListener.GetContext();
            // A browser names the page's origin; no web page may call these services.
            while (context.Request.Headers["Origin"] != null)
            {
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                context.Response.Close();
                context = this.httpListener.GetContext();
            }
            // The request body feeds the Thrift input and the response body takes its output, so a
            // Connection lasts for a single HTTP request.
            var connection = new Connection(new TStreamTransport(context.Request.InputStream, context.Response.OutputStream));
            return connection;
        }

        protected override TProtocol GetProtocol(TTransport transport)
        {
            return new TJSONProtocol(transport);
        }

        protected override void StartAcceptingConnections()
        {
            // The port must be settled before the listener is built from it and before it is
            // written to the info file.
            this.InitializePortForListener();
            this.httpListener = this.CreateAndStartHttpListener();

            // The file is written only after the listener has started, so a client that reads it
            // finds a port that is already listening.
            this.serverInfoFile = new ThriftServerInfoFile(this.Configuration.ServerInfoFilePath);
            this.serverInfoFile.WriteServerInfo(new ThriftServerInfo
            {
                ProcessId = Process.GetCurrentProcess().Id,
                Port = this.portNumber,
                OfficePluginProtocolVersion = 7,
                ShellExtensionsProtocolVersion = 5
            });

            base.StartAcceptingConnections();
        }

        protected override void StopAcceptingConnections()
        {
            if (this.serverInfoFile != null)
            {
                try
                {
                    this.Logger.Info("Deleting server info file.");
                    this.serverInfoFile.Clear();
                }
                catch (Exception e)
                {
                    this.Logger.Error(e, "Cannot delete server info file.");
                }
            }

            // The listener is stopped even when clearing the info file failed, because that
            // failure is only logged.
            httpListener.Stop();

            base.StopAcceptingConnections();
        }

        private HttpListener CreateAndStartHttpListener()
        {
            var httpListener = new HttpListener()
            {
                Prefixes = { string.Format("http://localhost:{0}/", this.portNumber) }
            };
            httpListener.Start();
            return httpListener;
        }

        private void InitializePortForListener()
        {
            this.portNumber = this.Configuration.Port != 0 ? this.Configuration.Port : ServerUtils.GetFreePort();
        }
    }
}
