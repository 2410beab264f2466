// Stand-in for the MeldaRix service's state, for tests and local runs: one account with its users,
// sessions, folders, files, shares and devices, seeded from seed.json and kept in memory.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace MeldaRixServer;

/// <summary>An error the service reports: a SOAP fault "***CODE**text***" or a REST errorMessage.</summary>
public class ServiceFault : Exception
{
    public string Code { get; }
    public ServiceFault(string code, string message) : base(message) { Code = code; }
}

public class User
{
    public string ID = "", Email = "", Password = "", FirstName = "", LastName = "", RootID = "", Settings = "";
    public bool Employee, SSO, HomeFolder = true;
}

public class Item
{
    public string ID = "", ParentID = "", Name = "", OwnerID = "";
    public bool IsFolder, PrivateZone;
    public byte[] Data = Array.Empty<byte>();
    public string? Hash;
    public DateTime UploadedUtc = DateTime.UtcNow;
}

public class Session
{
    public string ID = "";
    public User? User;
}

public class Share
{
    public string ID = "", Type = "", Title = "", FolderID = "", OwnerID = "";
    public List<string> ItemIDs = new();
    public List<string> Aliases = new();
}

/// <summary>A registered device, its users and the users whose data it must wipe.</summary>
public class Device
{
    public string ID = "", Name = "", Type = "";
    public HashSet<string> UserIDs = new(), WipePending = new();
}

public partial class Store
{
    public readonly object Lock = new();
    public string AccountID = "", CompanyName = "", Subdomain = "", PlanName = "", ReportsPath = "";
    public string[] PlanFeatures = Array.Empty<string>();
    public readonly List<User> Users = new();
    public readonly Dictionary<string, Item> Items = new();
    public readonly Dictionary<string, Session> Sessions = new();
    public readonly Dictionary<string, Share> Shares = new();
    public readonly Dictionary<string, (string FolderID, string UserID)> EncParams = new();
    public readonly Dictionary<string, Device> Devices = new();
    public readonly Dictionary<string, string> DownloadTokens = new();
    public readonly Dictionary<string, string> DownloadLogs = new();
    public JsonElement Seed;

    public static string NewFolderID() => "fo" + Guid.NewGuid().ToString().Substring(2);
    public static string NewFileID() => "fi" + Guid.NewGuid().ToString().Substring(2);
    public static string Md5(byte[] data) => Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();

    /// <summary>Reads the seed: the account, its users with their folders and files.</summary>
    public static Store Load(string seedPath)
    {
        var store = new Store();
        using var doc = JsonDocument.Parse(File.ReadAllText(seedPath));
        var seed = store.Seed = doc.RootElement.Clone();
        var account = seed.GetProperty("account");
        store.AccountID = account.GetProperty("id").GetString()!;
        store.CompanyName = account.GetProperty("companyName").GetString()!;
        store.Subdomain = account.GetProperty("subdomain").GetString()!;
        store.PlanName = account.GetProperty("planName").GetString()!;
        store.PlanFeatures = account.GetProperty("planFeatures").EnumerateArray().Select(f => f.GetString()!).ToArray();
        store.ReportsPath = Path.Combine(Path.GetTempPath(), "meldarix-stand-in-reports.log");
        File.Delete(store.ReportsPath);
        foreach (var u in seed.GetProperty("users").EnumerateArray())
        {
            var root = new Item { ID = NewFolderID(), Name = u.GetProperty("rootName").GetString()!, IsFolder = true };
            var user = new User
            {
                ID = u.TryGetProperty("id", out var id) ? id.GetString()! : "us" + Guid.NewGuid().ToString("n").Substring(0, 16),
                Email = u.GetProperty("email").GetString()!,
                Password = u.GetProperty("password").GetString()!,
                FirstName = u.GetProperty("firstName").GetString()!,
                LastName = u.GetProperty("lastName").GetString()!,
                Employee = u.GetProperty("employee").GetBoolean(),
                SSO = u.GetProperty("sso").GetBoolean(),
                HomeFolder = !u.TryGetProperty("homeFolder", out var home) || home.GetBoolean(),
                RootID = root.ID
            };
            root.OwnerID = user.ID;
            store.Users.Add(user);
            store.Items[root.ID] = root;
            foreach (var f in u.GetProperty("folders").EnumerateArray())
            {
                var path = f.GetProperty("path").GetString()!;
                var folder = store.AddFolder(store.Resolve(user, ParentPath(path)), NameOf(path));
                folder.PrivateZone = f.TryGetProperty("privateZone", out var pz) && pz.GetBoolean();
            }
            foreach (var f in u.GetProperty("files").EnumerateArray())
            {
                var path = f.GetProperty("path").GetString()!;
                var file = store.AddFile(store.Resolve(user, ParentPath(path)), NameOf(path), Encoding.UTF8.GetBytes(f.GetProperty("text").GetString()!), false);
                if (f.TryGetProperty("hashMissing", out var missing) && missing.GetBoolean())
                    file.Hash = null;
            }
        }
        foreach (var s in seed.GetProperty("shares").EnumerateArray())
        {
            var owner = store.FindUser(s.GetProperty("email").GetString()!)!;
            var share = new Share { ID = s.GetProperty("id").GetString()!, Type = s.GetProperty("type").GetString()!, Title = s.GetProperty("title").GetString()!, OwnerID = owner.ID };
            share.FolderID = store.Resolve(owner, s.GetProperty("folder").GetString()).ID;
            store.Shares[share.ID] = share;
        }
        foreach (var d in seed.GetProperty("devices").EnumerateArray())
        {
            var user = store.FindUser(d.GetProperty("email").GetString()!)!;
            var device = new Device { ID = d.GetProperty("id").GetString()!, Name = d.GetProperty("name").GetString()! };
            device.UserIDs.Add(user.ID);
            if (d.GetProperty("wipePending").GetBoolean())
                device.WipePending.Add(user.ID);
            store.Devices[device.ID] = device;
        }
        return store;
    }

    static string ParentPath(string path) => path.Substring(0, path.TrimEnd('/').LastIndexOf('/') + 1);
    static string NameOf(string path) => path.TrimEnd('/').Substring(path.TrimEnd('/').LastIndexOf('/') + 1);

    public User? FindUser(string email) => Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

    /// <summary>Starts a session; a null user makes an anonymous one.</summary>
    public Session NewSession(User? user)
    {
        lock (Lock)
        {
            var session = new Session { ID = "au" + Guid.NewGuid().ToString("n"), User = user };
            Sessions[session.ID] = session;
            return session;
        }
    }

    /// <summary>The signed-in user of a live session, else an AUTH fault.</summary>
    public User UserOf(string? authID)
    {
        lock (Lock)
        {
            if (authID != null && Sessions.TryGetValue(authID, out var s) && s.User != null)
                return s.User;
            throw new ServiceFault("AUTH", "Invalid or expired authentication ID");
        }
    }

    /// <summary>A live session, signed in or anonymous, else an AUTH fault.</summary>
    public Session SessionOf(string? authID)
    {
        lock (Lock)
        {
            if (authID != null && Sessions.TryGetValue(authID, out var s))
                return s;
            throw new ServiceFault("AUTH", "Invalid or expired authentication ID");
        }
    }

    public bool IsUnder(Item item, Item folder)
    {
        for (var i = item; i != null; i = Items.GetValueOrDefault(i.ParentID))
            if (i.ID == folder.ID)
                return true;
        return false;
    }

    /// <summary>An item of the user's by ID or by path from the user's root ("root" is the root).</summary>
    public Item Resolve(User user, string? idOrPath)
    {
        lock (Lock)
        {
            var root = Items[user.RootID];
            var key = (idOrPath ?? "").Trim();
            if (key == "" || key == "/" || key == "root")
                return root;
            if (Items.TryGetValue(key, out var byId) && IsUnder(byId, root))
                return byId;
            var item = root;
            foreach (var part in key.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                item = Children(item).FirstOrDefault(c => string.Equals(c.Name, part, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ServiceFault("NOTFOUND", "Item " + idOrPath + " not found");
            }
            return item;
        }
    }

    public List<Item> Children(Item folder)
    {
        lock (Lock)
            return Items.Values.Where(i => i.ParentID == folder.ID && i.ID != folder.ID).OrderBy(i => !i.IsFolder).ThenBy(i => i.Name).ToList();
    }

    /// <summary>The item's path from the given folder, "" for the folder itself, else "/A/B".</summary>
    public string PathFrom(Item folder, Item item)
    {
        lock (Lock)
        {
            var path = "";
            for (var i = item; i.ID != folder.ID; i = Items[i.ParentID])
                path = "/" + i.Name + path;
            return path;
        }
    }

    /// <summary>The existing child folder of that name, else a new one.</summary>
    public Item AddFolder(Item parent, string name)
    {
        lock (Lock)
        {
            var existing = Children(parent).FirstOrDefault(c => c.IsFolder && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                return existing;
            var folder = new Item { ID = NewFolderID(), ParentID = parent.ID, Name = name, IsFolder = true, OwnerID = parent.OwnerID, PrivateZone = parent.PrivateZone };
            Items[folder.ID] = folder;
            return folder;
        }
    }

    /// <summary>Stores a file in the folder; a file of that name is replaced when overwrite is set, else EXISTS.</summary>
    public Item AddFile(Item folder, string name, byte[] data, bool overwrite)
    {
        lock (Lock)
        {
            if (!folder.IsFolder)
                throw new ServiceFault("NOTFOUND", "Folder " + folder.ID + " not found");
            var existing = Children(folder).FirstOrDefault(c => !c.IsFolder && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (existing != null && !overwrite)
                throw new ServiceFault("EXISTS", "A file named " + name + " already exists");
            if (existing != null)
                Items.Remove(existing.ID);
            var file = new Item { ID = NewFileID(), ParentID = folder.ID, Name = name, Data = data, Hash = Md5(data), OwnerID = folder.OwnerID };
            Items[file.ID] = file;
            return file;
        }
    }

    /// <summary>Upload parameters naming a folder and its user; "PrivateZone…" for folders in a private zone.</summary>
    public string EncParamsFor(Item folder, User user)
    {
        lock (Lock)
        {
            var encParams = (folder.PrivateZone ? "PrivateZone" : "ep") + Guid.NewGuid().ToString("n");
            EncParams[encParams] = (folder.ID, user.ID);
            return encParams;
        }
    }

    /// <summary>The folder and user that upload parameters name, else a NOTFOUND fault.</summary>
    public (Item Folder, User User) FromEncParams(string? encParams)
    {
        lock (Lock)
        {
            if (encParams != null && EncParams.TryGetValue(encParams, out var target) && Items.TryGetValue(target.FolderID, out var folder))
                return (folder, Users.First(u => u.ID == target.UserID));
            throw new ServiceFault("NOTFOUND", "Unknown upload parameters");
        }
    }

    /// <summary>The folder a request share takes uploads into, null when the ID names no request share.</summary>
    public Item? RequestFolder(string? shareID)
    {
        lock (Lock)
            return Shares.TryGetValue(shareID ?? "", out var share) && share.Type == "request" ? Items.GetValueOrDefault(share.FolderID) : null;
    }

    /// <summary>Appends a line to the reports file, where a run can read it.</summary>
    public void Record(string kind, string text)
    {
        lock (Lock)
            File.AppendAllText(ReportsPath, DateTime.UtcNow.ToString("o") + " " + kind + ": " + text.Replace("\r", "").Replace("\n", " | ") + "\n");
    }

    /// <summary>The user whose email and password sign in, when the account's filters let the user through.</summary>
    public User? AccountUser(string? email, string? password, bool employeesOnly, bool requireHomeFolders)
    {
        var user = FindUser(email ?? "");
        if (user == null || user.Password != password || (employeesOnly && !user.Employee) || (requireHomeFolders && !user.HomeFolder))
            return null;
        return user;
    }

    /// <summary>Ends a live session, else an AUTH fault.</summary>
    public void EndSession(string? authID)
    {
        lock (Lock)
        {
            if (authID == null || !Sessions.Remove(authID))
                throw new ServiceFault("AUTH", "Invalid or expired authentication ID");
        }
    }

    /// <summary>An item that must be a folder, else a NOTFOUND fault.</summary>
    public Item FolderOf(User user, string? idOrPath)
    {
        var item = Resolve(user, idOrPath);
        return item.IsFolder ? item : throw new ServiceFault("NOTFOUND", "Folder " + idOrPath + " not found");
    }

    /// <summary>An item that must be a file, else a NOTFOUND fault.</summary>
    public Item FileOf(User user, string? idOrPath)
    {
        var item = Resolve(user, idOrPath);
        return item.IsFolder ? throw new ServiceFault("NOTFOUND", "File " + idOrPath + " not found") : item;
    }

    public int FileCount(Item folder) => Children(folder).Count(c => !c.IsFolder);

    /// <summary>The latest upload time of the item and everything under it.</summary>
    public DateTime LatestUnder(Item item)
    {
        lock (Lock)
            return Items.Values.Where(i => IsUnder(i, item)).Max(i => i.UploadedUtc);
    }

    /// <summary>Removes the item and everything under it.</summary>
    public void Remove(Item item)
    {
        lock (Lock)
            foreach (var gone in Items.Values.Where(i => IsUnder(i, item)).ToList())
                Items.Remove(gone.ID);
    }

    /// <summary>Moves and renames an item, else EXISTS when the folder holds another item of that name.</summary>
    public void Move(Item item, Item folder, string name)
    {
        lock (Lock)
        {
            if (!folder.IsFolder || IsUnder(folder, item))
                throw new ServiceFault("NOTFOUND", "Folder " + folder.ID + " not found");
            if (Children(folder).Any(c => c.ID != item.ID && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ServiceFault("EXISTS", "An item named " + name + " already exists");
            item.ParentID = folder.ID;
            item.Name = name;
        }
    }

    /// <summary>A download token for the file, good for download.ashx and downloadprepstart.ashx.</summary>
    public string NewDownloadToken(Item file)
    {
        lock (Lock)
        {
            var token = "dt" + Guid.NewGuid().ToString("n");
            DownloadTokens[token] = file.ID;
            return token;
        }
    }

    public string DownloadUrl(string appUrl, Item file) => appUrl + "/download.ashx?dt=" + NewDownloadToken(file);

    /// <summary>The file a download token names, null for an unknown token or a deleted file.</summary>
    public Item? DownloadFile(string? token)
    {
        lock (Lock)
            return token != null && DownloadTokens.TryGetValue(token, out var id) ? Items.GetValueOrDefault(id) : null;
    }

    /// <summary>Registers the user on the device, a new one when no ID is given; name and type when given.</summary>
    public Device RegisterDevice(User user, string? deviceID, string? name, string? type)
    {
        lock (Lock)
        {
            var id = string.IsNullOrEmpty(deviceID) ? "dv" + Guid.NewGuid().ToString("n") : deviceID;
            var device = Devices.GetValueOrDefault(id) ?? (Devices[id] = new Device { ID = id });
            device.Name = name ?? device.Name;
            device.Type = type ?? device.Type;
            device.UserIDs.Add(user.ID);
            return device;
        }
    }

    /// <summary>Clears the pending wipes of those users on the device; answers the IDs it cleared.</summary>
    public string[] ClearWipes(string? deviceID, IEnumerable<string?> userIDs)
    {
        lock (Lock)
        {
            var device = Devices.GetValueOrDefault(deviceID ?? "");
            return device == null ? Array.Empty<string>() : userIDs.Where(id => id != null && device.WipePending.Remove(id)).Select(id => id!).ToArray();
        }
    }
}
