// Stand-in for the MeldaRix service, for tests and local runs: its SOAP web service, REST pages and
// storage-center pages over HTTPS on port 443, for any host name, with a certificate for the
// service's host names (*.vendor.example, *.meldarix.com).
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using MeldaRixServer;

var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));

// The certificate is made at the first start and kept beside the stand-in with its PEM copy
// (stand-in.crt), which a machine's trust store takes (see README). Each one has a name of its own:
// Mono's store keeps one certificate a name, and cert-sync takes no new one under a name it holds.
var pfx = Path.Combine(AppContext.BaseDirectory, "stand-in.pfx");
if (!File.Exists(pfx))
{
    using var rsa = RSA.Create(2048);
    var request = new CertificateRequest($"CN=MeldaRix stand-in {Guid.NewGuid():N}", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName("*.vendor.example");
    names.AddDnsName("*.meldarix.com");
    request.CertificateExtensions.Add(names.Build());
    using var selfSigned = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
    File.WriteAllBytes(pfx, selfSigned.Export(X509ContentType.Pkcs12));
    File.WriteAllText(Path.ChangeExtension(pfx, ".crt"), selfSigned.ExportCertificatePem());
}
var certificate = X509CertificateLoader.LoadPkcs12FromFile(pfx, null);

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Limits.MaxRequestBodySize = null;
    kestrel.ListenAnyIP(443, listen => listen.UseHttps(certificate));
});
var app = builder.Build();

// The client builds some URLs on a base that already ends in "/", so paths can hold "//".
app.Use((context, next) =>
{
    context.Request.Path = new PathString(Regex.Replace(context.Request.Path.Value ?? "/", "/{2,}", "/"));
    return next(context);
});
app.UseRouting();

app.MapPost("/wasabi/wasabi.asmx", (HttpContext context) => Soap.Handle(store, context));
// Routing takes "/rest/x.aspx/" for "/rest/x.aspx" too.
app.MapMethods("/rest/{page}.aspx", new[] { "GET", "POST" }, (HttpContext context, string page) => Rest.Handle(store, context, page));

app.MapGet("/download.ashx", async (HttpContext context) =>
{
    var file = store.DownloadFile(context.Request.Query["dt"]);
    if (file == null)
    {
        context.Response.StatusCode = 404;
        return;
    }
    context.Response.ContentType = "application/octet-stream";
    context.Response.ContentLength = file.Data.Length;
    await context.Response.Body.WriteAsync(file.Data);
});

app.MapPost("/downloadprepstart.ashx", async (HttpContext context) =>
{
    await new StreamReader(context.Request.Body).ReadToEndAsync();
    var file = store.DownloadFile(context.Request.Query["dt"]);
    await context.Response.WriteAsync(file == null ? "-1" : file.Data.Length.ToString());
});

Uploads.Map(app, store);

app.Run();
