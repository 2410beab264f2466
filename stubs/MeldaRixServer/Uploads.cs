// The stand-in's storage-center upload pages and the REST "file" ops that prepare uploads to them.
using System.Text.Json;

namespace MeldaRixServer;

/// <summary>An upload in progress: its parts by index, kept until its finish call stores the file.</summary>
public class PendingUpload
{
    public string ID = "", Name = "", FolderID = "", FileHash = "";
    public long Size;
    public bool Threaded;
    public readonly SortedDictionary<int, byte[]> Parts = new();
}

public partial class Store
{
    public readonly Dictionary<string, PendingUpload> PendingUploads = new();
}

public static class Uploads
{
    /// <summary>Maps the upload pages; each needs a live session and answers "ERROR - …" text on a fault.</summary>
    public static void Map(WebApplication app, Store store)
    {
        Page(app, store, "POST", "/upload-singlechunk.aspx", (c, body) => Save(store, c, Q(c, "filename"), body, Q(c, "filehash")));
        Page(app, store, "GET", "/upload-streaming-1.aspx", (c, _) => Begin(store, c, Q(c, "uploadid")).ID);
        Page(app, store, "POST", "/upload-streaming-2.aspx", (c, body) => StreamChunk(store, c, body));
        Page(app, store, "GET", "/upload-resumable-1.aspx", (c, _) => Begin(store, c, "").ID);
        Page(app, store, "POST", "/upload-resumable-2.aspx", (c, body) => Part(store, c, body));
        Page(app, store, "GET", "/upload-resumable-3.aspx", (c, _) => { var u = UploadOf(store, c); return Finish(store, c, u, Join(store, u), u.FileHash); });
        Page(app, store, "GET", "/upload-threaded-1.aspx", (c, _) => JsonSerializer.Serialize(
            Threaded(store, c, Folder(store, c), Flag(c, "skipResumeCheck"), "&encparams=" + Q(c, "encparams"))));
        Page(app, store, "POST", "/upload-threaded-2.aspx", (c, body) => Part(store, c, body));
        Page(app, store, "GET", "/upload-threaded-3.aspx", (c, _) =>
        {
            var u = UploadOf(store, c);
            var id = Finish(store, c, u, Join(store, u), Q(c, "filehash"));
            return Q(c, "fmt") == "json" ? JsonSerializer.Serialize(new { error = false, value = new[] { new { id } } }) : id;
        });
    }

    /// <summary>The REST "file" upload ops: encparams for a folder, or the page URLs of the PrivateZone uploads.</summary>
    public static object Rest(Store store, HttpContext context, string op)
    {
        var c = context;
        var authid = Q(c, "authid");
        store.SessionOf(authid);
        var pid = Q(c, "pid");
        var folder = store.RequestFolder(pid) ?? store.FolderOf(store.UserOf(authid), pid);
        var encParams = store.EncParamsFor(folder, store.Users.First(u => u.ID == folder.OwnerID));
        var target = "&pid=" + Uri.EscapeDataString(pid) + "&overwrite=" + Flag(c, "overwrite").ToString().ToLower() + "&encparams=" + encParams;
        var sc = "https://" + c.Request.Host + "/";
        switch (op)
        {
            case "upload-wasabi-prep":
                return encParams;
            case "upload":
                return sc + "upload-singlechunk.aspx?authid=" + authid + "&filename=" + Uri.EscapeDataString(Q(c, "filename")) + target;
            case "upload-stream":
                var id = NewID();
                return new
                {
                    prepUrl = sc + "upload-streaming-1.aspx?authid=" + authid + "&uploadid=" + id + "&filename=" + Uri.EscapeDataString(Q(c, "filename")),
                    url = sc + "upload-streaming-2.aspx?authid=" + authid + "&uploadid=" + id + target
                };
            case "upload-resumable":
                var u = Begin(store, c, "");
                return new
                {
                    uploadid = u.ID,
                    uploadUrl = sc + "upload-resumable-2.aspx?authid=" + authid + "&uploadid=" + u.ID,
                    finishUrl = sc + "upload-resumable-3.aspx?authid=" + authid + "&uploadid=" + u.ID + target
                };
            case "upload-threaded":
                return Threaded(store, c, folder, Flag(c, "startOver"), target);
            default:
                throw new ServiceFault("NOTFOUND", "Unknown operation " + op);
        }
    }

    static void Page(WebApplication app, Store store, string method, string path, Func<HttpContext, byte[], string> page)
    {
        app.MapMethods(path, new[] { method }, async (HttpContext c) =>
        {
            var body = new MemoryStream();
            await c.Request.Body.CopyToAsync(body);
            string reply;
            try
            {
                store.SessionOf(Q(c, "authid"));
                reply = page(c, body.ToArray());
            }
            catch (ServiceFault f)
            {
                reply = Q(c, "fmt") == "json" ? JsonSerializer.Serialize(new { error = true, errorMessage = f.Message }) : "ERROR - " + f.Message;
            }
            c.Response.ContentType = "text/plain; charset=utf-8";
            await c.Response.WriteAsync(reply);
        });
    }

    /// <summary>The first value of a query parameter (the chunk URLs repeat authid), else "".</summary>
    static string Q(HttpContext c, string name) => c.Request.Query[name].FirstOrDefault() ?? "";

    static bool Flag(HttpContext c, string name) => bool.TryParse(Q(c, name), out var value) && value;

    static string NewID() => "up" + Guid.NewGuid().ToString("n");

    /// <summary>The upload's target: a request share's folder when pid names one, else the folder of the encparams.</summary>
    static Item Folder(Store store, HttpContext c) => store.RequestFolder(Q(c, "pid")) ?? store.FromEncParams(Q(c, "encparams")).Folder;

    static void Check(byte[] data, string hash)
    {
        if (!string.Equals(Store.Md5(data), hash, StringComparison.OrdinalIgnoreCase))
            throw new ServiceFault("HASH", "The data does not match its hash " + hash);
    }

    /// <summary>Checks the whole file's hash and stores it in the target folder, honouring overwrite; answers its ID.</summary>
    static string Save(Store store, HttpContext c, string name, byte[] data, string hash)
    {
        Check(data, hash);
        return store.AddFile(Folder(store, c), name, data, Flag(c, "overwrite")).ID;
    }

    static string Finish(Store store, HttpContext c, PendingUpload upload, byte[] data, string hash)
    {
        var id = Save(store, c, upload.Name, data, hash);
        lock (store.Lock)
            store.PendingUploads.Remove(upload.ID);
        return id;
    }

    static PendingUpload Begin(Store store, HttpContext c, string id)
    {
        var upload = new PendingUpload { ID = id == "" ? NewID() : id, Name = Q(c, "filename"), FileHash = Q(c, "filehash") };
        lock (store.Lock)
            store.PendingUploads[upload.ID] = upload;
        return upload;
    }

    static PendingUpload UploadOf(Store store, HttpContext c)
    {
        lock (store.Lock)
            return store.PendingUploads.GetValueOrDefault(Q(c, "uploadid")) ?? throw new ServiceFault("NOTFOUND", "Unknown upload " + Q(c, "uploadid"));
    }

    static byte[] Join(Store store, PendingUpload upload)
    {
        var data = new MemoryStream();
        lock (store.Lock)
            foreach (var part in upload.Parts.Values)
                data.Write(part);
        return data.ToArray();
    }

    /// <summary>A part checked against its hash, kept by index.</summary>
    static string Part(Store store, HttpContext c, byte[] body)
    {
        var upload = UploadOf(store, c);
        Check(body, Q(c, "hash"));
        lock (store.Lock)
            upload.Parts[int.Parse(Q(c, "index"))] = body;
        return "true";
    }

    /// <summary>A streaming chunk checked against its hash and appended; the finishing one stores the file.</summary>
    static string StreamChunk(Store store, HttpContext c, byte[] body)
    {
        var upload = UploadOf(store, c);
        Check(body, Q(c, "hash"));
        if (Q(c, "finish") == "true")
            return Finish(store, c, upload, [.. Join(store, upload), .. body], Q(c, "filehash"));
        lock (store.Lock)
            upload.Parts[upload.Parts.Count] = body;
        return "true";
    }

    /// <summary>
    /// Starts a threaded upload, or offers to resume an unfinished one of the same name and size to the
    /// same folder from its leading contiguous parts (later parts are dropped); startOver replaces it.
    /// </summary>
    static object Threaded(Store store, HttpContext c, Item folder, bool startOver, string target)
    {
        var name = Q(c, "filename");
        var size = long.Parse(Q(c, "filesize"));
        var authid = Q(c, "authid");
        var sc = "https://" + c.Request.Host + "/";
        lock (store.Lock)
        {
            var upload = store.PendingUploads.Values.FirstOrDefault(u => u.Threaded && u.FolderID == folder.ID && u.Size == size
                && string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
            var resume = upload != null && !startOver;
            if (upload != null && startOver)
                store.PendingUploads.Remove(upload.ID);
            if (upload == null || startOver)
            {
                upload = new PendingUpload { ID = NewID(), Name = name, Size = size, FolderID = folder.ID, Threaded = true };
                store.PendingUploads[upload.ID] = upload;
            }
            var index = -1;
            while (upload.Parts.ContainsKey(index + 1))
                index++;
            foreach (var later in upload.Parts.Keys.Where(k => k > index).ToList())
                upload.Parts.Remove(later);
            var held = Join(store, upload);
            return new
            {
                uploadid = upload.ID,
                resumeFileHash = Store.Md5(held),
                resumeFileSize = held.LongLength,
                resumeIndex = index,
                canResume = resume,
                uploadurl = sc + "upload-threaded-2.aspx?authid=" + authid + "&uploadid=" + upload.ID + "&raw=1",
                finishurl = sc + "upload-threaded-3.aspx?authid=" + authid + "&uploadid=" + upload.ID + target
            };
        }
    }
}
