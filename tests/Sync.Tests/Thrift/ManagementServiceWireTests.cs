using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Sync.Desktop.Core.Thrift.Common.Gen;
using Thrift;
using Thrift.Protocol;
using Thrift.Transport;
using Xunit;

namespace Sync.Tests.Thrift
{
    /// <summary>
    /// The generated ManagementService client and processor talking over a real TCP socket, multiplexed under
    /// "Management" as the server registers it, with the binary protocol (TCP server) and the JSON protocol (HTTP server).
    /// </summary>
    public class ManagementServiceWireTests : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly FakeManagementHandler handler = new FakeManagementHandler();
        private TcpClient client;

        public void Dispose()
        {
            client?.Close();
            listener.Stop();
        }

        private ManagementService.Client Connect(string protocol)
        {
            Func<TTransport, TProtocol> create = t => protocol == "json" ? new TJSONProtocol(t) : (TProtocol) new TBinaryProtocol(t);
            listener.Start();
            var server = new Thread(() =>
            {
                using (var socket = listener.AcceptTcpClient())
                {
                    var stream = socket.GetStream();
                    var transport = new TStreamTransport(stream, stream);
                    var processor = new TMultiplexedProcessor();
                    processor.RegisterProcessor("Management", new ManagementService.Processor(handler));
                    try
                    {
                        var input = create(transport);
                        var output = create(transport);
                        while (processor.Process(input, output)) { }
                    }
                    catch (TTransportException) { }
                }
            }) { IsBackground = true };
            server.Start();

            client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint) listener.LocalEndpoint).Port);
            var clientStream = client.GetStream();
            return new ManagementService.Client(new TMultiplexedProtocol(create(new TStreamTransport(clientStream, clientStream)), "Management"));
        }

        [Theory]
        [InlineData("binary")]
        [InlineData("json")]
        public void StructsAndStringsTravelBothWays(string protocol)
        {
            var service = Connect(protocol);

            service.setSpeedLimits(new SpeedLimits { UploadLimit = 512, DownloadLimit = 0 });
            var limits = service.getSpeedLimits();

            Assert.Equal(512, limits.UploadLimit);
            Assert.Equal(0, limits.DownloadLimit);
            Assert.Equal("4.2.1 \"beta\" \u00e9", service.getApplicationVersion());
        }

        [Theory]
        [InlineData("binary")]
        [InlineData("json")]
        public void DeclaredExceptionReachesTheCallerAndUndeclaredOneBecomesInternalError(string protocol)
        {
            var service = Connect(protocol);

            var authentication = Assert.Throws<AuthenticationException>(() => service.login("user", "wrong"));
            Assert.Equal(LoginError.InvalidCredentials, authentication.Reason);

            var internalError = Assert.Throws<TApplicationException>(() => service.getState());
            Assert.Equal(TApplicationException.ExceptionType.InternalError, internalError.Type);

            // The connection goes on serving after both.
            Assert.Equal(0, service.getSpeedLimits().UploadLimit);
        }

        private class FakeManagementHandler : ManagementService.ISync
        {
            private SpeedLimits speedLimits = new SpeedLimits { UploadLimit = 0, DownloadLimit = 0 };

            public void setSpeedLimits(SpeedLimits limits) { speedLimits = limits; }
            public SpeedLimits getSpeedLimits() { return speedLimits; }
            public string getApplicationVersion() { return "4.2.1 \"beta\" \u00e9"; }
            public void login(string userName, string password) { throw new AuthenticationException { Reason = LoginError.InvalidCredentials }; }
            public ApplicationStateInfo getState() { throw new InvalidOperationException("not running"); }

            public string getUnifiedLoginPageUri(string loginHint) { throw new NotSupportedException(); }
            public string getUnifiedLoginRedirectUri() { throw new NotSupportedException(); }
            public void loginByAccessCode(string podId, string accessCode, UnifiedLoginExternalUrls unifiedLoginExternalUrls) { throw new NotSupportedException(); }
            public void shutdown() { throw new NotSupportedException(); }
            public void restart() { throw new NotSupportedException(); }
            public void unlinkShutdownAndKeepLocalData() { throw new NotSupportedException(); }
            public void unlinkRestartAndKeepLocalData() { throw new NotSupportedException(); }
            public void unlinkShutdownAndRemoveLocalData() { throw new NotSupportedException(); }
            public void unlinkRestartAndRemoveLocalData() { throw new NotSupportedException(); }
            public UserLoginData getUserLoginData() { throw new NotSupportedException(); }
            public ClientInfo getCurrentClientInfo() { throw new NotSupportedException(); }
            public CurrentUserInfo getCurrentUserInfo() { throw new NotSupportedException(); }
            public DiagnosticReportInfo beginCreateAndSendDiagnosticReport() { throw new NotSupportedException(); }
            public DiagnosticReportInfo beginCreateDiagnosticReportWithoutSending() { throw new NotSupportedException(); }
            public DiagnosticReportInfo getDiagnosticReportInfo(string id) { throw new NotSupportedException(); }
            public string saveCurrentIssuesReportToFile() { throw new NotSupportedException(); }
            public List<SyncIssueInfo> getSyncIssueList() { throw new NotSupportedException(); }
            public void reportSyncIssueWithoutAffectedItem(SyncIssueTypes type) { throw new NotSupportedException(); }
            public void reportSyncIssueWithoutAffectedItemFixed(SyncIssueTypes type) { throw new NotSupportedException(); }
            public void setMaxSafeItemsCount(int value) { throw new NotSupportedException(); }
            public void setUpdateServiceUrlAndReportInfo(string updateServiceUrl) { throw new NotSupportedException(); }
            public string getDiagnosicServiceBaseUrl() { throw new NotSupportedException(); }
            public AccessToken getCurrentAccessToken() { throw new NotSupportedException(); }
            public WeblinkPolicyRule getReadWeblinkPolicy() { throw new NotSupportedException(); }
            public void enableDesktopPlugin(DesktopPluginType desktopPluginType) { throw new NotSupportedException(); }
            public void disableDesktopPlugin(DesktopPluginType desktopPluginType) { throw new NotSupportedException(); }
            public DesktopPluginStatus getDesktopPluginStatus(DesktopPluginType desktopPluginType) { throw new NotSupportedException(); }
        }
    }
}
