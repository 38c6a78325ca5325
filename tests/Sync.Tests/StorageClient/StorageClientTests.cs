using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.Time;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.ContactService.Impl;
using Sync.Server.WebServices.StorageService.Client.KmsService;
using Sync.Server.WebServices.StorageService.Client.KmsService.Impl;
using Sync.Server.WebServices.StorageService.Client.MessageBus;
using Sync.Server.WebServices.StorageService.Client.MessageBus.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl;
using Sync.Server.WebServices.Websocket;
using Sync.Tests.ServiceClients;
using Xunit;

namespace Sync.Tests.StorageClient
{
	/// <summary>
	/// The storage clients (HttpWebRequest stack) against the storage-server stand-in, wired as the application wires them.
	/// </summary>
	public class StorageClientTests : IClassFixture<StorageServerFixture>
	{
		private readonly StorageServerFixture server;
		/// <summary>
		/// There is one manager per test instance, so a test that spoils the token affects only
		/// itself.
		/// </summary>
		private readonly DefaultAuthTokenManager tokenManager = new DefaultAuthTokenManager(TimeSpan.FromDays(1));
		private readonly DefaultServiceClientConfigurationManager configuration = new DefaultServiceClientConfigurationManager();
		private readonly StorageServiceClient storage;
		private readonly string identity;

		public StorageClientTests(StorageServerFixture server)
		{
			this.server = server;
			JObject user = SignIn();
			// The identity is the user's root on the server; folders and event subscriptions are
			// built under /identity.
			identity = (string)user["identity"];

			configuration
				.SetStorageServiceUri(server.BaseUri)
				.SetKmsUri(server.BaseUri)
				.SetMessageBusUri(new Uri("ws://" + server.BaseUri.Authority + "/message_bus"))
				.SetClientInfo(new Sync.Common.Entities.Client(Guid.NewGuid(), "desktop", "1.0.0.0", "host", "model", "mac", "10"))
				.SetRequestTimeout(TimeSpan.FromMinutes(1));

			var keyManager = new KeyManager(
				new KmsServiceClient(tokenManager, configuration, null),
				new ContactServiceClient(tokenManager, configuration, null));
			storage = new StorageServiceClient(tokenManager, configuration, new CryptoAlgorithmsManager(keyManager), keyManager, null);
		}

		[Fact]
		public void UploadedFileIsListedAndDownloadsToTheSameContent()
		{
			ServerPath folder = NewFolder();
			byte[] content = Content(100000);
			ServerPath file = new ServerPath(folder + "/report.bin");

			var upload = storage.UploadFile(FileInfo(file, content), new MemoryStream(content), null, null, CancellationToken.None);

			Assert.True(upload.Data.IsCompleted);
			// The listing is disposable and gives its entries in batches; SelectMany flattens them
			// before the one file is picked.
			using (var listing = storage.BeginGetFolderEntries(folder))
			{
				var entry = (ServerFileInfo)listing.Result.Data.SelectMany(b => b).Single(e => e.ServerPath == file);
				// The listed hash is the lowercase hex SHA-256 of the content, the same form
				// FileInfo sent.
				Assert.Equal(Sha256(content), entry.Hash.ToString());
			}

			var downloaded = new MemoryStream();
			// DownloadFile writes into the stream and returns the file's info, whose hash is
			// checked as well.
			var download = (ServerFileInfo)storage.DownloadFile(file, downloaded, null, null, CancellationToken.None).Data;
			Assert.Equal(content, downloaded.ToArray());
			Assert.Equal(Sha256(content), download.Hash.ToString());
		}

		[Fact]
		public void EmptyFileUploadsInOneRequestAndDownloadsEmpty()
		{
			ServerPath file = new ServerPath(NewFolder() + "/empty.txt");

			// A zero-length file goes through the same upload and download calls and has to come
			// back empty.
			storage.UploadFile(FileInfo(file, new byte[0]), new MemoryStream(), null, null, CancellationToken.None);

			var downloaded = new MemoryStream();
			storage.DownloadFile(file, downloaded, null, null, CancellationToken.None);
			Assert.Equal(0, downloaded.Length);
		}

		[Fact]
		public void InterruptedDownloadResumesFromItsSavedState()
		{
			ServerPath file = new ServerPath(NewFolder() + "/large.bin");
			// 3 * 1024 * 1024 + 5 is 3,145,733 bytes; the test relies on parts following the
			// first, so that cancelling leaves a download to resume.
			byte[] content = Content(3 * 1024 * 1024 + 5);
			storage.UploadFile(FileInfo(file, content), new MemoryStream(content), null, null, CancellationToken.None);

			var partial = new MemoryStream();
			string savedState = null;
			var cancellation = new CancellationTokenSource();
			// On the first processed part the handler keeps the crypto state as a string and
			// cancels, so the download stops right after that part.
			EventHandler<CryptoFilePartProcessedArgs> onState = (sender, args) =>
			{
				savedState = args.CryptoState.ToString();
				cancellation.Cancel();
			};
			// ThrowsAny also accepts TaskCanceledException and other subclasses of
			// OperationCanceledException.
			Assert.ThrowsAny<OperationCanceledException>(() => storage.DownloadFile(file, partial, null, onState, cancellation.Token));
			Assert.NotNull(savedState);

			// Resuming continues into the same stream from the saved state; the hash of the whole
			// content proves nothing is lost or doubled.
			storage.ResumeDownloadFile(file, partial, null, savedState, null, CancellationToken.None);

			Assert.Equal(Sha256(content), Sha256(partial.ToArray()));
		}

		[Fact]
		public void UploadIsFollowedByAnEventWhenPolling()
		{
			ServerPath folder = NewFolder();
			// The folder's revision read before the upload is the starting point, so the upload's
			// event lies after it.
			long revision = storage.FolderExists(folder).Revision.Value;
			ServerPath file = new ServerPath(folder + "/polled.txt");

			// Content(10) is called twice, but seeding by length makes both arrays equal, so the
			// stated hash matches the stream.
			storage.UploadFile(FileInfo(file, Content(10)), new MemoryStream(Content(10)), null, null, CancellationToken.None);

			// Events are asked for the whole user root from that revision; one file space comes
			// back, and its events include the upload.
			var events = storage.GetEvents(new[] { new FileSpaceRevision(new ServerPath("/" + identity), revision, null) }, 0, 0);
			Assert.Contains(events.FileSpaceEvents.Single().Events, e => e.Path == file);
		}

		[Fact]
		public void UploadIsFollowedByAnEventOnTheMessageBus()
		{
			ServerPath folder = NewFolder();
			long revision = storage.FolderExists(folder).Revision.Value;
			ServerPath file = new ServerPath(folder + "/pushed.txt");
			var received = new TaskCompletionSource<ServerFileSpaceEvent>();

			using (var bus = new MessageBusClient(tokenManager, configuration, new ClockStandIn(), new WebSocketFactory()))
			{
				bus.FileSpaceEventReceived += (sender, args) =>
				{
					// Other events on the user root are skipped; only the upload's path completes
					// the wait.
					if (args.ServerEvent.Path == file)
					{
						received.TrySetResult(args.ServerEvent);
					}
				};
				Assert.True(bus.ConnectAsync().Wait(TimeSpan.FromSeconds(30)));
				// The subscription starts after the connection is up and at the revision read
				// before the upload, so the upload's event falls after it.
				bus.SubscribeToFileSpaceEvents(new[] { new FileSpaceRevision(new ServerPath("/" + identity), revision, null) });

				storage.UploadFile(FileInfo(file, Content(10)), new MemoryStream(Content(10)), null, null, CancellationToken.None);

				Assert.True(received.Task.Wait(TimeSpan.FromSeconds(30)));
			}
		}

		[Fact]
		public void MessageBusMessageSplitInsideACharacterArrivesWhole()
		{
			byte[] text = Encoding.UTF8.GetBytes("{\"path\":\"/Caf\u00e9\"}");
			// The JSON is 17 bytes, with é at indexes 13 and 14. Its lead byte 0xC3 sits at index
			// 13, so split is 14 and the second frame holds the last 3 bytes, starting with é's
			// second byte.
			int split = Array.IndexOf(text, (byte)0xC3) + 1;
			var received = new TaskCompletionSource<string>();
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				// a peer that sends one text message as two frames, the second starting inside the two bytes of the e acute
				Task peer = Task.Run(() =>
				{
					using (TcpClient client = listener.AcceptTcpClient())
					using (NetworkStream stream = client.GetStream())
					{
						var reader = new StreamReader(stream, Encoding.ASCII);
						string line, key = null;
						// Reads the upgrade request up to its blank line, keeping the
						// Sec-WebSocket-Key value after the 18-character header name.
						while ((line = reader.ReadLine()) != string.Empty)
						{
							if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
							{
								key = line.Substring(18).Trim();
							}
						}
						// The accept value is the base64 SHA-1 of the key joined to the WebSocket
						// protocol's fixed GUID, as the handshake requires.
						string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
						byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
						stream.Write(reply, 0, reply.Length);
						// 0x01 opens a text message without the final bit; the second byte is the
						// unmasked payload length, which fits in one byte while it stays below
						// 126.
						stream.Write(new byte[] { 0x01, (byte)split }.Concat(text.Take(split)).ToArray(), 0, 2 + split);
						// 0x80 marks a continuation frame with the final bit set, carrying the
						// remaining 3 bytes.
						stream.Write(new byte[] { 0x80, (byte)(text.Length - split) }.Concat(text.Skip(split)).ToArray(), 0, 2 + text.Length - split);
						// The peer keeps the connection open until the message has arrived or 30
						// seconds pass.
						received.Task.Wait(TimeSpan.FromSeconds(30));
					}
				});
				using (var socket = new WebSocket(new Uri("ws://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/message_bus"), new List<KeyValuePair<string, string>>()))
				{
					socket.MessageReceived += (sender, args) => received.TrySetResult(args.Message);
					socket.Open();

					Assert.True(received.Task.Wait(TimeSpan.FromSeconds(30)));
					// The whole string has to arrive as one message, so the two frames' bytes are
					// joined before é is decoded.
					Assert.Equal("{\"path\":\"/Caf\u00e9\"}", received.Task.Result);
				}
				peer.Wait(TimeSpan.FromSeconds(30));
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void RefusedCallThrowsTheServersErrorCode()
		{
			ServerPath folder = NewFolder();
			storage.UploadFile(FileInfo(new ServerPath(folder + "/a.txt"), Content(1)), new MemoryStream(Content(1)), null, null, CancellationToken.None);
			storage.UploadFile(FileInfo(new ServerPath(folder + "/b.txt"), Content(2)), new MemoryStream(Content(2)), null, null, CancellationToken.None);

			// Moving a.txt onto the existing b.txt is refused, and the server's error code comes
			// through on the exception.
			var refused = Assert.Throws<StorageServiceException>(() => storage.MoveItem(new ServerPath(folder + "/a.txt"), new ServerPath(folder + "/b.txt"), null));

			Assert.Equal(StorageServiceErrorCode.ItemAlreadyExists, refused.ErrorCode);
		}

		[Fact]
		public void MissingFolderIsReportedAsNotExisting()
		{
			// A missing folder gives false in Data rather than an exception.
			Assert.False(storage.FolderExists(new ServerPath("/" + identity + "/filesync/missing " + Guid.NewGuid())).Data);
		}

		[Fact]
		public void RejectedTokenIsDroppedAndAuthenticationFails()
		{
			// An invalid token replaces the valid one in this instance's manager.
			tokenManager.OnTokenObtained("not-a-token");

			Assert.Throws<AuthenticationException>(() => storage.CreateFolder(new ServerPath("/" + identity + "/filesync/x")));

			Assert.Null(tokenManager.CurrentToken);
		}

		private ServerPath NewFolder()
		{
			// A new Guid on each call keeps each test's folder unique on the shared server.
			var folder = new ServerPath("/" + identity + "/filesync/Folder " + Guid.NewGuid().ToString("N"));
			storage.CreateFolder(folder);
			return folder;
		}

		internal static ServerFileInfo FileInfo(ServerPath path, byte[] content)
		{
			return new ServerFileInfo(path, false, DateTime.UtcNow, content.Length, FileHash.CreateFromString(Sha256(content)), 0);
		}

		private static byte[] Content(int length)
		{
			var content = new byte[length];
			// Seeding with the length makes the bytes repeatable: the same length always gives the
			// same array.
			new Random(length).NextBytes(content);
			return content;
		}

		internal static string Sha256(byte[] content)
		{
			using (var sha = SHA256.Create())
			{
				return string.Concat(sha.ComputeHash(content).Select(b => b.ToString("x2")));
			}
		}

		/// <summary>
		/// Signs in the way the pod sign-in service is called (password -> code -> token) and hands the token to the token
		/// manager; returns the signed-in user.
		/// </summary>
		private JObject SignIn()
		{
			string basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(StorageServerFixture.UserEmail + ":" + StorageServerFixture.UserPassword));
			string code = (string)Post("v3.0/code", "Basic " + basic, "{}")["code"];
			// The code is sent as a Bearer credential, and the body names a fresh client id, a
			// type and a version.
			JObject token = Post("v3.0/token", "Bearer " + code, "{\"client_id\":\"" + Guid.NewGuid() + "\",\"client_type\":\"desktop\",\"client_version\":\"1.0\"}");
			tokenManager.OnTokenObtained((string)token["access_token"]);
			// The token response carries the user, whose identity the constructor keeps.
			return (JObject)token["user"];
		}

		private JObject Post(string relative, string authorization, string body)
		{
			using (var web = new WebClient())
			{
				web.Headers[HttpRequestHeader.Authorization] = authorization;
				web.Headers[HttpRequestHeader.ContentType] = "application/json";
				return JObject.Parse(web.UploadString(new Uri(server.BaseUri, relative), body));
			}
		}

		private class ClockStandIn : ITimeService
		{
			public TimeSpan GetCurrentTime()
			{
				// Returns the current UTC time as DateTime ticks; it serves as the message bus
				// client's time service.
				return TimeSpan.FromTicks(DateTime.UtcNow.Ticks);
			}
		}
	}
}
