/*
 * Starts the TCP RPC server in-process with real service handlers over a temporary application
 * folder and a local configuration repository. It then connects a binary-protocol socket client to
 * the port the server wrote to an info file. Each test wraps the shared protocol in multiplexed
 * clients and calls the Management or Sync service; one test also starts the HTTP server and posts
 * JSON-encoded requests to it. The constructor follows the start order noted at the Start call.
 * Dispose closes the socket, stops the server and checks that the info file is gone. Fake<T> stubs
 * interfaces through a RealProxy that answers by method name.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using AccessToken = Sync.Common.Entities.AccessToken;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Impl;
using Sync.Desktop.Core.Common.Cryptography.Impl;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl;
using Sync.Desktop.Core.Configuration.Impl.Local;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Thrift.Common;
using Sync.Desktop.Core.Thrift.Common.Gen;
using Sync.Desktop.Core.Thrift.Common.Notifications;
using Sync.Desktop.Core.Thrift.Server;
using Sync.Desktop.Core.Thrift.Server.Impl;
using Sync.Desktop.Core.Thrift.Server.Impl.Configuration;
using Thrift.Protocol;
using Thrift.Transport;
using Xunit;
using AppEntities = Sync.Desktop.Core.Application.Entities;

namespace Sync.Tests.Thrift
{
    /// <summary>
    /// The TCP server started as the application starts it (Start, then the extended API), with the real handlers and
    /// configuration manager; a client of the generated code finds its port in the RpcServerInfo file and calls it over a
    /// socket with the binary protocol, multiplexed under the service names. The HTTP server (by setting) answers JSON.
    /// </summary>
    public class RpcServerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID in "N" format (32 hex digits, no
        /// hyphens) gives every test its own folder, repository and server.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rpc-" + Guid.NewGuid().ToString("N"));
        private readonly SettingsManager settings;
        private readonly SyncServiceHandler syncHandler;
        private readonly ManagementServiceHandler managementHandler;
        private readonly TestingServiceHandler testingHandler;
        private readonly TcpThriftServer server;
        /// <summary>
        /// Created with the instance but connected only after the server has written its port.
        /// </summary>
        private readonly TcpClient socket = new TcpClient();
        /// <summary>
        /// Shared by every client in a test; each TMultiplexedProtocol wrapper adds its service
        /// name to the messages it writes.
        /// </summary>
        private readonly TProtocol protocol;

        public RpcServerTests()
        {
            Directory.CreateDirectory(folder);
            // Both server configuration providers read these settings; the info files are looked
            // up under ApplicationFolderPath, which is the temporary folder.
            settings = new SettingsManager(new ApplicationSettings { ApplicationFolderPath = folder, SyncFolderPath = Path.Combine(folder, "Sync"), EnableTcpServer = true });
            var repository = new LocalConfigurationRepository(new DbConnectionFactory(), new SymmetricEncryptor(new AesAlgorithmFactory()));
            // The repository is initialized on the folder here and started only after the server,
            // in the order below.
            repository.Initialize(folder);
            var configurationManager = new ConfigurationManager(repository, new ApplicationDefaultConfigurationProvider(settings));
            // Every call on this item manager returns null; the same instance backs both the
            // processors and the testing handler.
            var itemManager = Fake<IItemManager>.Of(method => null);
            // The application service factory always reports Syncing with substate Disabled, which
            // is the state the getState assertions expect.
            var processors = new Processors(configurationManager, itemManager,
                () => Fake<ISyncEngineApplicationService>.Of(method => new AppEntities.ApplicationStateInfo(AppEntities.ApplicationState.Syncing, AppEntities.ApplicationSubstate.Disabled)));

            syncHandler = new SyncServiceHandler(processors);
            managementHandler = new ManagementServiceHandler(processors);
            testingHandler = new TestingServiceHandler(itemManager);
            // The notification manager is a stub whose every call returns null.
            server = new TcpThriftServer(syncHandler, managementHandler, testingHandler, Fake<ITcpThriftServiceNotificationManager>.Of(method => null), new TcpThriftServerConfigurationProvider(settings));
            // The application's order: the server, the configuration repository and manager, the login, then the extended API.
            ((IService) server).Start();
            repository.Start();
            configurationManager.Start();
            configurationManager.LoadLocalConfiguration();
            // A fresh GUID identity with token credentials stands in for the signed-in user that
            // the extended API is started after.
            configurationManager.SetUserConfiguration(new UserConfiguration(new GuidIdentity(Guid.NewGuid()), "user@example.com", new TokenCredentials(new AccessToken("token")), "User", null, 1));
            server.StartExtendedApi();

            int port;
            // The Assert makes construction fail if the server wrote no readable port.
            Assert.True(new ThriftServerInfoFile(Path.Combine(folder, "RpcServerInfo")).TryReadPort(out port));
            socket.Connect("127.0.0.1", port);
            // A 30-second receive timeout makes a call that never gets a reply fail instead of
            // hanging the run.
            socket.ReceiveTimeout = 30000;
            // The socket's single stream serves as both the input and the output of the transport.
            protocol = new TBinaryProtocol(new TStreamTransport(socket.GetStream(), socket.GetStream()));
        }

        public void Dispose()
        {
            socket.Close();
            ((IService) server).Stop();
            // Stopping the server must remove its info file; this is checked before the folder is
            // deleted.
            Assert.False(File.Exists(Path.Combine(folder, "RpcServerInfo")));
            // The delete is recursive, so the repository files and the Sync folder path go with
            // it.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ManagementServiceAnswersStateVersionAndSpeedLimits()
        {
            // The name "Management" must match the name the server registered the service under,
            // or the call is not routed.
            var management = new ManagementService.Client(new TMultiplexedProtocol(protocol, "Management"));

            var state = management.getState();
            Assert.Equal(ApplicationState.Syncing, state.State);
            Assert.Equal(ApplicationSubstate.Disabled, state.Substate);
            Assert.Equal(typeof(ManagementServiceHandler).Assembly.GetName().Version.ToString(3), management.getApplicationVersion());

            // The values read back come from the same server after the set call, showing the
            // limits are stored between calls.
            management.setSpeedLimits(new SpeedLimits { UploadLimit = 512, DownloadLimit = 64 });
            var limits = management.getSpeedLimits();
            Assert.Equal(512, limits.UploadLimit);
            Assert.Equal(64, limits.DownloadLimit);
        }

        [Fact]
        public void UnknownPathComesBackAsNotFoundExceptionAndTheConnectionGoesOn()
        {
            var sync = new SyncService.Client(new TMultiplexedProtocol(protocol, "Sync"));

            // The path lies under the Sync folder but names no file; the service's declared
            // exception is read back on the client and thrown there.
            Assert.Throws<NotFoundException>(() => sync.getItemInfoByLocalPath(Path.Combine(folder, "Sync", "nowhere.txt")));
            // A second call on the same socket, to the other service, proves the exception did not
            // end the connection.
            Assert.Equal(ApplicationState.Syncing, new ManagementService.Client(new TMultiplexedProtocol(protocol, "Management")).getState().State);
        }

        [Fact]
        public void HttpServerAnswersOneJsonCallPerRequestAndRefusesACallFromAWebPage()
        {
            // A separate server built on the same handlers and settings; it writes its own
            // HttpServerInfo file.
            var http = new HttpThriftServer(syncHandler, managementHandler, testingHandler, Fake<IHttpThriftServiceNotificationManager>.Of(method => null), new HttpThriftServerConfigurationProvider(settings));
            ((IService) http).Start();
            try
            {
                int port;
                Assert.True(new ThriftServerInfoFile(Path.Combine(folder, "HttpServerInfo")).TryReadPort(out port));
                var request = new MemoryStream();
                // The transport has no input and writes into the memory stream, so send_getState
                // only serializes the JSON request, and the same bytes are posted twice below.
                new ManagementService.Client(new TMultiplexedProtocol(new TJSONProtocol(new TStreamTransport(null, request)), "Management")).send_getState();

                using (var page = new WebClient())
                {
                    // An Origin header marks the request as coming from a web page; the server
                    // must answer 403 Forbidden.
                    page.Headers.Add("Origin", "http://example.com");
                    // WebClient throws WebException for a non-success status; its Response carries
                    // the status code.
                    var refused = Assert.Throws<WebException>(() => page.UploadData("http://localhost:" + port + "/", request.ToArray()));
                    Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse) refused.Response).StatusCode);
                }
                using (var web = new WebClient())
                {
                    // Without an Origin header the request is accepted and the body holds the JSON
                    // reply.
                    var response = new MemoryStream(web.UploadData("http://localhost:" + port + "/", request.ToArray()));
                    var reply = new TJSONProtocol(new TStreamTransport(response, null));
                    // recv_getState only reads, so the reply is decoded from the response bytes
                    // without sending anything.
                    Assert.Equal(ApplicationState.Syncing, new ManagementService.Client(reply, reply).recv_getState().State);
                }
            }
            finally
            {
                ((IService) http).Stop();
            }
        }

        /// <summary>
        /// Returns the one settings object it was given, so both configuration providers see the
        /// same values.
        /// </summary>
        private sealed class SettingsManager : IApplicationSettingsManager
        {
            private readonly ApplicationSettings settings;

            public SettingsManager(ApplicationSettings settings)
            {
                this.settings = settings;
            }

            public ApplicationSettings GetSettings()
            {
                return settings;
            }
        }

        /// <summary>The processors the handlers reach, registered as the application's providers register them.</summary>
        private sealed class Processors : ThriftServiceHandlerProcessorProviderBase, IManagementServiceHandlerProcessorsProvider, ISyncServiceHandlerProcessorsProvider
        {
            /// <summary>
            /// The configuration manager and the item manager are registered as processors; the
            /// base class takes the application service factory.
            /// </summary>
            public Processors(IConfigurationManager configurationManager, IItemManager itemManager, Func<ISyncEngineApplicationService> applicationService)
                : base(applicationService)
            {
                RegisterProcessor(configurationManager);
                RegisterProcessor(itemManager);
            }
        }

        /// <summary>An interface whose every call answers what the given function returns for the method's name.</summary>
        private sealed class Fake<T> : RealProxy
        {
            /// <summary>
            /// Maps the name of the called method to the value the call returns.
            /// </summary>
            private readonly Func<string, object> answer;

            private Fake(Func<string, object> answer) : base(typeof(T))
            {
                this.answer = answer;
            }

            public static T Of(Func<string, object> answer)
            {
                // GetTransparentProxy returns an object that implements T, and calls on it are
                // routed to Invoke.
                return (T) new Fake<T>(answer).GetTransparentProxy();
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage) message;
                // The answer becomes the return value with no out arguments (null, count 0), and
                // the caller's logical call context is handed back.
                return new ReturnMessage(answer(call.MethodName), null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
