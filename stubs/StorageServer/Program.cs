// Stands in for the cloud service that the desktop client calls: locator, web and pod sign-in, metadata, storage, KMS,
// contact, diagnostic upload, update manifests and installer, and the message bus, all served by this one program
// for the one user it was started with; a second user (the sharer) can share one of its folders with that user.
//
//   dotnet run --project stubs/StorageServer -- --urls http://127.0.0.1:PORT
//       [--user a@b.c] [--password x] [--organization Org] [--data FOLDER] [--update-version 1.2.3.4] [--installer FILE]
//       [--policy FILE] [--share FOLDER] [--share-level read|write|full_control] [--sharer b@b.c]
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml;
using Microsoft.AspNetCore.WebUtilities;
using StorageServer;

var builder = WebApplication.CreateBuilder(args);
// No minimum body data rate: a resumed upload sends nothing while the client encrypts again the bytes the server holds
// (at its upload limit), before it sends the rest.
builder.WebHost.ConfigureKestrel(k =>
{
	k.Limits.MaxRequestBodySize = null;
	k.Limits.MinRequestBodyDataRate = null;
});
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var config = builder.Configuration;
var dataFolder = config["data"] ?? Path.Combine(Path.GetTempPath(), "StorageServer-" + Guid.NewGuid().ToString("N"));
var store = new Store(dataFolder, config["user"] ?? "user@example.com", config["password"] ?? "password", config["organization"] ?? "Organization");
store.Bus = new MessageBus(store);
// The merged policy and the share follow the options: a change since the last start (with --data) gives a new policy
// revision, or a share event.
lock (store.Lock)
{
	var policy = config["policy"] != null ? File.ReadAllText(config["policy"]) : null;
	if (policy != store.S.Policy)
	{
		store.S.Policy = policy;
		store.S.PolicyRevision++;
	}
	store.Share(config["sharer"] ?? "sharer@example.com", config["share"], config["share-level"] ?? "write");
}
var updateVersion = config["update-version"] ?? "0.0.0.0";
var installer = config["installer"] != null ? File.ReadAllBytes(config["installer"]) : Array.Empty<byte>();
var installerName = config["installer"] != null ? Path.GetFileName(config["installer"]) : "Sync-Installer.pkg";
var signingCertificate = X509CertificateLoader.LoadPkcs12FromFile(
	Path.Combine(AppContext.BaseDirectory, "keys", "update-signing.pfx"), "", X509KeyStorageFlags.Exportable);

var app = builder.Build();
app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(15) });

// Every answer carries the file space's revision; calls other than sign-in, locator, report upload and update need
// the bearer token that v3.0/token gave; a refused or failed call answers with X-Error-Code and X-Error-Message.
string[] open = ["/locator/", "/v3.0/", "/signin", "/report/", "/v1.0/", "/installers/"];
app.Use(async (ctx, next) =>
{
	ctx.Response.OnStarting(() =>
	{
		if (!ctx.Response.Headers.ContainsKey("X-Revision"))
		{
			ctx.Response.Headers["X-Revision"] = store.S.Revision.ToString();
		}
		return Task.CompletedTask;
	});
	try
	{
		if (!open.Any(p => ctx.Request.Path.Value!.StartsWith(p, StringComparison.OrdinalIgnoreCase)) && !store.S.Tokens.ContainsKey(Bearer(ctx) ?? ""))
		{
			throw new ApiError(401, "AuthRequired", "A valid access token is required.");
		}
		await next();
	}
	catch (ApiError e)
	{
		ctx.Response.StatusCode = e.Status;
		ctx.Response.Headers["X-Error-Code"] = e.Code;
		ctx.Response.Headers["X-Error-Message"] = e.Message;
		if (!HttpMethods.IsHead(ctx.Request.Method))
		{
			await ctx.Response.WriteAsJsonAsync(new { code = e.Code, message = e.Message });
		}
	}
});

// Locator: every pod URL points back at this server.
JsonObject Pod(HttpContext ctx)
{
	var root = $"{ctx.Request.Scheme}://{ctx.Request.Host}/";
	return new JsonObject
	{
		["pod"] = new JsonObject
		{
			["id"] = "local", ["web_app_url"] = root, ["auth_service_url"] = root, ["storage_service_url"] = root,
			["metadata_service_url"] = root, ["kms_url"] = root, ["message_bus_url"] = $"ws://{ctx.Request.Host}/message_bus",
			["diagnostic_service_url"] = root, ["data_service_url"] = root, ["update_service_url"] = root
		},
		["auth_provider"] = 0,
		["tenant_id"] = null
	};
}
app.MapGet("/locator/v1.0/users/{email}", (HttpContext ctx, string email) =>
	string.Equals(email, store.S.Email, StringComparison.OrdinalIgnoreCase) ? Results.Json(Pod(ctx)) : throw NotFound());
app.MapGet("/locator/v1.0/organizations/{id:int}", (HttpContext ctx, int id) =>
	id == store.S.OrganizationId ? Results.Json(Pod(ctx)) : throw NotFound());
app.MapGet("/locator/v1.0/pods/{id}", (HttpContext ctx, string id) => id == "local" ? Results.Json(Pod(ctx)) : throw NotFound());

// Pod sign-in: the password (Basic) or a token (Bearer) gives a one-time code, the code gives a token.
JsonObject User() => new()
{
	["type"] = "regular_user", ["identity"] = store.S.Identity, ["email"] = store.S.Email, ["display_name"] = store.DisplayName,
	["organization_id"] = store.S.OrganizationId, ["status"] = "enabled"
};
// A one-time access code, which v3.0/token exchanges for a token that lasts expiresIn seconds.
string NewCode(int expiresIn)
{
	var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
	lock (store.Lock)
	{
		store.S.Codes[code] = expiresIn;
		store.Save();
	}
	return code;
}
app.MapPost("/v3.0/code", async (HttpContext ctx) =>
{
	var body = await JsonNode.ParseAsync(ctx.Request.Body) ?? new JsonObject();
	var authorization = ctx.Request.Headers.Authorization.ToString();
	if (authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
	{
		var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..].Trim())).Split(':', 2);
		if (credentials.Length != 2 || !string.Equals(credentials[0], store.S.Email, StringComparison.OrdinalIgnoreCase) || credentials[1] != store.S.Password)
		{
			throw new ApiError(401, "InvalidPassword", "The user name or password is wrong.");
		}
	}
	else if (!store.S.Tokens.ContainsKey(Bearer(ctx) ?? ""))
	{
		throw new ApiError(401, "AuthRequired", "A valid access token is required.");
	}
	var code = NewCode((int?)body["token_expires_in"] ?? 365 * 24 * 3600);
	return Results.Json(new { code, expires_in = 300 });
});
// Web sign-in page: signs in the user the stand-in serves at once, redirecting to the client's redirect_uri with a
// one-time access code (as v3.0/code gives) and the pod id.
app.MapGet("/signin", (HttpContext ctx) =>
{
	var redirectUri = ctx.Request.Query["redirect_uri"].ToString();
	if (!Uri.TryCreate(redirectUri, UriKind.Absolute, out _))
	{
		throw new ApiError(400, "BadRequest", "A redirect_uri is expected.");
	}
	return Results.Redirect(QueryHelpers.AddQueryString(redirectUri, new Dictionary<string, string> { ["accesscode"] = NewCode(365 * 24 * 3600), ["pod_id"] = "local" }));
});
app.MapPost("/v3.0/token", (HttpContext ctx) =>
{
	lock (store.Lock)
	{
		var code = Bearer(ctx) ?? "";
		if (!store.S.Codes.Remove(code, out var expiresIn))
		{
			throw new ApiError(401, "AuthRequired", "The access code is not valid.");
		}
		var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
		store.S.Tokens[token] = expiresIn;
		store.Save();
		return Results.Json(new JsonObject { ["access_token"] = token, ["expires_in"] = expiresIn, ["user"] = User() });
	}
});

// Contact: the signed-in user, with the default key id that uploads are encrypted with.
app.MapGet("/user", () =>
{
	var user = User();
	user["default_key_id"] = store.S.KeyId;
	return Results.Json(user);
});

// Contact: the organization's contacts (the user, and the sharer while it shares a folder), a page at a time, with the
// organization revision in X-Revision.
app.MapGet("/contact", (HttpContext ctx) =>
{
	var pageNumber = int.TryParse(ctx.Request.Query["page_number"], out var n) && n > 0 ? n : 1;
	var pageSize = int.TryParse(ctx.Request.Query["page_size"], out var z) && z > 0 ? z : 100;
	var sharer = User();
	sharer["identity"] = store.SharerIdentity;
	sharer["email"] = store.S.SharerEmail;
	sharer["display_name"] = store.SharerDisplayName;
	JsonNode[] contacts = store.S.Permissions.Count > 0 ? [User(), sharer] : [User()];
	ctx.Response.Headers["X-Revision"] = store.S.OrganizationRevision.ToString();
	return Results.Json(new JsonObject
	{
		["items"] = new JsonArray(contacts.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToArray()), ["total_item_count"] = contacts.Length
	});
});

// KMS.
app.MapGet("/key/{id}", (string id) =>
	id == store.S.KeyId ? Results.Json(new { id, version = "1", material = store.S.KeyMaterial }) : throw NotFound());

// Metadata v4.0.
var metadata = app.MapGroup("/v4.0/organizations/{org}");
metadata.MapPut("/clients/{id}", async (HttpContext ctx, string id) =>
{
	var client = await JsonNode.ParseAsync(ctx.Request.Body) as JsonObject ?? new JsonObject();
	lock (store.Lock)
	{
		client["id"] = id;
		store.S.Clients[id] = client;
		store.Save();
	}
	return Results.NoContent();
});
metadata.MapPatch("/clients/{id}", async (HttpContext ctx, string id) =>
{
	var change = await JsonNode.ParseAsync(ctx.Request.Body) as JsonObject ?? new JsonObject();
	lock (store.Lock)
	{
		var client = store.S.Clients.GetValueOrDefault(id) ?? throw NotFound();
		Store.Merge(client, change);
		store.Save();
	}
	return Results.NoContent();
});
metadata.MapGet("/clients/{id}/merged_policy", (HttpContext ctx, string id) =>
{
	ctx.Response.Headers["X-Revision"] = store.S.PolicyRevision.ToString();
	return Results.Text(store.Policy, "application/json");
});
metadata.MapPut("/clients/{id}/effective_policy", async (HttpContext ctx, string id) =>
{
	var policy = await JsonNode.ParseAsync(ctx.Request.Body);
	lock (store.Lock)
	{
		store.S.EffectivePolicies[id] = policy;
		store.Save();
	}
	return Results.NoContent();
});
metadata.MapGet("/users/{user}/files", (HttpContext ctx) =>
{
	lock (store.Lock)
	{
		var ownerPath = Store.Trim(ctx.Request.Query["owner_path"].ToString());
		var item = store.S.Items.GetValueOrDefault(ownerPath);
		var items = new JsonArray();
		if (item != null)
		{
			var dto = new JsonObject
			{
				["type"] = item.Type == "file" ? "file" : "folder", ["id"] = item.Id, ["path"] = item.Path, ["owner_path"] = item.Path, ["is_trashed"] = item.Deleted
			};
			if (item.Deleted && ctx.Request.Query["include_trash_info"] == "true")
			{
				dto["trash_info"] = new JsonObject { ["trashed_on"] = item.DeletedDate };
			}
			items.Add(dto);
		}
		return Results.Json(new JsonObject { ["items"] = items, ["total_item_count"] = items.Count });
	}
});
metadata.MapPost("/users/{user}/tasks", async (HttpContext ctx) =>
{
	var task = await JsonNode.ParseAsync(ctx.Request.Body) as JsonObject ?? new JsonObject();
	if ((string)task["type"] != "trash_file")
	{
		throw new ApiError(400, "BadRequest", "Only trash_file tasks are supported.");
	}
	lock (store.Lock)
	{
		return Results.Json(store.RunTrashTask(task));
	}
});
metadata.MapGet("/users/{user}/tasks/{id:long}", (long id) =>
{
	lock (store.Lock)
	{
		return Results.Json(store.S.Tasks.FirstOrDefault(t => (long)t["id"] == id) ?? throw NotFound());
	}
});
metadata.MapPost("/users/{user}/files/{fileId}/explicit_permissions", async (HttpContext ctx, string fileId) =>
{
	var request = await JsonNode.ParseAsync(ctx.Request.Body) as JsonObject ?? new JsonObject();
	lock (store.Lock)
	{
		if (!store.S.Items.Values.Any(i => i.Id == fileId && !i.Deleted))
		{
			throw NotFound();
		}
		request["id"] = Guid.NewGuid().ToString("N");
		request["file_id"] = fileId;
		request["creation_date"] = DateTime.UtcNow;
		request["is_linked"] = false;
		store.S.Weblinks.Add(request);
		store.Save();
		return Results.Json(Weblink(request));
	}
});
metadata.MapPatch("/users/{user}/files/{fileId}/explicit_permissions/{id}", async (HttpContext ctx, string fileId, string id) =>
{
	var change = await JsonNode.ParseAsync(ctx.Request.Body) as JsonObject ?? new JsonObject();
	lock (store.Lock)
	{
		var weblink = store.S.Weblinks.FirstOrDefault(w => (string)w["id"] == id && (string)w["file_id"] == fileId) ?? throw NotFound();
		Store.Merge(weblink, change);
		store.Save();
		return Results.Json(Weblink(weblink));
	}
});
metadata.MapGet("/users/{user}/files/{fileId}/explicit_permissions", (HttpContext ctx, string fileId) =>
{
	lock (store.Lock)
	{
		var type = ctx.Request.Query["type"].ToString();
		var items = new JsonArray(store.S.Weblinks
			.Where(w => (string)w["file_id"] == fileId && (type == "" || (string)w["type"] == type)).Select(w => (JsonNode)Weblink(w)).ToArray());
		return Results.Json(new JsonObject { ["items"] = items, ["total_item_count"] = items.Count });
	}
});
metadata.MapGet("/users/{user}/files/{fileId}/explicit_permissions/{id}", (string fileId, string id) =>
{
	lock (store.Lock)
	{
		return Results.Json(Weblink(store.S.Weblinks.FirstOrDefault(w => (string)w["id"] == id && (string)w["file_id"] == fileId) ?? throw NotFound()));
	}
});

// Storage.
StorageApi.Map(app, store);

// Diagnostic report upload.
app.MapPut("/report/{name}", async (HttpContext ctx, string name) =>
{
	Directory.CreateDirectory(Path.Combine(dataFolder, "reports"));
	await using (var file = File.Create(Path.Combine(dataFolder, "reports", Path.GetFileName(name))))
	{
		await ctx.Request.Body.CopyToAsync(file);
	}
	return Results.Ok();
});

// Update: a manifest signed the way UpdateManifest.SaveManifest signs it, and the installer that it names.
app.MapGet("/v1.0/manifests", (HttpContext ctx) =>
{
	var document = new XmlDocument();
	var root = document.AppendChild(document.CreateElement("UpdateManifest"))!;
	void Add(XmlNode parent, string name, string value) => parent.AppendChild(document.CreateElement(name))!.InnerText = value;
	Add(root, "ApplicationType", "Desktop");
	Add(root, "CustomizationID", ctx.Request.Query["customization_id"].ToString());
	Add(root, "OSType", ctx.Request.Query["os_type"].ToString());
	var update = root.AppendChild(document.CreateElement("LatestProductUpdate"))!;
	Add(update, "Version", updateVersion);
	Add(update, "Url", $"{ctx.Request.Scheme}://{ctx.Request.Host}/installers/{Uri.EscapeDataString(installerName)}");
	Add(update, "Size", installer.Length.ToString());
	Add(update, "Sha256", Convert.ToHexString(SHA256.HashData(installer)));
	Add(update, "FileName", installerName);
	var signedXml = new SignedXml(document) { SigningKey = signingCertificate.GetRSAPrivateKey() };
	var reference = new Reference { Uri = "" };
	reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
	signedXml.AddReference(reference);
	signedXml.ComputeSignature();
	root.AppendChild(document.ImportNode(signedXml.GetXml(), true));
	return Results.Text(document.OuterXml, "application/xml", Encoding.UTF8);
});
app.MapGet("/installers/{name}", (string name) =>
	name == installerName ? Results.Bytes(installer, "application/octet-stream") : throw NotFound());

// Message bus.
app.Map("/message_bus", async (HttpContext ctx) =>
{
	if (!ctx.WebSockets.IsWebSocketRequest)
	{
		throw new ApiError(400, "BadRequest", "A websocket request is expected.");
	}
	await store.Bus.Run(await ctx.WebSockets.AcceptWebSocketAsync());
});

app.Lifetime.ApplicationStarted.Register(() =>
	Console.WriteLine($"Storage server stand-in listening: user {store.S.Email} ({store.S.Identity}), data folder {dataFolder}"));
app.Run();

static string Bearer(HttpContext ctx)
{
	var authorization = ctx.Request.Headers.Authorization.ToString();
	return authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization[7..].Trim() : null;
}

static ApiError NotFound() => new(404, "NotFound", "Not found.");

static JsonObject Weblink(JsonObject w)
{
	var dto = (JsonObject)w.DeepClone();
	dto.Remove("file_id");
	return dto;
}
