// Stand-in for the MeldaRix service, for tests and local runs: its REST pages, /rest/{page}.aspx?op=…&fmt=json,
// answering {"error":false,"value":…} or {"error":true,"errorMessage":"…"}; username and password arrive
// URL-encoded as headers.
using System.Net;
using System.Text.Json;

namespace MeldaRixServer;

public static class Rest
{
    public static async Task Handle(Store store, HttpContext context, string page)
    {
        string reply;
        try
        {
            var value = Run(store, context, page.ToLowerInvariant() + "/" + Q(context, "op"));
            reply = JsonSerializer.Serialize(new { error = false, value });
        }
        catch (Exception e)
        {
            reply = JsonSerializer.Serialize(new { error = true, errorMessage = e is ServiceFault f ? f.Code + ": " + f.Message : e.Message });
        }
        context.Response.ContentType = "application/json; charset=utf-8";
        await context.Response.WriteAsync(reply);
    }

    static string Q(HttpContext c, string name) => c.Request.Query[name].FirstOrDefault() ?? "";

    static string Header(HttpContext c, string name) => WebUtility.UrlDecode(c.Request.Headers[name].FirstOrDefault() ?? "");

    static object Run(Store store, HttpContext c, string pageOp)
    {
        switch (pageOp)
        {
            case "anon/requiresubdomain":
                var user = store.FindUser(Header(c, "username"));
                return new { requiresubdomain = user != null && user.SSO };
            case "anon/getssoinfo":
                if (!string.Equals(Q(c, "subdomain"), store.Subdomain, StringComparison.OrdinalIgnoreCase))
                    throw new ServiceFault("NOTFOUND", "Subdomain " + Q(c, "subdomain") + " not found");
                return store.Seed.GetProperty("sso");
            case "anon/getsubdomainbyuser":
                var host = c.Request.Host.Host;
                var appUrl = "https://" + store.Subdomain + "." + host.Substring(host.IndexOf('.') + 1);
                var accountUser = store.AccountUser(Header(c, "username"), Header(c, "password"), Q(c, "emponly") == "True", Q(c, "requireHomeFolders") == "True");
                return accountUser == null ? Array.Empty<object>()
                    : new[] { new { store.AccountID, store.CompanyName, store.Subdomain, AppCP = appUrl, ApiCP = appUrl } };
            case "folder/list":
                var listUser = store.UserOf(Q(c, "authid"));
                var children = Q(c, "id") == "vroot" ? new List<Item> { store.Items[listUser.RootID] } : store.Children(store.FolderOf(listUser, Q(c, "id")));
                return children.Where(i => i.IsFolder || Q(c, "type") != "folder").Select(i => new
                {
                    Type = i.IsFolder ? "folder" : "file",
                    i.ID,
                    i.ParentID,
                    i.Name,
                    FileName = i.Name,
                    i.Hash,
                    SizeBytes = i.Data.LongLength,
                    FileCount = i.IsFolder ? store.FileCount(i) : 0,
                    UploadedDate = i.UploadedUtc.ToString("o")
                }).ToList();
            case "file/download":
                return store.DownloadUrl("https://" + c.Request.Host, store.FileOf(store.UserOf(Q(c, "authid")), Q(c, "id")));
            case "file/upload-wasabi-prep":
            case "file/upload":
            case "file/upload-stream":
            case "file/upload-resumable":
            case "file/upload-threaded":
                return Uploads.Rest(store, c, Q(c, "op"));
        }
        throw new ServiceFault("NOTFOUND", "Unknown operation " + pageOp);
    }
}
