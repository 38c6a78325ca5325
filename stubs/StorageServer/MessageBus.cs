// Stands in for the cloud service's message bus: a websocket on which a client subscribes to file-space events
// and receives a file_space_event whenever a subscribed file space changes, and the policy_event of a newer policy.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace StorageServer;

public class MessageBus(Store store)
{
	private class Connection
	{
		public readonly Channel<string> Outgoing = Channel.CreateUnbounded<string>();
		public readonly Dictionary<string, string[]> FileSpaces = new(StringComparer.OrdinalIgnoreCase);
	}

	private readonly List<Connection> connections = new();

	/// <summary>Pushes the event to every connection subscribed to a file space that holds it (called under the store's lock).</summary>
	public void Publish(JsonObject e)
	{
		lock (connections)
		{
			foreach (var connection in connections)
			{
				if (connection.FileSpaces.Any(f => Store.InFileSpace(e, f.Key) && !Store.Filtered((string)e["path"], f.Value)))
				{
					connection.Outgoing.Writer.TryWrite(Message(e));
				}
			}
		}
	}

	private static string Message(JsonObject e, string type = "file_space_event") =>
		new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["type"] = type, ["body"] = e.DeepClone() }.ToJsonString();

	public async Task Run(WebSocket socket)
	{
		var connection = new Connection();
		lock (connections)
		{
			connections.Add(connection);
		}
		var sending = Task.Run(async () =>
		{
			await foreach (var text in connection.Outgoing.Reader.ReadAllAsync())
			{
				await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
			}
		});
		try
		{
			var buffer = new byte[64 * 1024];
			var message = new MemoryStream();
			while (socket.State == WebSocketState.Open)
			{
				var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
				if (result.MessageType == WebSocketMessageType.Close)
				{
					await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "closed", CancellationToken.None);
					break;
				}
				message.Write(buffer, 0, result.Count);
				if (result.EndOfMessage)
				{
					Receive(connection, Encoding.UTF8.GetString(message.ToArray()));
					message.SetLength(0);
				}
			}
		}
		catch (WebSocketException)
		{
		}
		finally
		{
			lock (connections)
			{
				connections.Remove(connection);
			}
			connection.Outgoing.Writer.TryComplete();
			await sending.ContinueWith(_ => { });
		}
	}

	/// <summary>
	/// A message `{id, type, body}`. A body that is an array subscribes to file spaces `[{path, revision, folder_filter}]`: the
	/// events after the revision are sent at once, later ones as they happen. A policy subscription `{revision}` gets the
	/// merged policy when its revision is newer (it changes only between starts). Organization subscriptions and client
	/// file statuses are accepted; the stand-in has no organization events to send.
	/// </summary>
	private void Receive(Connection connection, string text)
	{
		var message = JsonNode.Parse(text);
		if ((string)message?["type"] == "subscribe_to_policy_events" && (long?)message["body"]?["revision"] < store.S.PolicyRevision)
		{
			lock (store.Lock)
			{
				connection.Outgoing.Writer.TryWrite(Message(store.PolicyEvent(), "policy_event"));
			}
		}
		if (message?["body"] is not JsonArray subscriptions)
		{
			return;
		}
		lock (store.Lock)
		{
			foreach (var subscription in subscriptions.OfType<JsonObject>())
			{
				var path = Store.Trim((string)subscription["path"]);
				var revision = (long?)subscription["revision"] ?? 0;
				var filter = (subscription["folder_filter"] as JsonArray)?.Select(f => (string)f).ToArray();
				if (!store.IsFileSpace(path))
				{
					continue;
				}
				lock (connections)
				{
					connection.FileSpaces[path] = filter;
				}
				foreach (var e in store.S.Events.Where(e => (long)e["revision"] > revision && Store.InFileSpace(e, path) && !Store.Filtered((string)e["path"], filter)))
				{
					connection.Outgoing.Writer.TryWrite(Message(e));
				}
			}
		}
	}
}
