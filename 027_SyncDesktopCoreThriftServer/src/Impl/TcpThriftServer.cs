/*
 * Serves Thrift over a TCP socket bound to the IPv4 loopback address. StartAcceptingConnections
 * must run first: it creates the listening socket, reads the port actually bound, and writes a
 * server info file with the process id, port and protocol versions before the base begins
 * accepting. Each DoAcceptConnection call blocks in Accept, sets timeouts and NoDelay on the
 * client socket, and wraps it in a TStreamTransport. StopAcceptingConnections and DoStop both
 * clear the info file, cancel the shared token and close the listener before handing off to the
 * base.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Sync.Desktop.Core.Thrift.Common;
using Sync.Desktop.Core.Thrift.Common.Notifications;
using global::Thrift.Transport;
using NLog;

namespace Sync.Desktop.Core.Thrift.Server.Impl
{
	public class TcpThriftServer : ThriftServerBase<TcpThriftServerConfiguration, ITcpThriftServiceNotificationManager>
	{
		private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(1);
		private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

		private ThriftServerInfoFile serverInfoFile;
		private IPEndPoint localEndPoint;
		private Socket serverSocket;

		private TimeSpan Timeout
		{
			// A null configured timeout falls back to one minute, which the client sockets receive
			// as 60000 ms.
			get { return Configuration.Timeout ?? DefaultTimeout; }
		}

		public TcpThriftServer(
			ISyncServiceHandler syncServiceHandler,
			IManagementServiceHandler managementServiceHandler,
			ITestingServiceHandler testingServiceHandler,
			ITcpThriftServiceNotificationManager notificationManager,
			ITcpThriftServerConfigurationProvider configurationProvider) :
			base(
				syncServiceHandler,
				managementServiceHandler,
				testingServiceHandler,
				notificationManager,
				configurationProvider.GetConfiguration(),
				ClassLogger)
		{
		}

		protected override void StartAcceptingConnections()
		{
			serverSocket = CreateServerSocket();
			// Read after Bind, this gives the real port; if the configured port is 0, this is
			// where the port chosen by the OS becomes known.
			localEndPoint = ((IPEndPoint) serverSocket.LocalEndPoint);
			Logger.Info("Listening on port {0}.", localEndPoint.Port);

			Logger.Debug("Writing server info file.");
			// The file is written before base.StartAcceptingConnections, so the published port
			// already has a listening socket behind it.
			serverInfoFile = new ThriftServerInfoFile(Configuration.ServerInfoFilePath);
			serverInfoFile.WriteServerInfo(new ThriftServerInfo
			{
				ProcessId = Process.GetCurrentProcess().Id,
				Port = localEndPoint.Port,
				OfficePluginProtocolVersion = 7,
				ShellExtensionsProtocolVersion = 5
			});

			base.StartAcceptingConnections();
		}

		protected override void StopAcceptingConnections()
		{
			// The file is null if StartAcceptingConnections never reached its creation.
			if (serverInfoFile != null)
			{
				try
				{
					serverInfoFile.Clear();
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Cannot delete server info file.");
				}
			}

			CancellationTokenSource.Cancel();
			// Closing the listener makes a blocked Accept in DoAcceptConnection throw, which ends
			// the wait for clients.
			TryCloseSocket(serverSocket);
			base.StopAcceptingConnections();
		}

		protected override void DoStop()
		{
			if (serverInfoFile != null)
			{
				try
				{
					serverInfoFile.Clear();
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Cannot delete server info file.");
				}
			}

			CancellationTokenSource.Cancel();
			TryCloseSocket(serverSocket);

			base.DoStop();
		}

		protected override Connection DoAcceptConnection()
		{
			Socket clientSocket = null;
			try
			{
				clientSocket = serverSocket.Accept();
				clientSocket.ReceiveTimeout = (int) Timeout.TotalMilliseconds;
				clientSocket.SendTimeout = (int) Timeout.TotalMilliseconds;
				clientSocket.NoDelay = true;

				// ownsSocket is true, so disposing the stream closes the client socket. The same
				// stream serves as the transport's input and output.
				var stream = new NetworkStream(clientSocket, true);
				return new Connection(new TStreamTransport(stream, stream));
			}
			catch (Exception)
			{
				// A socket that was accepted but failed setup is closed before rethrowing, so it
				// is not left open.
				if (clientSocket != null)
					TryCloseSocket(clientSocket);
				throw;
			}
		}

		private static void TryCloseSocket(Socket socket)
		{
			try
			{
				socket.Close();
			}
			catch (Exception ex)
			{
				ClassLogger.Warn(ex, "Error while closing socket.");
			}
		}

		private Socket CreateServerSocket()
		{
			// Loopback IPv4 only, so only processes on this machine can connect.
			var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
			{
				NoDelay = true
			};
			socket.Bind(new IPEndPoint(IPAddress.Loopback, Configuration.Port));
			const int pendingConnectionsLimit = 10000;
			// A failed Listen closes the already bound socket before rethrowing. A failed Bind
			// throws before this point.
			try
			{
				socket.Listen(pendingConnectionsLimit); // 10000 - Ничего не делать. По сути бесконечно. Главное, чтобы не 255.
			}
			catch (SocketException)
			{
				TryCloseSocket(socket);
				throw;
			}

			return socket;
		}
	}
}
