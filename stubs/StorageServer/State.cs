// Stands in for the cloud service: the state it keeps (user, organization revision, tokens, folders, files' encrypted bytes, versions,
// revisions, events, locks, links, permissions, tasks, keys, the merged policy, a second user who shares a folder with the user),
// in memory and in a data folder.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StorageServer;

public class FileVersion
{
	public int Number { get; set; }
	public string Sha256 { get; set; }
	public long Size { get; set; }
	public string KeyId { get; set; }
	public string Blob { get; set; }
	public DateTime Modified { get; set; }
	public DateTime Uploaded { get; set; }
}

public class Item
{
	public string Path { get; set; }
	public string Type { get; set; }
	public string Id { get; set; }
	public bool Deleted { get; set; }
	public DateTime? DeletedDate { get; set; }
	public long Revision { get; set; }
	public DateTime Modified { get; set; }
	public List<FileVersion> Versions { get; set; } = new();
	public DateTime? LockDate { get; set; }
	public string TargetPath { get; set; }
	public bool? IsSyncedByDefault { get; set; }

	public FileVersion Current => Versions.LastOrDefault();
}

public class Spool
{
	public string Sha256 { get; set; }
	public string ClientId { get; set; }
	public string KeyId { get; set; }
	public long Size { get; set; }
	public long Total { get; set; }
	public DateTime Modified { get; set; }
	public string Blob { get; set; }
}

public class State
{
	public string Email { get; set; }
	public string Password { get; set; }
	public string Organization { get; set; }
	public int OrganizationId { get; set; } = 1;
	public string Identity { get; set; }
	public string KeyId { get; set; }
	public string KeyMaterial { get; set; }
	public long Revision { get; set; }
	public long PolicyRevision { get; set; } = 1;
	public long OrganizationRevision { get; set; } = 1;
	public Dictionary<string, int> Codes { get; set; } = new();
	public Dictionary<string, int> Tokens { get; set; } = new();
	public Dictionary<string, Item> Items { get; set; } = new(StringComparer.OrdinalIgnoreCase);
	public List<JsonObject> Events { get; set; } = new();
	public Dictionary<string, Spool> Spools { get; set; } = new(StringComparer.OrdinalIgnoreCase);
	public Dictionary<string, JsonObject> Clients { get; set; } = new(StringComparer.OrdinalIgnoreCase);
	public Dictionary<string, JsonNode> EffectivePolicies { get; set; } = new(StringComparer.OrdinalIgnoreCase);
	public List<JsonObject> Tasks { get; set; } = new();
	public List<JsonObject> Weblinks { get; set; } = new();
	public List<JsonObject> Permissions { get; set; } = new();
	public string Policy { get; set; }
	public string SharerEmail { get; set; }
}

/// <summary>
/// The stand-in's store: one user and the file space "/{identity}" with its revision and events, and a second user
/// (the sharer) whose shared folders are file spaces of the user too. Revisions are counted across the server.
/// </summary>
public class Store
{
	public readonly object Lock = new();
	public State S;
	public readonly string DataFolder;
	public MessageBus Bus;

	public Store(string dataFolder, string email, string password, string organization)
	{
		DataFolder = dataFolder;
		Directory.CreateDirectory(Path.Combine(dataFolder, "blobs"));
		var file = Path.Combine(dataFolder, "state.json");
		if (File.Exists(file))
		{
			S = JsonSerializer.Deserialize<State>(File.ReadAllText(file));
			S.Items = new Dictionary<string, Item>(S.Items, StringComparer.OrdinalIgnoreCase);
			S.Spools = new Dictionary<string, Spool>(S.Spools, StringComparer.OrdinalIgnoreCase);
			S.Clients = new Dictionary<string, JsonObject>(S.Clients, StringComparer.OrdinalIgnoreCase);
			S.EffectivePolicies = new Dictionary<string, JsonNode>(S.EffectivePolicies, StringComparer.OrdinalIgnoreCase);
			return;
		}
		S = new State
		{
			Email = email, Password = password, Organization = organization,
			Identity = IdentityOf(email),
			KeyId = Guid.NewGuid().ToString("N"),
			KeyMaterial = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant()
		};
		lock (Lock)
		{
			// The top-level folders that the client's folder list and its default policy name.
			string[] topLevelFolders = ["filesync", "desktop", "documents", "downloads", "music", "pictures", "videos",
				"favourites", "my files", "shared libraries", "shared recycle bin", "recycle bin", "notifications"];
			foreach (var name in topLevelFolders)
			{
				CreateFolder(FileSpace + "/" + name);
			}
		}
	}

	public string FileSpace => "/" + S.Identity;
	public string DisplayName => S.Email.Split('@')[0];
	public string SharerIdentity => IdentityOf(S.SharerEmail);
	public string SharerDisplayName => S.SharerEmail.Split('@')[0];
	public string Policy => S.Policy ?? "{\"rules\":[]}";

	/// <summary>The policy event that brings a client at an older policy revision the merged policy.</summary>
	public JsonObject PolicyEvent() => new()
	{
		["date"] = DateTime.UtcNow, ["revision"] = S.PolicyRevision, ["action"] = "updated", ["policy"] = JsonNode.Parse(Policy)
	};

	public static string IdentityOf(string email) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant()))).ToString("D");

	/// <summary>Whether the path is one of the user's file spaces: its own, or a folder shared with it.</summary>
	public bool IsFileSpace(string path) => string.Equals(path, FileSpace, StringComparison.OrdinalIgnoreCase)
		|| S.Permissions.Any(p => string.Equals((string)p["path"], path, StringComparison.OrdinalIgnoreCase));

	/// <summary>Whether the event belongs to the file space: its path is the file space or lies in it.</summary>
	public static bool InFileSpace(JsonObject e, string fileSpace) => string.Equals((string)e["path"], fileSpace, StringComparison.OrdinalIgnoreCase)
		|| ((string)e["path"]).StartsWith(fileSpace + "/", StringComparison.OrdinalIgnoreCase);

	public string BlobPath(string blob) => Path.Combine(DataFolder, "blobs", blob);

	public void Save()
	{
		var file = Path.Combine(DataFolder, "state.json");
		File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(S));
		File.Move(file + ".tmp", file, true);
	}

	public Item Find(string path) => S.Items.TryGetValue(Trim(path), out var item) && !item.Deleted ? item : null;

	public static string Trim(string path) => path.Length > 1 ? path.TrimEnd('/') : path;

	public static string Parent(string path) => path.LastIndexOf('/') <= 0 ? null : path[..path.LastIndexOf('/')];

	/// <summary>Adds an event to the file space: the revision goes up, the event is kept and pushed to the message bus.</summary>
	public long AddEvent(Item item, string type, string action, JsonObject extra = null)
	{
		S.Revision++;
		var e = new JsonObject
		{
			["date"] = DateTime.UtcNow, ["revision"] = S.Revision, ["type"] = type, ["action"] = action, ["path"] = item.Path,
			["user_identity"] = S.Identity, ["user_display_name"] = DisplayName
		};
		if (type == "file" && item.Current != null)
		{
			e["size"] = item.Current.Size;
			e["modification_date"] = item.Current.Modified;
			e["sha256"] = item.Current.Sha256;
			e["version_number"] = item.Current.Number;
		}
		if (item.TargetPath != null)
		{
			e["target_path"] = item.TargetPath;
			e["is_synced_by_default"] = item.IsSyncedByDefault ?? true;
		}
		foreach (var kv in extra ?? new JsonObject())
		{
			e[kv.Key] = kv.Value?.DeepClone();
		}
		item.Revision = S.Revision;
		S.Events.Add(e);
		Save();
		Bus?.Publish(e);
		return S.Revision;
	}

	/// <summary>
	/// Adds a share event to the user's file space for the permission on the sharer's folder: created, updated or deleted.
	/// </summary>
	public long AddShareEvent(JsonObject permission, string action)
	{
		var path = (string)permission["path"];
		return AddEvent(new Item { Path = FileSpace }, "share", action, new JsonObject
		{
			["target_path"] = path, ["level"] = permission["level"]?.DeepClone(), ["grantee_identity"] = S.Identity,
			["is_grantee_notified"] = permission["is_grantee_notified"]?.DeepClone(), ["user_identity"] = SharerIdentity,
			["user_display_name"] = SharerDisplayName, ["owner_identity"] = SharerIdentity, ["owner_display_name"] = SharerDisplayName
		});
	}

	/// <summary>
	/// Adds a permission event to the shared folder's file space for the user's permission on it: updated or deleted.
	/// </summary>
	public long AddPermissionEvent(JsonObject permission, string action) => AddEvent(new Item { Path = (string)permission["path"] }, "permission", action, new JsonObject
	{
		["target_type"] = "folder", ["grantee_identity"] = S.Identity, ["grantee_display_name"] = DisplayName, ["level"] = permission["level"]?.DeepClone(),
		["is_linked"] = permission["is_linked"]?.DeepClone(), ["link_path"] = permission["link_path"]?.DeepClone(),
		["owner_display_name"] = SharerDisplayName, ["user_identity"] = SharerIdentity, ["user_display_name"] = SharerDisplayName
	});

	/// <summary>Refuses a write into a folder shared with the user at a level that allows none.</summary>
	public void CheckWritable(string path)
	{
		if (S.Permissions.Any(p => (string)p["level"] == "read" && (path + "/").StartsWith((string)p["path"] + "/", StringComparison.OrdinalIgnoreCase)))
		{
			throw new ApiError(403, "Forbidden", "The share allows no changes at " + path);
		}
	}

	/// <summary>
	/// Shares the sharer's folder (a path in its file space, created if missing) with the user at the level; a share that
	/// the options no longer name is taken back.
	/// </summary>
	public void Share(string sharerEmail, string folder, string level)
	{
		var path = folder == null ? null : "/" + IdentityOf(sharerEmail) + "/" + folder.Trim('/');
		foreach (var permission in S.Permissions.Where(p => !string.Equals((string)p["path"], path, StringComparison.OrdinalIgnoreCase)).ToList())
		{
			S.Permissions.Remove(permission);
			AddPermissionEvent(permission, "deleted");
			foreach (var link in S.Items.Values.Where(i => i.Type == "link" && !i.Deleted && string.Equals(i.TargetPath, (string)permission["path"], StringComparison.OrdinalIgnoreCase)).ToList())
			{
				Delete(link);
			}
			AddShareEvent(permission, "deleted");
		}
		S.SharerEmail = sharerEmail;
		if (path == null)
		{
			Save();
			return;
		}
		CreateFolder(path);
		var existing = S.Permissions.FirstOrDefault(p => string.Equals((string)p["path"], path, StringComparison.OrdinalIgnoreCase));
		if (existing == null)
		{
			existing = new JsonObject
			{
				["path"] = path, ["type"] = "folder", ["grantee_identity"] = S.Identity, ["grantee_display_name"] = DisplayName,
				["owner_display_name"] = SharerDisplayName, ["is_linked"] = false, ["is_grantee_notified"] = false,
				["creation_date"] = DateTime.UtcNow, ["is_direct"] = true, ["level"] = level
			};
			S.Permissions.Add(existing);
			AddShareEvent(existing, "created");
		}
		else if ((string)existing["level"] != level)
		{
			existing["level"] = level;
			AddPermissionEvent(existing, "updated");
			AddShareEvent(existing, "updated");
		}
		Save();
	}

	/// <summary>Creates the folder and any missing parent folders; an existing folder is left as it is.</summary>
	public long CreateFolder(string path)
	{
		path = Trim(path);
		var existing = Find(path);
		if (existing != null)
		{
			if (existing.Type != "folder")
			{
				throw new ApiError(409, "AlreadyExists", "An item exists at " + path);
			}
			return S.Revision;
		}
		var parent = Parent(path);
		if (parent != null)
		{
			CreateFolder(parent);
		}
		var item = new Item { Path = path, Type = "folder", Id = Guid.NewGuid().ToString("D"), Modified = DateTime.UtcNow };
		S.Items[path] = item;
		return AddEvent(item, "folder", "created");
	}

	/// <summary>Marks the item, and everything under it, deleted.</summary>
	public long Delete(Item item)
	{
		foreach (var child in Descendants(item.Path))
		{
			child.Deleted = true;
			child.DeletedDate = DateTime.UtcNow;
		}
		item.Deleted = true;
		item.DeletedDate = DateTime.UtcNow;
		return AddEvent(item, item.Type, "deleted");
	}

	public IEnumerable<Item> Descendants(string path) =>
		S.Items.Values.Where(i => i.Path.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase) && !i.Deleted).ToList();

	/// <summary>Adds a version to the file at the path (creating the file), from a stored blob.</summary>
	public (long revision, int version) AddVersion(string path, string sha256, long size, string keyId, string blob, DateTime modified)
	{
		path = Trim(path);
		var parent = Parent(path);
		if (parent == null || Find(parent)?.Type != "folder")
		{
			throw new ApiError(409, "MissingParentFolder", "The parent folder does not exist.");
		}
		var item = Find(path);
		if (item != null && item.Type != "file")
		{
			throw new ApiError(409, "AlreadyExists", "A folder exists at " + path);
		}
		var action = "updated";
		if (item == null)
		{
			var old = S.Items.GetValueOrDefault(path);
			item = new Item { Path = path, Type = "file", Id = old?.Id ?? Guid.NewGuid().ToString("D"), Versions = old?.Versions ?? new() };
			S.Items[path] = item;
			action = "created";
		}
		item.Modified = modified;
		item.Versions.Add(new FileVersion
		{
			Number = (item.Current?.Number ?? 0) + 1, Sha256 = sha256, Size = size, KeyId = keyId, Blob = blob, Modified = modified, Uploaded = DateTime.UtcNow
		});
		return (AddEvent(item, "file", action), item.Current.Number);
	}

	/// <summary>Moves the item and everything under it to the new path.</summary>
	public long Move(Item item, string newPath)
	{
		newPath = Trim(newPath);
		var target = Find(newPath);
		if (target != null && target != item)
		{
			throw new ApiError(409, "ItemAlreadyExists", "An item exists at " + newPath);
		}
		var taken = S.Items.Values.FirstOrDefault(i => !i.Deleted && i != item && string.Equals(
			i.Path.Normalize(), newPath.Normalize(), StringComparison.OrdinalIgnoreCase));
		if (taken != null)
		{
			throw new ApiError(409, "NameIsNotAvailable", "The name is taken by " + taken.Path);
		}
		if (Parent(newPath) == null || Find(Parent(newPath))?.Type != "folder")
		{
			throw new ApiError(409, "MissingParentFolder", "The parent folder does not exist.");
		}
		var oldPath = item.Path;
		foreach (var child in Descendants(oldPath))
		{
			S.Items.Remove(child.Path);
			child.Path = newPath + child.Path[oldPath.Length..];
			S.Items[child.Path] = child;
		}
		S.Items.Remove(oldPath);
		item.Path = newPath;
		S.Items[newPath] = item;
		return AddEvent(item, item.Type, "moved", new JsonObject { ["old_path"] = oldPath });
	}

	/// <summary>The entry of a folder listing, as the storage service writes it, with the shares of the item.</summary>
	public JsonObject Entry(Item item)
	{
		var e = new JsonObject
		{
			["path"] = item.Path, ["type"] = item.Type, ["deleted"] = item.Deleted, ["modification_date"] = item.Modified,
			["upload_date"] = item.Current?.Uploaded ?? item.Modified, ["is_synced_by_default"] = item.IsSyncedByDefault ?? true,
			["permissions"] = new JsonArray(S.Permissions.Where(p => string.Equals((string)p["path"], item.Path, StringComparison.OrdinalIgnoreCase))
				.Select(p => (JsonNode)p.DeepClone()).ToArray())
		};
		if (item.Type == "file")
		{
			e["sha256"] = item.Current.Sha256;
			e["size"] = item.Current.Size;
			e["version_number"] = item.Current.Number;
			if (item.LockDate != null)
			{
				e["locker_identity"] = S.Identity;
				e["locker_display_name"] = DisplayName;
				e["lock_date"] = item.LockDate;
			}
		}
		if (item.Type == "link")
		{
			e["target_path"] = item.TargetPath;
		}
		return e;
	}

	/// <summary>Sets the fields that the change gives; a field given as null keeps its value.</summary>
	public static void Merge(JsonObject target, JsonObject change)
	{
		foreach (var kv in change.Where(kv => kv.Value != null))
		{
			target[kv.Key] = kv.Value.DeepClone();
		}
	}

	/// <summary>
	/// Whether the path lies in one of the top-level folders that the filter leaves out; the top-level folder itself stays,
	/// as the client resolves every top-level folder it names.
	/// </summary>
	public static bool Filtered(string path, IEnumerable<string> folderFilter)
	{
		var segments = path.Split('/');
		return folderFilter != null && segments.Length > 3 && folderFilter.Contains(segments[2], StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>Trashes the item that a trash_file task names; returns the finished task.</summary>
	public JsonObject RunTrashTask(JsonObject task)
	{
		var parameters = task["parameters"] as JsonObject ?? new JsonObject();
		var ownerPath = (string)parameters["file_owner_path"];
		var fileId = (string)parameters["file_id"];
		var item = ownerPath != null ? Find(ownerPath) : S.Items.Values.FirstOrDefault(i => i.Id == fileId && !i.Deleted);
		task["id"] = (long)S.Tasks.Count + 1;
		if (item == null)
		{
			task["status"] = "failed";
			task["error"] = new JsonObject { ["code"] = "NotFound", ["message"] = "The item does not exist." };
		}
		else
		{
			Delete(item);
			task["status"] = "completed";
		}
		S.Tasks.Add(task);
		Save();
		return task;
	}
}

public class ApiError(int status, string code, string message) : Exception(message)
{
	public int Status { get; } = status;
	public string Code { get; } = code;
}
