// Stand-in for the MeldaRix service, for tests and local runs: its SOAP 1.1 web service (document/literal).
// Reads the request envelope, runs the operation on the store and writes the reply with XmlSerializer,
// the way the client's proxy reads it.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using MeldaRix.Services.WasabiWS;

namespace MeldaRixServer;

public static class Soap
{
    public const string Ns = "http://meldarix.com/wasabi/1.0";
    const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
    const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";
    /// <summary>The permissions an opened item reports: view, download, upload and delete.</summary>
    const int FullPermissions = 15;
    static readonly ConcurrentDictionary<(Type, string), XmlSerializer> Serializers = new();

    public static async Task Handle(Store store, HttpContext context)
    {
        byte[] reply;
        try
        {
            var envelope = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
            var request = envelope.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Body")?.Elements().FirstOrDefault()
                ?? throw new ServiceFault("ERROR", "No request in the SOAP body");
            var message = request.Name.LocalName;
            var call = new Call(store, request, "https://" + context.Request.Host);
            var result = Run(store, message, call);
            reply = Envelope(w =>
            {
                w.WriteStartElement(message + "Response", Ns);
                if (result != null)
                    Write(w, message + "Result", result);
                foreach (var (name, value) in call.Outs)
                    Write(w, name, value);
                w.WriteEndElement();
            });
        }
        catch (Exception e)
        {
            var fault = e as ServiceFault ?? new ServiceFault("ERROR", e.Message);
            context.Response.StatusCode = 500;
            reply = Envelope(w =>
            {
                w.WriteStartElement("soap", "Fault", SoapNs);
                w.WriteElementString("faultcode", "soap:Server");
                w.WriteElementString("faultstring", "***" + fault.Code + "**" + fault.Message + "***");
                w.WriteEndElement();
            });
        }
        context.Response.ContentType = "text/xml; charset=utf-8";
        context.Response.ContentLength = reply.Length;
        await context.Response.Body.WriteAsync(reply);
    }

    static byte[] Envelope(Action<XmlWriter> body)
    {
        var stream = new MemoryStream();
        using (var w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
        {
            w.WriteStartDocument();
            w.WriteStartElement("soap", "Envelope", SoapNs);
            w.WriteAttributeString("xmlns", "xsi", null, XsiNs);
            w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            w.WriteStartElement("soap", "Body", SoapNs);
            body(w);
            w.WriteEndDocument();
        }
        return stream.ToArray();
    }

    static XmlSerializer SerializerFor(Type type, string element) =>
        Serializers.GetOrAdd((type, element), key => new XmlSerializer(key.Item1, new XmlRootAttribute(key.Item2) { Namespace = Ns }));

    static void Write(XmlWriter w, string element, object value) => SerializerFor(value.GetType(), element).Serialize(w, value);

    /// <summary>One request: its parameters by name, the caller's application URL and the out values of the reply.</summary>
    class Call(Store store, XElement request, string appUrl)
    {
        public readonly string AppUrl = appUrl;
        public readonly List<(string, object)> Outs = new();

        XElement? Arg(string name) => request.Elements().FirstOrDefault(e => e.Name.LocalName == name);

        public string? S(string name)
        {
            var e = Arg(name);
            return e == null || (string?)e.Attribute(XName.Get("nil", XsiNs)) == "true" ? null : e.Value;
        }

        public bool B(string name) => XmlConvert.ToBoolean(S(name) ?? "false");
        public long L(string name) => XmlConvert.ToInt64(S(name) ?? "0");
        public string[] Strings(string name) => Arg(name)?.Elements().Select(e => e.Value).ToArray() ?? Array.Empty<string>();

        public T[] Objects<T>(string name)
        {
            var e = Arg(name);
            return e == null ? Array.Empty<T>() : (T[])SerializerFor(typeof(T[]), name).Deserialize(new StringReader(e.ToString()))!;
        }

        public User User => store.UserOf(S("authID"));
        public void Out(string name, object value) => Outs.Add((name, value));
    }

    static object? Run(Store store, string message, Call c)
    {
        switch (message)
        {
            case "Authenticate":
                return SignIn(store, c, PasswordUser(store, c), false);
            case "Authenticate2":
                return SignIn(store, c, PasswordUser(store, c), true);
            case "AuthenticateDevice":
                var deviceUser = PasswordUser(store, c);
                if (!string.IsNullOrEmpty(c.S("deviceID")))
                    store.RegisterDevice(deviceUser, c.S("deviceID"), null, null);
                return SignIn(store, c, deviceUser, true);
            case "AuthenticateSSO":
                return SignIn(store, c, SsoUser(store, c.S("assertString")), true);
            case "AuthenticateSAML":
                return SignIn(store, c, SsoUser(store, c.S("samlTokenString")), true);
            case "AuthenticateAuthID":
                return SignIn(store, c, c.User, true);
            case "Logout":
                store.EndSession(c.S("authID"));
                return null;
            case "ChangePassword":
                var changing = c.User;
                if (!string.Equals(changing.Email, c.S("userEmailAddress"), StringComparison.OrdinalIgnoreCase))
                    throw new ServiceFault("AUTH", "The email address is not the signed-in user's");
                changing.Password = c.S("newPassword") ?? "";
                return null;
            case "GetAccountsByEmailPasswordRequireHomeFolders":
                var accountUser = store.AccountUser(c.S("email"), c.S("password"), c.B("employeesOnly"), c.B("requireHomeFolders"));
                return accountUser == null ? Array.Empty<AccountInfo>()
                    : new[] { new AccountInfo { AccountID = store.AccountID, CompanyName = store.CompanyName, Subdomain = store.Subdomain } };

            case "GetDirectory":
            case "GetDirectoryEx":
                return Listing(store, c).Select(l => Entry(l.Item, l.RelPath)).ToArray();
            case "GetDirectory2":
                return Listing(store, c).Select(l => Entry2(store, l.Item, l.RelPath)).ToArray();
            case "GetItemInfo":
                return Info(store, c.User, c.S("IDorPath"));
            case "GetItemInfoByID":
                return Info(store, c.User, ByID(store, c.S("ID")));
            case "GetItemInfoByPath":
                return Info(store, c.User, "/" + c.S("path")?.TrimStart('/'));
            case "GetItemInfo2":
            case "GetItemInfoByID2":
                var infoUser = c.User;
                var infoItem = store.Resolve(infoUser, message == "GetItemInfo2" ? c.S("IDorPath") : ByID(store, c.S("ID")));
                return Entry2(store, infoItem, InfoPath(store, infoUser, infoItem));
            case "UpdateHashes":
                var root = store.Items[c.User.RootID];
                lock (store.Lock)
                {
                    var missing = store.Items.Values.Where(i => !i.IsFolder && i.Hash == null && store.IsUnder(i, root)).ToList();
                    missing.ForEach(i => i.Hash = Store.Md5(i.Data));
                    return missing.Count;
                }

            case "CreateFolderIfNecessary":
                var name = c.S("newFolderName") ?? "";
                if (name.Trim() == "")
                    throw new ServiceFault("INVALID", "A folder needs a name");
                return store.AddFolder(store.FolderOf(c.User, c.S("parentIdOrPath")), name).ID;
            case "DeleteFile":
                store.Remove(store.FileOf(c.User, c.S("itemIDOrPath")));
                return true;
            case "DeleteFolder":
                var folderUser = c.User;
                var folder = store.FolderOf(folderUser, c.S("sfIDorPath"));
                if (folder.ID == folderUser.RootID)
                    throw new ServiceFault("DENIED", "The root folder cannot be deleted");
                if (c.B("failIfFolderNotEmpty") && store.Children(folder).Count > 0)
                    throw new ServiceFault("NOTEMPTY", "Folder " + folder.Name + " is not empty");
                store.Remove(folder);
                return true;
            case "RenameFile":
                var renamed = store.Resolve(c.User, c.S("itemIdOrPath"));
                store.Move(renamed, store.Items[renamed.ParentID], c.S("newFilename") ?? "");
                return true;
            case "CopySameFolder":
                var original = store.FileOf(c.User, c.S("itemIdOrPath"));
                return store.AddFile(store.Items[original.ParentID], c.S("newFilename") ?? "", original.Data, false).ID;
            case "MoveFile":
            case "MoveFile2":
                var moveUser = c.User;
                var moved = store.Resolve(moveUser, c.S("itemIdOrPath"));
                store.Move(moved, store.FolderOf(moveUser, c.S("newParentIdOrPath")), message == "MoveFile2" ? c.S("newFilename") ?? "" : moved.Name);
                return true;

            case "GetDownloadUrlSingleFile2":
                var url = store.DownloadUrl(c.AppUrl, store.FileOf(c.User, c.S("sfIDorPath")));
                c.Out("token", c.AppUrl + "/");
                return url;
            case "GetDownloadTokensMultipleFiles":
                var tokenUser = c.User;
                return c.Strings("itemIds").SelectMany(id =>
                {
                    var file = store.FileOf(tokenUser, id);
                    var token = store.NewDownloadToken(file);
                    return new[] { token, PrepXml(file, token) };
                }).ToArray();
            case "GetStorageCenterUrlAndAuthID":
                c.Out("authID", store.NewSession(null).ID);
                return c.AppUrl + "/";
            case "GetUploadEncParamsAnon":
                var requestFolder = store.RequestFolder(c.S("parentIDorPath"))
                    ?? throw new ServiceFault("NOTFOUND", "Request " + c.S("parentIDorPath") + " not found");
                var encParams = store.EncParamsFor(requestFolder, store.Users.First(u => u.ID == requestFolder.OwnerID));
                c.Out("authID", store.NewSession(null).ID);
                return encParams;

            case "CreateNewShareID":
                var shareUser = c.User;
                var type = (c.S("type") ?? "").ToLowerInvariant();
                var share = new Share { ID = (type == "request" ? "r" : "s") + Guid.NewGuid().ToString("n").Substring(0, 16), Type = type, Title = c.S("title") ?? "", OwnerID = shareUser.ID };
                if (type == "request")
                    share.FolderID = store.FolderOf(shareUser, c.S("parentID")).ID;
                lock (store.Lock)
                    store.Shares[share.ID] = share;
                return share.ID;
            case "AddItemsToShareID_2":
                var addUser = c.User;
                var added = ShareOf(store, addUser, c.S("shareID"));
                var ids = (c.S("itemIDsCommaSeparated") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(id => store.Resolve(addUser, id).ID).ToList();
                lock (store.Lock)
                    added.ItemIDs.AddRange(ids);
                return true;
            case "DeleteShareIDRecord":
                lock (store.Lock)
                    return store.Shares.Remove(c.S("shareID") ?? "");
            case "CreateAliasForEmail":
                var aliased = ShareOf(store, c.User, c.S("shareID"));
                var alias = "a" + Guid.NewGuid().ToString("n").Substring(0, 16);
                lock (store.Lock)
                    aliased.Aliases.Add(alias);
                store.Record("Alias", alias + " for " + c.S("email") + " on " + aliased.ID);
                return alias;
            case "CreateAndNotify":
                _ = c.User;
                foreach (var email in c.Strings("emails"))
                    store.Record("Notice", "to " + email + " from " + c.S("userNameFirst") + " " + c.S("userNameLast") + " <" + c.S("userEmailAddress") + "> via " + c.S("systemName"));
                return null;

            case "MagellanOpenItem":
                return Open(store, c);
            case "MagellanOpenItem2":
                c.Out("prepStatus", FullPermissions);
                return Open(store, c);
            case "MagellanOpenItem3":
                c.Out("prepStatus", FullPermissions);
                c.Out("prepStorageCenterUrl", c.AppUrl + "/");
                return Open(store, c);
            case "MagellanLogDownload":
                _ = c.User;
                string? logged;
                lock (store.Lock)
                    logged = store.DownloadLogs.GetValueOrDefault(c.S("downloadLogInfo") ?? "");
                if (logged == null)
                    throw new ServiceFault("NOTFOUND", "Download " + c.S("downloadLogInfo") + " not found");
                store.Record("Download", c.S("downloadLogInfo") + " item " + logged + " complete " + c.B("isComplete") + " bytes " + c.L("bytesDownloaded")
                    + " from " + new DateTime(c.L("startTime"), DateTimeKind.Utc).ToString("o") + " to " + new DateTime(c.L("endTime"), DateTimeKind.Utc).ToString("o")
                    + " ip " + c.S("ipAddress") + " server " + c.S("serverName") + " status " + c.S("status") + " " + c.S("statusDetail"));
                return null;

            case "RegisterDeviceUserWithType":
                return store.RegisterDevice(c.User, c.S("deviceID"), c.S("deviceName"), c.S("deviceType")).ID;
            case "CheckWipe":
                lock (store.Lock)
                    return store.Devices.GetValueOrDefault(c.S("deviceID") ?? "")?.WipePending.ToArray() ?? Array.Empty<string>();
            case "ReportWipe":
                return store.ClearWipes(c.S("deviceID"), c.Strings("wipedUserIDs"));
            case "ReportWipe2":
                return store.ClearWipes(c.S("deviceID"), c.Objects<DeviceUserWipe>("wipedUsers").Select(w => w.UserID));

            case "ReportError":
                store.Record("ReportError", c.S("subject") + ": " + c.S("message"));
                return null;
            case "SendErrorLog":
                var attachments = c.Objects<EmailAttachment>("attachments").Select(a => a.Name + " (" + (a.Data?.Length ?? 0) + " bytes)");
                store.Record("SendErrorLog", c.S("subject") + ": " + c.S("body") + " [attachments: " + string.Join(", ", attachments) + "]");
                return true;
            case "AppReport":
                store.Record("AppReport", c.User.Email + " " + c.S("applicationCode") + " " + c.S("version"));
                return true;

            case "GetOutlookInformation":
                _ = c.User;
                return store.Seed.GetProperty("outlook").Deserialize<OutlookInformation>(new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } });
            case "ConfirmUser":
                var confirmed = c.User;
                confirmed.Settings = c.S("settings") ?? "";
                store.Record("ConfirmUser", confirmed.Email + ": " + confirmed.Settings);
                return null;
        }
        throw new ServiceFault("ERROR", "Unknown operation " + message);
    }

    static User PasswordUser(Store store, Call c)
    {
        var user = store.FindUser(c.S("username") ?? "");
        return user != null && user.Password == c.S("password") ? user : throw new ServiceFault("AUTH", "Invalid username or password");
    }

    /// <summary>The single sign-on user an assertion names: a SAML document's NameID (plain or base64), or an email address.</summary>
    static User SsoUser(Store store, string? assertion)
    {
        var text = assertion ?? "";
        try
        {
            text = Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
        catch (FormatException)
        {
        }
        if (text.TrimStart().StartsWith('<'))
            text = XDocument.Parse(text).Descendants().FirstOrDefault(e => e.Name.LocalName == "NameID")?.Value ?? "";
        var user = store.FindUser(text.Trim());
        return user != null && user.SSO ? user : throw new ServiceFault("AUTH", "The assertion names no single sign-on user");
    }

    static LoginInformation SignIn(Store store, Call c, User user, bool outs)
    {
        if (outs)
        {
            c.Out("loggedInUserID", user.ID);
            c.Out("loggedInAccountID", store.AccountID);
        }
        return new LoginInformation
        {
            AuthenticationID = store.NewSession(user).ID,
            CompanyName = store.CompanyName,
            PlanName = store.PlanName,
            PlanFeatures = store.PlanFeatures,
            UserNameFirst = user.FirstName,
            UserNameLast = user.LastName,
            UserEmailAddress = user.Email,
            ApplicationUrl = c.AppUrl,
            StorageCenterUrl = c.AppUrl + "/"
        };
    }

    /// <summary>An ID only (or "root"): anything else is NOTFOUND, so a path does not pass as an ID.</summary>
    static string ByID(Store store, string? id)
    {
        lock (store.Lock)
            return id == "root" || (id != null && store.Items.ContainsKey(id)) ? id : throw new ServiceFault("NOTFOUND", "Item " + id + " not found");
    }

    static Share ShareOf(Store store, User user, string? shareID)
    {
        lock (store.Lock)
            return store.Shares.TryGetValue(shareID ?? "", out var share) && share.OwnerID == user.ID ? share : throw new ServiceFault("NOTFOUND", "Share " + shareID + " not found");
    }

    /// <summary>The listed item first with RelPath "", then what is under it, each with its folder's path from the listed one.</summary>
    static List<(Item Item, string RelPath)> Listing(Store store, Call c)
    {
        var top = store.Resolve(c.User, c.S("parentIdOrPath"));
        bool recursive = c.B("recursive"), foldersOnly = c.B("foldersOnly");
        var list = new List<(Item, string)> { (top, "") };
        void Add(Item folder)
        {
            var relPath = store.PathFrom(top, folder) + "/";
            foreach (var child in store.Children(folder).Where(i => i.IsFolder || !foldersOnly))
            {
                list.Add((child, relPath));
                if (recursive && child.IsFolder)
                    Add(child);
            }
        }
        if (top.IsFolder)
            Add(top);
        return list;
    }

    /// <summary>The path of the item's folder from the user's root, "" for the root itself.</summary>
    static string InfoPath(Store store, User user, Item item) =>
        item.ID == user.RootID ? "" : store.PathFrom(store.Items[user.RootID], store.Items[item.ParentID]) + "/";

    static DirectoryEntry Info(Store store, User user, string? idOrPath)
    {
        var item = store.Resolve(user, idOrPath);
        return Entry(item, InfoPath(store, user, item));
    }

    static DirectoryEntry Entry(Item item, string relPath) => new DirectoryEntry
    {
        Type = item.IsFolder ? "folder" : "file",
        ID = item.ID,
        ParentID = item.ParentID,
        RelPath = relPath,
        FileName = item.Name,
        Name = item.Name,
        SizeBytes = item.Data.LongLength,
        UploadedDateUtcTicks = item.UploadedUtc.Ticks,
        Hash = item.Hash
    };

    static DirectoryEntry2 Entry2(Store store, Item item, string relPath) => new DirectoryEntry2
    {
        Type = item.IsFolder ? "folder" : "file",
        ID = item.ID,
        ParentID = item.ParentID,
        RelPath = relPath,
        FileName = item.Name,
        Name = item.Name,
        SizeBytes = item.Data.LongLength,
        UploadedDateUtcTicks = item.UploadedUtc.Ticks,
        Hash = item.Hash,
        FileCount = item.IsFolder ? store.FileCount(item) : 0,
        ProgenyEditDateUtcTicks = store.LatestUnder(item).Ticks
    };

    static string PrepXml(Item file, string token) =>
        new XElement("prep", new XElement("file", new XAttribute("id", file.ID), new XAttribute("token", token), new XAttribute("name", file.Name),
            new XAttribute("size", file.Data.LongLength))).ToString(SaveOptions.DisableFormatting);

    /// <summary>An opened item: a folder with its children, or a file with a download token, its prep XML and a download log.</summary>
    static OpenFileInformation Open(Store store, Call c)
    {
        var user = c.User;
        var item = store.Resolve(user, c.S("itemIDorPath"));
        var info = new OpenFileInformation { IsFolder = item.IsFolder, Item = Entry(item, InfoPath(store, user, item)) };
        if (item.IsFolder)
            info.Children = store.Children(item).Select(i => Entry(i, "/")).ToArray();
        else
        {
            info.MagellanToken = store.NewDownloadToken(item);
            info.PrepXml = PrepXml(item, info.MagellanToken);
            info.DownloadLogInfo = "dl" + Guid.NewGuid().ToString("n");
            lock (store.Lock)
                store.DownloadLogs[info.DownloadLogInfo] = item.ID;
        }
        return info;
    }
}
