// The print server stand-in's IPP side: a small reader and writer of IPP messages, and the
// operations the library sends, each answered from the server's state and the request.
using System.Buffers.Binary;
using System.Text;

class IppAttribute
{
    public byte Tag;
    public string Name;
    public List<byte[]> Values = new();

    public string Text => Values.Count > 0 ? Encoding.UTF8.GetString(Values[0]) : null;
    public int Integer => BinaryPrimitives.ReadInt32BigEndian(Values[0]);
}

class IppGroup
{
    public byte Tag;
    public List<IppAttribute> Attributes = new();

    public IppGroup Add(byte tag, string name, params byte[][] values)
    {
        Attributes.Add(new IppAttribute { Tag = tag, Name = name, Values = values.ToList() });
        return this;
    }

    public IppGroup Text(byte tag, string name, params string[] values) => Add(tag, name, values.Select(Encoding.UTF8.GetBytes).ToArray());

    public IppGroup Integer(byte tag, string name, int value)
    {
        var bytes = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(bytes, value);
        return Add(tag, name, bytes);
    }

    public IppGroup Boolean(string name, bool value) => Add(Tags.Boolean, name, new[] { (byte)(value ? 1 : 0) });

    public IppAttribute this[string name] => Attributes.FirstOrDefault(a => a.Name == name);
}

static class Tags
{
    public const byte Operation = 0x01, Job = 0x02, End = 0x03, Printer = 0x04, Resource = 0x0F;
    public const byte Integer = 0x21, Boolean = 0x22, Enum = 0x23, Text = 0x41, Name = 0x42, Keyword = 0x44,
        Uri = 0x45, Charset = 0x47, Language = 0x48;
}

class IppMessage
{
    public short Version;
    public short Code;
    public int RequestId;
    public List<IppGroup> Groups = new();
    public byte[] Data = Array.Empty<byte>();

    public IppGroup Group(byte tag) => Groups.FirstOrDefault(g => g.Tag == tag) ?? new IppGroup { Tag = tag };

    /// <summary>The first value of an operation attribute, as text.</summary>
    public string Operation(string name) => Group(Tags.Operation)[name]?.Text;

    public static IppMessage Read(byte[] body)
    {
        var message = new IppMessage
        {
            Version = BinaryPrimitives.ReadInt16BigEndian(body),
            Code = BinaryPrimitives.ReadInt16BigEndian(body.AsSpan(2)),
            RequestId = BinaryPrimitives.ReadInt32BigEndian(body.AsSpan(4))
        };
        int pos = 8;
        IppGroup group = null;
        IppAttribute attribute = null;
        while (pos < body.Length)
        {
            byte tag = body[pos++];
            if (tag == Tags.End)
            {
                message.Data = body[pos..];
                break;
            }
            if (tag < 0x10)
            {
                group = new IppGroup { Tag = tag };
                message.Groups.Add(group);
                continue;
            }
            int nameLength = BinaryPrimitives.ReadInt16BigEndian(body.AsSpan(pos));
            string name = Encoding.UTF8.GetString(body, pos + 2, nameLength);
            pos += 2 + nameLength;
            int valueLength = BinaryPrimitives.ReadInt16BigEndian(body.AsSpan(pos));
            byte[] value = body[(pos + 2)..(pos + 2 + valueLength)];
            pos += 2 + valueLength;
            // Collections are not rebuilt. The member-name, member-value and end-collection
            // entries of RFC 8010 all carry empty names, so they are stored as further values of
            // the collection attribute itself.
            if (nameLength > 0)
            {
                attribute = new IppAttribute { Tag = tag, Name = name };
                group.Attributes.Add(attribute);
            }
            // An out-of-band no-value carries no value.
            if (tag != 0x13) attribute.Values.Add(value);
        }
        return message;
    }

    public byte[] Write()
    {
        var buffer = new MemoryStream();
        void Short(int v) { buffer.WriteByte((byte)(v >> 8)); buffer.WriteByte((byte)v); }
        Short(Version);
        Short(Code);
        Short(RequestId >> 16);
        Short(RequestId);
        foreach (var group in Groups)
        {
            buffer.WriteByte(group.Tag);
            foreach (var attribute in group.Attributes)
            {
                for (int i = 0; i < Math.Max(1, attribute.Values.Count); i++)
                {
                    byte[] name = i == 0 ? Encoding.UTF8.GetBytes(attribute.Name) : Array.Empty<byte>();
                    byte[] value = attribute.Values.Count > 0 ? attribute.Values[i] : Array.Empty<byte>();
                    buffer.WriteByte(attribute.Tag);
                    Short(name.Length);
                    buffer.Write(name);
                    Short(value.Length);
                    buffer.Write(value);
                }
            }
        }
        buffer.WriteByte(Tags.End);
        buffer.Write(Data);
        return buffer.ToArray();
    }
}

/// <summary>Answers one IPP request.</summary>
class IppService
{
    const short NotAuthorized = 0x0403, NotFound = 0x0406, BadValue = 0x040B, FileNotFound = 0x0417,
        ObjectExists = 0x0440, NotSupported = 0x0501, NotAcceptingJobs = 0x0506;

    readonly State state;
    readonly HttpContext http;
    readonly IppMessage request;
    readonly IppMessage reply;
    readonly string host;

    public IppService(State state, HttpContext http, IppMessage request)
    {
        this.state = state;
        this.http = http;
        this.request = request;
        host = http.Request.Host.Host;
        reply = new IppMessage { Version = request.Version, RequestId = request.RequestId };
        reply.Groups.Add(new IppGroup { Tag = Tags.Operation }
            .Text(Tags.Charset, "attributes-charset", "utf-8")
            .Text(Tags.Language, "attributes-natural-language", "en-us"));
    }

    IppMessage Status(short code)
    {
        reply.Code = code;
        return reply;
    }

    IppGroup NewGroup(byte tag)
    {
        var group = new IppGroup { Tag = tag };
        reply.Groups.Add(group);
        return group;
    }

    /// <summary>Null asks for credentials (HTTP 401).</summary>
    public IppMessage Handle(string path)
    {
        lock (state)
        {
            if (path == "ipp/IppSrvr")
                return request.Code == 0x402A ? ListPrinters() : Status(NotSupported);
            if (path.StartsWith("ipp/") && path != "ipp/iPrint-driver-profile-hiddenPA")
                return state.Printer(path.Substring(4)) is PrinterData printer ? Printer(printer) : Status(NotFound);

            // Everything else is management: an administrator over https.
            var user = http.Request.IsHttps ? state.Login(http) : null;
            if (user == null) return null;
            if (!user.Admin) return Status(NotAuthorized);
            if (path == "ipp" && request.Code == 0x402C)
                return Service();
            if (path == "ipp/iPrint-driver-profile-hiddenPA")
                return HiddenPrinter();
            if (path == "ipps/" + state.PrintManager.Name && request.Code == 0x402C)
                return Profiles();
            if (path.StartsWith("ids/driver_"))
                return DriverRepository(path.Substring(4));
            return Status(NotFound);
        }
    }

    IppMessage ListPrinters()
    {
        NewGroup(Tags.Printer).Text(Tags.Name, "printer-name", state.Printers.Select(p => Uri.EscapeDataString(p.Uri(host))).ToArray());
        return reply;
    }

    IppMessage Printer(PrinterData printer)
    {
        if (printer.Secure && (!http.Request.IsHttps || state.Login(http) == null)) return null;
        switch (request.Code)
        {
            case 0x000B:
                return PrinterAttributes(printer);
            case 0x0002:
                return PrintJob(printer);
            case 0x0021:
                if (request.Operation("client-print-support-files-query") != printer.DriverUri(host)) return Status(FileNotFound);
                NewGroup(Tags.Printer).Text(Tags.Text, "client-print-support-files-supported", SupportFiles(printer));
                reply.Data = Encoding.UTF8.GetBytes(printer.Driver.Content);
                return reply;
            case 0x4031:
                return ProfileDownload();
        }
        return Status(NotSupported);
    }

    string SupportFiles(PrinterData printer) =>
        $"uri={printer.DriverUri(host)}<client-file-name={printer.Driver.FileName}<file-date-time={printer.Driver.DateTime}" +
        $"<file-size={Encoding.UTF8.GetByteCount(printer.Driver.Content)}<compression=none<file-type=printer-driver";

    /// <summary>The requested attributes, or all of them when none or "all" is asked for.</summary>
    IppGroup Requested(IppGroup all)
    {
        var asked = request.Group(Tags.Operation)["requested-attributes"]?.Values.Select(Encoding.UTF8.GetString).ToList();
        // Only the keyword "all" is understood. RFC 8011 group keywords such as
        // "printer-description" match no attribute name, so asking for one removes every
        // attribute.
        if (asked != null && !asked.Contains("all")) all.Attributes.RemoveAll(a => !asked.Contains(a.Name));
        reply.Groups.Add(all);
        return all;
    }

    IppMessage PrinterAttributes(PrinterData p)
    {
        var sides = p.Duplex ? new[] { "one-sided", "two-sided-long-edge", "two-sided-short-edge" } : new[] { "one-sided" };
        Requested(new IppGroup { Tag = Tags.Printer }
            .Text(Tags.Uri, "printer-uri", p.Uri(host))
            .Text(Tags.Name, "printer-name", p.Name)
            .Integer(Tags.Enum, "printer-state", p.AcceptingJobs ? 3 : 5)
            .Text(Tags.Keyword, "printer-state-reasons", p.AcceptingJobs ? "none" : "paused")
            .Boolean("printer-is-accepting-jobs", p.AcceptingJobs)
            .Text(Tags.Text, "gateway-command", p.Walkup ? "PRINT WALKUP" : "PRINT")
            .Text(Tags.Text, "printer-make-and-model", p.MakeAndModel)
            .Text(Tags.Text, "printer-model", p.Model)
            .Integer(Tags.Integer, "queued-job-count", p.Jobs.Count)
            .Text(Tags.Text, "printer-location", p.Location)
            .Text(Tags.Text, "printer-info", p.Description)
            .Boolean("color-supported", p.Color)
            .Text(Tags.Keyword, "sides-supported", sides)
            .Text(Tags.Text, "client-print-support-files-supported", SupportFiles(p))
            .Integer(Tags.Integer, "user-rights", p.UserRights));
        return reply;
    }

    IppMessage PrintJob(PrinterData printer)
    {
        if ((printer.UserRights & 0x1) == 0) return Status(NotAuthorized);
        if (!printer.AcceptingJobs) return Status(NotAcceptingJobs);
        // Jobs are only stored: none is printed, finished or removed. Every reply therefore says
        // job-queued, and queued-job-count counts all jobs ever accepted on that printer.
        var job = new Job
        {
            Id = state.NextJobId++, Name = request.Operation("job-name"), User = request.Operation("requesting-user-name"),
            Format = request.Operation("document-format"), Document = request.Data
        };
        printer.Jobs.Add(job);
        NewGroup(Tags.Job)
            .Text(Tags.Uri, "job-uri", $"{printer.Uri(host)}/jobs/{job.Id}")
            .Integer(Tags.Integer, "job-id", job.Id)
            .Integer(Tags.Enum, "job-state", 3)
            .Text(Tags.Keyword, "job-state-reasons", "job-queued");
        return reply;
    }

    /// <summary>The query is "key=value&amp;..." with the profile's name under profile-name.</summary>
    IppMessage ProfileDownload()
    {
        string query = request.Operation("client-print-support-files-query") ?? "";
        string name = query.Split('<')[0].Split('&').Select(p => p.Split('=', 2))
            .Where(kv => kv[0] == "profile-name").Select(kv => kv[1]).FirstOrDefault();
        var profile = state.Profiles.FirstOrDefault(p => p.Name == name);
        if (profile == null) return Status(FileNotFound);
        reply.Data = profile.Data;
        return reply;
    }

    IppMessage Service()
    {
        var manager = state.PrintManager;
        switch (request.Operation("operation-name"))
        {
            case "query-service":
                reply.Groups[0].Text(Tags.Name, "ds-object-name", manager.Name);
                return reply;
            case "get-service-configuration":
                if (request.Operation("ds-object-name") != manager.Name) return Status(NotFound);
                NewGroup(Tags.Printer)
                    .Text(Tags.Name, "ds-object-name", manager.Dn)
                    .Text(Tags.Text, "ds-object-password", manager.Password)
                    .Text(Tags.Name, "ds-server-name", state.Directory.Host)
                    .Text(Tags.Text, "ds-server-port", state.Directory.Port)
                    .Text(Tags.Name, "service-hostname", host);
                return reply;
        }
        return Status(NotSupported);
    }

    IppMessage HiddenPrinter()
    {
        if (request.Code == 0x0013)
        {
            foreach (var attribute in request.Group(Tags.Printer).Attributes)
            {
                state.HiddenPrinterAttributes.RemoveAll(a => a.Name == attribute.Name);
                state.HiddenPrinterAttributes.Add(attribute);
            }
            return reply;
        }
        if (request.Code != 0x000B) return Status(NotSupported);
        var group = new IppGroup { Tag = Tags.Printer }
            .Integer(Tags.Enum, "printer-state", 3)
            .Text(Tags.Name, "printer-driver-store", state.DriverStore.Name)
            .Integer(Tags.Integer, "user-rights", 0x1);
        group.Attributes.AddRange(state.HiddenPrinterAttributes);
        Requested(group);
        return reply;
    }

    /// <summary>The OS id the library's OSTypeId gives this OS and CPU, or 0.</summary>
    static int OsId(string os, string cpu) => os switch
    {
        "linux-2.4" => 3,
        "mac-os-x" => 5,
        "windows-nt-6.2" => cpu == "x86-64" ? 34 : cpu == "x86-32" ? 33 : 0,
        _ => 0
    };

    IppMessage Profiles()
    {
        string name = request.Operation("profile-name"), os = request.Operation("driver-profile-platform-os"),
            cpu = request.Operation("driver-profile-cpu");
        var printerGroup = request.Group(Tags.Printer);
        var profile = state.Profiles.FirstOrDefault(p => p.Name == name && p.Os == os && p.Cpu == cpu);
        switch (request.Operation("operation-name"))
        {
            case "list-profiles":
                foreach (var p in state.Profiles)
                {
                    var group = NewGroup(Tags.Printer)
                        .Text(Tags.Name, "profile-name", p.Name)
                        .Text(Tags.Name, "driver-profile-uri", p.Uri)
                        .Integer(Tags.Integer, "driver-profile-platform-os", OsId(p.Os, p.Cpu))
                        .Text(Tags.Name, "driver-profile-cpu", p.Cpu)
                        .Text(Tags.Name, "profile-keyname", p.KeyName)
                        .Integer(Tags.Integer, "profile-time", p.Time);
                    if (p.Model != null) group.Text(Tags.Name, "profile-printer-model", p.Model);
                }
                return reply;
            case "create-profile":
                if (OsId(os, cpu) == 0) return Status(BadValue);
                if (profile != null) return Status(ObjectExists);
                state.Profiles.Add(new Profile
                {
                    Name = name, Os = os, Cpu = cpu, Uri = request.Operation("driver-profile-uri"),
                    KeyName = printerGroup["profile-keyname"]?.Text, Time = printerGroup["profile-time"]?.Integer ?? 0,
                    Model = printerGroup["profile-printer-model"]?.Text, Data = request.Data
                });
                return reply;
            case "modify-profile":
                if (profile == null) return Status(NotFound);
                profile.Uri = request.Operation("driver-profile-uri");
                profile.Time = printerGroup["profile-time"]?.Integer ?? profile.Time;
                profile.Model = printerGroup["profile-printer-model"]?.Text ?? profile.Model;
                if (request.Data.Length > 0) profile.Data = request.Data;
                return reply;
            case "remove-profile":
                if (profile == null) return Status(NotFound);
                state.Profiles.Remove(profile);
                return reply;
            case "list-psm-all":
                var names = new[] { state.PrintManager.Name }.Concat(state.PrintManager.OtherNames);
                reply.Groups[0].Text(Tags.Name, "psm-object-name", names.Select(Uri.EscapeDataString).ToArray());
                return reply;
        }
        return Status(NotSupported);
    }

    IppMessage DriverRepository(string path)
    {
        if (!state.Repositories.TryGetValue(path, out var repository)) state.Repositories[path] = repository = new List<Resource>();
        string uri = request.Operation("resource-uri");
        var resource = repository.FirstOrDefault(r => uri != null && r.Uri == Uri.UnescapeDataString(uri));
        switch (request.Code)
        {
            case 0x402E:
                foreach (var r in repository)
                {
                    var group = NewGroup(Tags.Resource)
                        .Text(Tags.Name, "resource-name", r.Name)
                        .Text(Tags.Name, "driver-client-file-name", r.FileName)
                        .Text(Tags.Uri, "resource-uri", Uri.EscapeDataString(r.Uri))
                        .Text(Tags.Keyword, "driver-file-type", r.FileType)
                        .Integer(Tags.Integer, "resource-octets", r.Data.Length);
                    if (r.PdeName != null) group.Text(Tags.Name, "driver-pde-file-name", r.PdeName);
                }
                return reply;
            case 0x402D:
                string name = request.Operation("resource-name");
                if (repository.Any(r => r.Name == name)) return Status(ObjectExists);
                repository.Add(new Resource
                {
                    Name = name, Uri = $"ipp://{host}/ids/{path}/{name}", FileName = request.Operation("driver-client-file-name"),
                    FileType = request.Operation("driver-file-type"), Compression = request.Operation("driver-compression"),
                    Data = request.Data
                });
                return reply;
            case 0x402F:
                if (resource == null) return Status(NotFound);
                repository.Remove(resource);
                // The PPDs that used a removed package lose their association.
                foreach (byte[] ppd in request.Group(Tags.Operation)["driver-ppds-associated"]?.Values ?? new List<byte[]>())
                    foreach (var r in repository.Where(r => r.Uri == Uri.UnescapeDataString(Encoding.UTF8.GetString(ppd))))
                        r.PdeName = null;
                return reply;
            case 0x4036:
                if (resource == null) return Status(NotFound);
                string pde = request.Operation("driver-pde-file-name");
                resource.PdeName = string.IsNullOrWhiteSpace(pde) ? null : pde;
                return reply;
        }
        return Status(NotSupported);
    }
}
