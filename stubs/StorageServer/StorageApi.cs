// Stands in for the cloud service's storage calls: encrypted file upload (in parts, resumable) and download, folders,
// events, delete, move, free names, links, permissions (the shares of the sharer's folders), locks, unlock requests,
// versions and client status.
// Item calls name the item as `{part}/{identity}/...`; every answer carries X-Revision.
using System.Globalization;
using System.Text.Json.Nodes;

namespace StorageServer;

public static class StorageApi
{
	public static void Map(WebApplication app, Store store)
	{
		string ItemPath(HttpContext ctx, string part) => Store.Trim(ctx.Request.Path.Value![(part.Length + 1)..]);

		Item File(string path) => store.Find(path) is { Type: "file" } item ? item : throw new ApiError(404, "NotFound", "No file at " + path);

		// Appends a following part, held in the blob, to the spool of the upload it follows (caller holds store.Lock).
		Spool AppendPart(string path, string sha256, long first, string blob)
		{
			var spool = store.S.Spools.GetValueOrDefault(path);
			if (spool == null || !string.Equals(spool.Sha256, sha256, StringComparison.OrdinalIgnoreCase))
			{
				throw new ApiError(412, "PreconditionFailed", "No upload of this content is in progress.");
			}
			if (new FileInfo(store.BlobPath(spool.Blob)).Length != first)
			{
				throw new ApiError(416, "InvalidRange", "The part does not follow the bytes held.");
			}
			using (var target = new FileStream(store.BlobPath(spool.Blob), FileMode.Append))
			using (var part = System.IO.File.OpenRead(store.BlobPath(blob)))
			{
				part.CopyTo(target);
			}
			System.IO.File.Delete(store.BlobPath(blob));
			return spool;
		}

		IResult Done(HttpContext ctx, long revision)
		{
			ctx.Response.Headers["X-Revision"] = revision.ToString();
			return Results.Ok();
		}

		// Upload: a whole file, or its first part (the 8-byte header: 200 if the content is here already, else 202 and
		// the part is spooled), or a following part appended to the spool (200 with the new version once complete).
		app.MapPut("/file/{**p}", async (HttpContext ctx) =>
		{
			var path = ItemPath(ctx, "file");
			var headers = ctx.Request.Headers;
			var range = headers.ContentRange.ToString();
			long first = 0, total = -1;
			if (range.StartsWith("bytes "))
			{
				var parts = range[6..].Split('-', '/');
				first = long.Parse(parts[0]);
				total = long.Parse(parts[2]);
			}
			var blob = Guid.NewGuid().ToString("N");
			try
			{
				await using var file = System.IO.File.Create(store.BlobPath(blob));
				await ctx.Request.Body.CopyToAsync(file);
			}
			catch (Exception) when (first > 0)
			{
				// The body of a following part ended early (the client aborted it): its bytes are kept in the spool, so that a
				// resumed upload sends only the rest.
				lock (store.Lock)
				{
					try
					{
						store.CheckWritable(path);
						AppendPart(path, headers["X-If-Upload-SHA256"].ToString(), first, blob);
						store.Save();
					}
					catch (ApiError)
					{
						System.IO.File.Delete(store.BlobPath(blob));
					}
				}
				throw;
			}
			catch (Exception)
			{
				System.IO.File.Delete(store.BlobPath(blob));
				throw;
			}
			var received = new FileInfo(store.BlobPath(blob)).Length;
			lock (store.Lock)
			{
				store.CheckWritable(path);
				(long revision, int version) result;
				if (first == 0)
				{
					var sha256 = headers["X-Upload-SHA256"].ToString();
					var current = store.Find(path);
					var ifMatch = headers.IfMatch.ToString();
					if (ifMatch != "" && current?.Current != null && !string.Equals(current.Current.Sha256, ifMatch, StringComparison.OrdinalIgnoreCase))
					{
						throw new ApiError(412, "PreconditionFailed", "The file has changed on the server.");
					}
					var modified = DateTime.TryParse(headers.LastModified.ToString(), CultureInfo.InvariantCulture,
						DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date) ? date : DateTime.UtcNow;
					long.TryParse(headers["X-Size"].ToString(), out var size);
					var keyId = headers["X-Key-ID"].ToString();
					if (total < 0 || received == total)
					{
						result = store.AddVersion(path, sha256, size, keyId, blob, modified);
					}
					else if (current?.Current != null && string.Equals(current.Current.Sha256, sha256, StringComparison.OrdinalIgnoreCase))
					{
						result = (store.S.Revision, current.Current.Number);
					}
					else if (store.S.Items.Values.SelectMany(i => i.Versions)
						.FirstOrDefault(v => string.Equals(v.Sha256, sha256, StringComparison.OrdinalIgnoreCase)) is { } known)
					{
						result = store.AddVersion(path, sha256, known.Size, known.KeyId, known.Blob, modified);
					}
					else
					{
						if (store.S.Spools.GetValueOrDefault(path) is { } replaced)
						{
							System.IO.File.Delete(store.BlobPath(replaced.Blob));
						}
						store.S.Spools[path] = new Spool
						{
							Sha256 = sha256, ClientId = headers["X-Client-ID"].FirstOrDefault() ?? Guid.Empty.ToString(), KeyId = keyId, Size = size, Total = total, Modified = modified, Blob = blob
						};
						store.Save();
						return Results.Accepted();
					}
				}
				else
				{
					var spool = AppendPart(path, headers["X-If-Upload-SHA256"].ToString(), first, blob);
					if (first + received < spool.Total)
					{
						store.Save();
						return Results.Accepted();
					}
					store.S.Spools.Remove(path);
					result = store.AddVersion(path, spool.Sha256, spool.Size, spool.KeyId, spool.Blob, spool.Modified);
				}
				ctx.Response.Headers["X-Version-Number"] = result.version.ToString();
				return Done(ctx, result.revision);
			}
		});

		app.MapMethods("/spooled/{**p}", ["HEAD"], (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				var spool = store.S.Spools.GetValueOrDefault(ItemPath(ctx, "spooled")) ?? throw new ApiError(404, "NotFound", "No upload in progress.");
				ctx.Response.Headers["X-Upload-SHA256"] = spool.Sha256;
				ctx.Response.Headers["X-Upload-Client-ID"] = spool.ClientId;
				ctx.Response.Headers["X-Key-ID"] = spool.KeyId;
				ctx.Response.ContentLength = new FileInfo(store.BlobPath(spool.Blob)).Length;
				return Results.Empty;
			}
		});

		// Download: the encrypted bytes of the current version (or of the version with the given sha256), or a range of them.
		app.MapGet("/file/{**p}", async (HttpContext ctx) =>
		{
			FileVersion version;
			lock (store.Lock)
			{
				var item = File(ItemPath(ctx, "file"));
				var sha256 = ctx.Request.Query["sha256"].ToString();
				version = sha256 == "" ? item.Current
					: item.Versions.LastOrDefault(v => string.Equals(v.Sha256, sha256, StringComparison.OrdinalIgnoreCase))
					  ?? throw new ApiError(404, "NotFound", "No version with this content.");
			}
			await using var stream = System.IO.File.OpenRead(store.BlobPath(version.Blob));
			long from = 0, to = stream.Length - 1;
			var range = ctx.Request.Headers.Range.ToString();
			if (range.StartsWith("bytes="))
			{
				var parts = range[6..].Split('-');
				from = long.Parse(parts[0]);
				to = parts[1] == "" ? to : Math.Min(long.Parse(parts[1]), to);
				ctx.Response.StatusCode = 206;
				ctx.Response.Headers.ContentRange = $"bytes {from}-{to}/{stream.Length}";
			}
			ctx.Response.Headers.LastModified = version.Modified.ToString("r", CultureInfo.InvariantCulture);
			ctx.Response.Headers.ETag = version.Sha256;
			ctx.Response.Headers["X-Key-ID"] = version.KeyId;
			ctx.Response.ContentLength = Math.Max(0, to - from + 1);
			stream.Position = from;
			await CopyPart(stream, ctx.Response.Body, to - from + 1);
		});

		app.MapDelete("/file/{**p}", (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				var item = File(ItemPath(ctx, "file"));
				store.CheckWritable(item.Path);
				var ifMatch = ctx.Request.Headers.IfMatch.ToString();
				if (ifMatch != "" && !string.Equals(ifMatch, item.Current.Sha256, StringComparison.OrdinalIgnoreCase))
				{
					throw new ApiError(412, "PreconditionFailed", "The file has changed on the server.");
				}
				return Done(ctx, store.Delete(item));
			}
		});

		app.MapPut("/folder/{**p}", (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				store.CheckWritable(ItemPath(ctx, "folder"));
				return Done(ctx, store.CreateFolder(ItemPath(ctx, "folder")));
			}
		});

		app.MapMethods("/folder/{**p}", ["HEAD"], (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				return store.Find(ItemPath(ctx, "folder"))?.Type == "folder" ? Results.Ok() : throw new ApiError(404, "NotFound", "No such folder.");
			}
		});

		// Listing: the folder itself and its children (all descendants with recursive), leaving out what lies in the top-level
		// folders named in folder_filter; the user's file space lists the folders shared with the user too (include_shares).
		app.MapGet("/folder/{**p}", (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				var path = ItemPath(ctx, "folder");
				var folder = store.Find(path) is { Type: "folder" } f ? f : throw new ApiError(404, "NotFound", "No such folder.");
				var query = ctx.Request.Query;
				var recursive = query["recursive"] == "1" || query["recursive"] == "true";
				var includeDeleted = query["include_deleted"] == "1" || query["include_deleted"] == "true";
				var filter = query["folder_filter"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
				var entries = store.S.Items.Values
					.Where(i => i.Path.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)
						&& (recursive || !i.Path[(path.Length + 1)..].Contains('/'))
						&& (includeDeleted || !i.Deleted) && !Store.Filtered(i.Path, filter))
					.OrderBy(i => i.Path, StringComparer.Ordinal)
					.Prepend(folder)
					.Select(i => (JsonNode)store.Entry(i));
				if (string.Equals(path, store.FileSpace, StringComparison.OrdinalIgnoreCase) && query["include_shares"] == "true")
				{
					entries = entries.Concat(store.S.Permissions.Select(p => (JsonNode)new JsonObject
					{
						["path"] = p["path"]?.DeepClone(), ["type"] = "share", ["deleted"] = false, ["target_path"] = p["path"]?.DeepClone(),
						["level"] = p["level"]?.DeepClone(), ["is_grantee_notified"] = p["is_grantee_notified"]?.DeepClone()
					}));
				}
				return Results.Json(new JsonArray(entries.ToArray()));
			}
		});

		app.MapPost("/get_events2", async (HttpContext ctx) =>
		{
			var request = await JsonNode.ParseAsync(ctx.Request.Body) as JsonObject ?? new JsonObject();
			lock (store.Lock)
			{
				var fileSpaces = new JsonArray();
				foreach (var requested in (request["filespaces"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
				{
					var path = (string)requested["path"];
					var revision = (long?)requested["revision"] ?? 0;
					if (!store.IsFileSpace(Store.Trim(path)) || revision > store.S.Revision)
					{
						var error = revision > store.S.Revision ? "EventsNotAvailable" : "Forbidden";
						fileSpaces.Add(new JsonObject { ["path"] = path, ["revision"] = revision, ["error"] = error });
						continue;
					}
					var filter = (requested["folder_filter"] as JsonArray)?.Select(n => (string)n).ToArray();
					var events = store.S.Events.Where(e => (long)e["revision"] > revision && Store.InFileSpace(e, Store.Trim(path)) && !Store.Filtered((string)e["path"], filter))
						.Select(e => e.DeepClone()).ToArray();
					fileSpaces.Add(new JsonObject { ["path"] = path, ["revision"] = store.S.Revision, ["events"] = new JsonArray(events) });
				}
				return Results.Json(new JsonObject
				{
					["filespaces"] = fileSpaces,
					["organization"] = new JsonObject { ["revision"] = (long?)request["organization"]?["revision"] ?? 0, ["events"] = new JsonArray() },
					["policies"] = new JsonObject
					{
						["revision"] = store.S.PolicyRevision,
						["events"] = (long?)request["policies"]?["revision"] < store.S.PolicyRevision ? new JsonArray(store.PolicyEvent()) : new JsonArray()
					}
				});
			}
		});

		app.MapPatch("/objects/{**p}", async (HttpContext ctx) =>
		{
			var body = await JsonNode.ParseAsync(ctx.Request.Body);
			lock (store.Lock)
			{
				var path = ItemPath(ctx, "objects");
				var item = store.Find(path) ?? throw new ApiError(404, "NotFound", "No item at " + path);
				store.CheckWritable(path);
				store.CheckWritable((string)body?["path"] ?? path);
				if (long.TryParse(ctx.Request.Headers["X-If-Revision"].ToString(), out var expected) && item.Revision > expected)
				{
					throw new ApiError(412, "PreconditionFailed", "The item has changed on the server.");
				}
				return Done(ctx, store.Move(item, (string)body?["path"] ?? throw new ApiError(400, "BadRequest", "The new path is missing.")));
			}
		});

		app.MapGet("/available_name", (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				var initial = Store.Trim(ctx.Request.Query["initial_path"].ToString());
				var parent = Store.Parent(initial) ?? "";
				var name = initial[(parent.Length + 1)..];
				var extension = ctx.Request.Query["type"] == "file" ? Path.GetExtension(name) : "";
				var stem = name[..(name.Length - extension.Length)];
				for (var i = 1; store.Find(parent + "/" + name) != null; i++)
				{
					name = $"{stem} ({i}){extension}";
				}
				return Results.Json(new { name });
			}
		});

		app.MapPut("/link/{**p}", async (HttpContext ctx) =>
		{
			var body = await JsonNode.ParseAsync(ctx.Request.Body) ?? new JsonObject();
			lock (store.Lock)
			{
				var path = ItemPath(ctx, "link");
				if (store.Find(path) != null)
				{
					throw new ApiError(409, "PathAlreadyExists", "An item exists at " + path);
				}
				var target = (string)body["target_path"];
				if (target == null || store.Find(target) == null)
				{
					throw new ApiError(404, "NotFound", "The link target does not exist.");
				}
				store.CreateFolder(Store.Parent(path));
				var item = new Item
				{
					Path = path, Type = "link", Id = Guid.NewGuid().ToString("D"), Modified = DateTime.UtcNow,
					TargetPath = target, IsSyncedByDefault = (bool?)body["is_synced_by_default"]
				};
				store.S.Items[path] = item;
				SetLinked(target, path);
				return Done(ctx, store.AddEvent(item, "link", "created"));
			}
		});

		app.MapDelete("/link/{**p}", (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				var item = store.Find(ItemPath(ctx, "link")) is { Type: "link" } link ? link : throw new ApiError(404, "NotFound", "No such link.");
				SetLinked(item.TargetPath, null);
				return Done(ctx, store.Delete(item));
			}
		});

		// The permission that shares the link's target with the user records whether, and where, it is linked.
		void SetLinked(string target, string linkPath)
		{
			foreach (var permission in store.S.Permissions.Where(p => string.Equals((string)p["path"], target, StringComparison.OrdinalIgnoreCase)))
			{
				permission["is_linked"] = linkPath != null;
				permission["link_path"] = linkPath;
			}
		}

		app.MapGet("/permission2", () =>
		{
			lock (store.Lock)
			{
				return Results.Json(new JsonArray(store.S.Permissions.Select(p => p.DeepClone()).ToArray()));
			}
		});

		JsonObject Permission(HttpContext ctx) =>
			store.S.Permissions.FirstOrDefault(p => string.Equals((string)p["path"], ItemPath(ctx, "permission"), StringComparison.OrdinalIgnoreCase)
				&& string.Equals((string)p["grantee_identity"], ctx.Request.Query["grantee"].ToString(), StringComparison.OrdinalIgnoreCase))
			?? throw new ApiError(404, "NotFound", "No such permission.");

		app.MapPatch("/permission/{**p}", async (HttpContext ctx) =>
		{
			var change = await JsonNode.ParseAsync(ctx.Request.Body) as JsonObject ?? new JsonObject();
			lock (store.Lock)
			{
				var permission = Permission(ctx);
				Store.Merge(permission, change);
				return Done(ctx, store.AddShareEvent(permission, "updated"));
			}
		});

		app.MapDelete("/permission/{**p}", (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				var permission = Permission(ctx);
				store.S.Permissions.Remove(permission);
				return Done(ctx, store.AddShareEvent(permission, "deleted"));
			}
		});

		app.MapPut("/lock/{**p}", (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				var item = File(ItemPath(ctx, "lock"));
				item.LockDate = DateTime.UtcNow;
				return Done(ctx, store.AddEvent(item, "lock", "created",
					new JsonObject { ["locker_identity"] = store.S.Identity, ["locker_display_name"] = store.DisplayName }));
			}
		});

		app.MapDelete("/lock/{**p}", (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				var item = File(ItemPath(ctx, "lock"));
				if (item.LockDate == null)
				{
					return Done(ctx, store.S.Revision);
				}
				item.LockDate = null;
				return Done(ctx, store.AddEvent(item, "lock", "deleted"));
			}
		});

		app.MapPut("/unlock_requests/{**p}", (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				var item = File(ItemPath(ctx, "unlock_requests"));
				var requester = ctx.Request.Query["requester_identity"].ToString();
				return Done(ctx, store.AddEvent(item, "unlock_request", "created", new JsonObject
				{
					["requester_identity"] = requester, ["requester_display_name"] = requester == store.S.Identity ? store.DisplayName : requester,
					["owner_display_name"] = store.DisplayName
				}));
			}
		});

		app.MapGet("/versions/{**p}", (HttpContext ctx) =>
		{
			lock (store.Lock)
			{
				var item = File(ItemPath(ctx, "versions"));
				return Results.Json(new JsonArray(item.Versions.AsEnumerable().Reverse().Select(v => (JsonNode)new JsonObject
				{
					["sha256"] = v.Sha256, ["modification_date"] = v.Modified, ["author_identity"] = store.S.Identity,
					["author_display_name"] = store.DisplayName, ["size"] = v.Size, ["version_number"] = v.Number, ["upload_date"] = v.Uploaded
				}).ToArray()));
			}
		});

		app.MapMethods("/client_status", ["HEAD"], () => Results.Ok());
	}

	private static async Task CopyPart(Stream from, Stream to, long count)
	{
		var buffer = new byte[81920];
		while (count > 0)
		{
			var read = await from.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, count)));
			if (read == 0)
			{
				break;
			}
			await to.WriteAsync(buffer.AsMemory(0, read));
			count -= read;
		}
	}
}
