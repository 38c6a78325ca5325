/*
 * Accepts Thrift client connections over a Windows named pipe and creates one new pipe instance
 * for each connection. Each call to the DoAcceptConnection override builds a pipe stream whose
 * access list allows only the current user, the built-in Administrators group and LocalSystem. It
 * then waits for a client under the shared cancellation token and wraps the connected stream in a
 * NamedPipeThriftTransport. If the wait fails or is cancelled, the stream is closed and the
 * exception is rethrown.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Thrift.Common;
using Sync.Desktop.Core.Thrift.Common.Notifications;
using NLog;

namespace Sync.Desktop.Core.Thrift.Server.Impl
{
	public class NamedPipeThriftServer : ThriftServerBase<NamedPipeThriftServerConfiguration, INamedPipeThriftServiceNotificationManager>
	{
		/// <summary>
		/// Passed as maxNumberOfServerInstances; 254 is the largest explicit count
		/// NamedPipeServerStream accepts, so that many instances of this pipe name may exist at
		/// once.
		/// </summary>
		private const int MaxConnections = 254; // 254 - technically configured maximum connections == limit on pending connections.
		private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(1);
		private const int InBufferSize = 4096;
		private const int OutBufferSize = 4096;
		private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

		public NamedPipeThriftServer(
			ISyncServiceHandler syncServiceHandler,
			IManagementServiceHandler managementServiceHandler,
			ITestingServiceHandler testingServiceHandler,
			INamedPipeThriftServiceNotificationManager notificationManager,
			INamedPipeThriftServerConfigurationProvider configurationProvider) :
			base(
				syncServiceHandler,
				managementServiceHandler,
				testingServiceHandler,
				notificationManager,
				configurationProvider.GetConfiguration(),
				ClassLogger)
		{
		}

		protected override Connection DoAcceptConnection()
		{
			var token = CancellationTokenSource.Token;

			var serverStream = CreateServerStream();
			try
			{
				// Checking the token first means a server that is already cancelled does not start
				// a wait.
				token.ThrowIfCancellationRequested();
				// WaitForConnection blocks, so it runs through StartOnAnotherThread.
				// Task.Wait(token) then throws OperationCanceledException as soon as the token is
				// cancelled, which lands in the catch below.
				Task.Factory.StartOnAnotherThread(serverStream.WaitForConnection, token).Wait(token);
				return new Connection(new NamedPipeThriftTransport(serverStream));
			}
			catch
			{
				if (serverStream != null)
					TryCloseServerStream(serverStream);
				// The original exception reaches the caller, and the stream has already been
				// closed.
				throw;
			}
		}

		/// <summary>
		/// Close failures are only logged, so the exception being rethrown by DoAcceptConnection is
		/// not replaced.
		/// </summary>
		private static void TryCloseServerStream(NamedPipeServerStream serverStream)
		{
			try
			{
				serverStream.Close();
			}
			catch (Exception ex)
			{
				ClassLogger.Warn(ex, "Error while closing server stream.");
			}
		}

		private NamedPipeServerStream CreateServerStream()
		{
			var pipeSecurity = new PipeSecurity();
			PipeAccessRule currentUserAccessRule;
			// The identity is disposed as soon as its user SID has been read into the rule.
			using (WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent())
				currentUserAccessRule = new PipeAccessRule(windowsIdentity.User, PipeAccessRights.FullControl, AccessControlType.Allow);
			pipeSecurity.AddAccessRule(currentUserAccessRule);
			var administratorsAccessRule = new PipeAccessRule(
				new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
				PipeAccessRights.FullControl,
				AccessControlType.Allow);
			pipeSecurity.AddAccessRule(administratorsAccessRule);
			var localSystemAccessRule = new PipeAccessRule(
				new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
				PipeAccessRights.FullControl,
				AccessControlType.Allow);
			pipeSecurity.AddAccessRule(localSystemAccessRule);

			// Byte mode with InOut direction carries both Thrift requests and replies;
			// PipeOptions.None makes the stream synchronous, with 4096-byte buffers each way.
			return new NamedPipeServerStream(
				Configuration.PipeName,
				PipeDirection.InOut,
				MaxConnections,
				PipeTransmissionMode.Byte,
				PipeOptions.None,
				InBufferSize,
				OutBufferSize,
				pipeSecurity);
		}
	}
}
