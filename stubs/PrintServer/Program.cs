// Print server stand-in: answers the library's REST (https) and IPP (http and https) requests on
// localhost ports 80 and 443. Its state is held in memory, seeded from printserver.json beside it;
// every answer is computed from that state and the request.
// Usage: PrintServer --cert localhost.crt --key localhost.key
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

var options = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
var cert = X509Certificate2.CreateFromPemFile(options["cert"], options["key"]);

var state = JsonSerializer.Deserialize<State>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "printserver.json")),
    new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true });

var builder = WebApplication.CreateSlimBuilder(args);
builder.WebHost.ConfigureKestrel(k =>
{
    k.Limits.MaxRequestBodySize = null;
    k.ListenLocalhost(80);
    k.ListenLocalhost(443, l => l.UseHttps(cert));
});
var app = builder.Build();

app.MapGet("/iprint/system", () => Results.Json(new
{
    name = state.Server.Name, majorVersion = state.Server.MajorVersion, minorVersion = state.Server.MinorVersion
}));

app.MapGet("/iprint/v2/printers", (HttpContext http) =>
{
    // Open to all; a credential that is sent must be right.
    if (http.Request.Headers.Authorization.Count > 0 && state.Login(http) == null) return Unauthorized(http);
    lock (state) return Results.Json(state.Printers.Select(p => p.Rest(http.Request.Host.Host)));
});

app.MapGet("/iprint/v2/printers/{name}", (HttpContext http, string name) =>
{
    var printer = state.Printer(name);
    return printer == null ? Results.NotFound() : Results.Json(printer.Rest(http.Request.Host.Host));
});

app.MapGet("/iprint/v2/login", (HttpContext http) =>
{
    var user = state.Login(http);
    if (user == null) return Unauthorized(http);
    return Results.Json(new
    {
        firstName = user.GivenName, lastName = user.Surname, displayName = user.GivenName + " " + user.Surname,
        typelessName = State.Typeless(user.Dn), dn = user.Dn
    });
});

app.MapGet("/iprint/config", () => Results.Json(new
{
    emailEnabled = state.EmailEnabled, globalPrintingOptions = state.GlobalPrintingOptions
}));

// A remote administrator signs in with the remote password and is given the local one.
app.MapGet("/iprintauth/ldap-admin/auth", (HttpContext http) =>
{
    var (name, password) = State.Basic(http);
    var user = state.Users.FirstOrDefault(u => u.RemotePassword != null && u.RemotePassword == password && u.Is(name));
    if (user == null) return Unauthorized(http);
    return Results.Json(new
    {
        id = user.Name, typelessName = State.Typeless(user.Dn), fullName = user.GivenName + " " + user.Surname,
        foreignDn = user.ForeignDn, localDn = user.Dn, connectedSecure = http.Request.IsHttps, localPassword = user.Password
    });
});

app.MapGet("/auth", (HttpContext http) =>
{
    var user = state.Login(http);
    if (user == null) return Unauthorized(http);
    return Results.Text($"dn={user.Dn}\ngivenname={user.GivenName}\nsn={user.Surname}\n", "text/plain");
});

app.MapPost("/{**path}", async (HttpContext http, string path) =>
{
    using var body = new MemoryStream();
    await http.Request.Body.CopyToAsync(body);
    var request = IppMessage.Read(body.ToArray());
    var service = new IppService(state, http, request);
    var reply = service.Handle(path);
    if (reply == null) return Unauthorized(http);
    return Results.Bytes(reply.Write(), "application/ipp");
});

app.Run();

static IResult Unauthorized(HttpContext http)
{
    http.Response.Headers.WWWAuthenticate = "Basic realm=\"iPrint\"";
    return Results.StatusCode(401);
}

/// <summary>The server's state, seeded from printserver.json.</summary>
class State
{
    public ServerInfo Server;
    public bool EmailEnabled;
    public JsonElement GlobalPrintingOptions;
    public List<User> Users;
    public List<PrinterData> Printers;
    public ManagerData PrintManager;
    public NamedObject DriverStore;
    public DirectoryData Directory;

    public int NextJobId = 1;
    public List<Profile> Profiles = new();
    public Dictionary<string, List<Resource>> Repositories = new();
    public List<IppAttribute> HiddenPrinterAttributes = new();

    public PrinterData Printer(string name) => Printers.FirstOrDefault(p => p.Name == name);

    public static (string, string) Basic(HttpContext http)
    {
        string header = http.Request.Headers.Authorization;
        // Only the exact scheme text "Basic " is taken, although RFC 7617 treats the scheme name
        // as case-insensitive; any other header counts as no credential.
        if (header == null || !header.StartsWith("Basic ")) return (null, null);
        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
        return pair.Length == 2 ? (pair[0], pair[1]) : (null, null);
    }

    /// <summary>The user whose name or DN and password the Basic header carries, else null.</summary>
    public User Login(HttpContext http)
    {
        var (name, password) = Basic(http);
        return Users.FirstOrDefault(u => u.Password == password && u.Is(name));
    }

    /// <summary>"cn=PSM1,o=acme" gives "PSM1.acme".</summary>
    public static string Typeless(string dn) => string.Join(".", dn.Split(',').Select(p => p.Substring(p.IndexOf('=') + 1)));
}

class ServerInfo { public string Name; public int MajorVersion; public int MinorVersion; }
class NamedObject { public string Name; public string Dn; }
class ManagerData : NamedObject { public string Password; public List<string> OtherNames = new(); }
class DirectoryData { public string Host; public string Port; }

class User
{
    public string Name, Password, RemotePassword, Dn, ForeignDn, GivenName, Surname;
    public bool Admin;
    public bool Is(string name) => name != null && (name == Name || string.Equals(name, Dn, StringComparison.OrdinalIgnoreCase));
}

class DriverPackage { public string FileName, DateTime, Content; }

class PrinterData
{
    public string Name, Location, Description, MakeAndModel, Model;
    public bool Secure, Walkup, EmailEnabled, DirectPrinter, Color, Duplex, AcceptingJobs;
    public int UserRights;
    public DriverPackage Driver;
    public List<Job> Jobs = new();

    public string Uri(string host) => $"ipp://{host}/ipp/{Name}";
    public string DriverUri(string host) => $"{Uri(host)}/drivers/{Driver.FileName}";

    public object Rest(string host) => new
    {
        name = Name, uri = Uri(host), location = Location, description = Description, secure = Secure,
        walkupEnabled = Walkup, emailEnabled = EmailEnabled, directPrinter = DirectPrinter, colorSupported = Color
    };
}

class Job { public int Id; public string Name, User, Format; public byte[] Document; }

class Profile { public string Name, Uri, Os, Cpu, KeyName, Model; public int Time; public byte[] Data; }

class Resource { public string Name, Uri, FileName, FileType, Compression, PdeName; public byte[] Data; }
