// STAND-IN: this program stands in for the product's backend REST API and its sign-in service,
// which cannot be reached here. It is a small ASP.NET Core app on 127.0.0.1 that does the real
// work those services do for the agent: it issues bearer tokens, accepts only tokens it issued,
// stores every uploaded file version, deletes and renames stored files, and records endpoint
// online/offline reports. Its callers are ApiCommunicationService (005, RestSharp, JSON with the
// System.Text.Json web defaults) and TokenEngine (004).
//
// Start:
//   dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080 --data <folder>
// Without --urls it listens on http://127.0.0.1:5080. The data folder is --data, else the
// environment variable BACKEND_DATA, else ./backend-data (relative to the working directory).
//
// Routes (JSON is camelCase out, case-insensitive in):
//   POST /Auth/GetToken                {email, password}, both non-empty (else 400)
//                                      -> 200 text/plain token (64 hex characters)
//   every other route needs "Authorization: Bearer <token>" with a token issued here, else
//                                      -> 401 {success:false, message}
//   POST /endpoint/{id}/status         {endPointStatus: bool}
//                                      -> {success:true, data:{endPointStatus}}
//   POST /Shield?FileGuid=&FileName=&FileDescription=&Status=&FilePath=&FileSize=
//               &CompressionEngine=&EncryptionType=&CompressionLevel=&DirectoryId=
//        multipart form, file part "file" (the metadata may also come as form fields)
//                                      -> {success:true, data:{cid, fileName, fileGuid, id}}
//        FileGuid absent, empty, all zeros or not a GUID: a new GUID is made. A GUID the store
//        does not know is stored under that GUID as its first version. cid is the lower-case hex
//        SHA-256 of the uploaded bytes; id is a number given once per GUID and kept for it.
//   POST /File/Delete/{guid}           -> {success:true, data:true}, unknown guid -> {success:false, data:false, message}
//   POST /File/UpdateMetaData          {fileGuid, fileName, fullPath}
//                                      -> {success:true, data:FileDto (cid of the last version, status 1)}
//                                         unknown guid -> {success:false, message}
//   Missing or malformed input answers 400 {success:false, message}; an unexpected error 500.
//
// On-disk layout under the data folder (all JSON files are camelCase, UTF-8, indented):
//   tokens.txt                one line per issued token: "<token>\t<email>\t<issued UTC ISO-8601>";
//                             read at start, so a restart keeps every token valid
//   next-file-id              the next numeric file id to hand out (plain decimal text)
//   endpoints/{id}.json       the last status of endpoint {id}:
//                             {"endPointId": 7, "endPointStatus": true, "updatedAt": "<UTC ISO-8601>"}
//   endpoints/status.log      one line per status report: "<UTC ISO-8601>\t<id>\t<true|false>"
//   files/{guid}/v{n}         the bytes of version n (1, 2, ...) of the file, as uploaded;
//                             {guid} is the lower-case "D" form (xxxxxxxx-xxxx-...)
//   files/{guid}/meta.json    {"fileGuid", "id", "fileName", "filePath", "fileDescription",
//                              "directoryId", "status", "createdAt", "updatedAt",
//                              "versions": [{"version", "cid", "size", "storedAt", "fileName",
//                                            "filePath", "fileSize", "compressionEngine",
//                                            "encryptionType", "compressionLevel"}]}
//                             fileName/filePath are the current ones (UpdateMetaData changes them);
//                             each version keeps the name and path it was uploaded with.
//   Deleting a file removes its whole files/{guid} folder.
// Requests that touch the store are serialized by one lock.

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;
using bridaRex.AntiRansomware.Agent.Models;

var builder = WebApplication.CreateBuilder(args);

var dataSetting = builder.Configuration["data"];
if (string.IsNullOrWhiteSpace(dataSetting))
    dataSetting = Environment.GetEnvironmentVariable("BACKEND_DATA");
if (string.IsNullOrWhiteSpace(dataSetting))
    dataSetting = "backend-data";
var store = new Store(Path.GetFullPath(dataSetting));

if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");

// Uploads are whole files; do not cap them at the server's defaults (30 MB body, 128 MB form).
builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
builder.Services.Configure<FormOptions>(o =>
{
    o.MultipartBodyLengthLimit = long.MaxValue;
    o.ValueLengthLimit = int.MaxValue;
});

var app = builder.Build();
app.Logger.LogInformation("Backend stand-in data folder: {Data}", store.Root);

// Unexpected failures still answer in the BaseResponse shape the callers read.
app.Use(async (ctx, next) =>
{
    try
    {
        await next();
    }
    catch (Exception ex) when (!ctx.Response.HasStarted)
    {
        app.Logger.LogError(ex, "Request {Method} {Path} failed", ctx.Request.Method, ctx.Request.Path);
        ctx.Response.Clear();
        ctx.Response.StatusCode = StatusCodes.Status500InternalServerError;
        await ctx.Response.WriteAsJsonAsync(Api.Fail<object>(ex.Message));
    }
});

// Bearer check for everything but the sign-in route.
app.Use(async (ctx, next) =>
{
    if (ctx.Request.Path.Equals("/Auth/GetToken", StringComparison.OrdinalIgnoreCase))
    {
        await next();
        return;
    }

    string header = ctx.Request.Headers.Authorization;
    string message;
    if (string.IsNullOrWhiteSpace(header) || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        message = "Authorization: Bearer <token> is required";
    else if (!store.IsTokenValid(header.Substring("Bearer ".Length).Trim()))
        message = "The bearer token was not issued by this service";
    else
    {
        await next();
        return;
    }

    ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
    ctx.Response.Headers.WWWAuthenticate = "Bearer";
    await ctx.Response.WriteAsJsonAsync(Api.Fail<object>(message));
});

app.MapPost("/Auth/GetToken", async (HttpRequest req) =>
{
    var body = await Api.ReadJson<SignInRequest>(req);
    if (body == null || string.IsNullOrWhiteSpace(body.Email) || string.IsNullOrWhiteSpace(body.Password))
        return Api.BadRequest("A JSON body with non-empty email and password is required");
    var token = store.IssueToken(body.Email.Trim());
    return Results.Text(token, "text/plain", Encoding.UTF8);
});

app.MapPost("/endpoint/{id:long}/status", async (long id, HttpRequest req) =>
{
    var body = await Api.ReadJson<EndPointStatusRequest>(req);
    if (body?.EndPointStatus == null)
        return Api.BadRequest("A JSON body {\"endPointStatus\": true|false} is required");
    var status = body.EndPointStatus.Value;
    await store.SetEndpointStatusAsync(id, status);
    return Results.Json(Api.Ok(new EndPointSetStatusResponse { EndPointStatus = status }));
});

app.MapPost("/Shield", async (HttpRequest req) =>
{
    if (!req.HasFormContentType)
        return Api.BadRequest("A multipart form with the file part \"file\" is required");
    var form = await req.ReadFormAsync();
    var file = form.Files.GetFile("file");
    if (file == null)
        return Api.BadRequest("The multipart part \"file\" is missing");

    // RestSharp puts the metadata in the query string (AddQueryParameter); form fields are
    // accepted too. Names are case-insensitive.
    string Value(string name)
    {
        string v = req.Query[name];
        if (string.IsNullOrEmpty(v))
            v = form[name];
        return string.IsNullOrEmpty(v) ? null : v;
    }

    string error = null;
    long? Number(string name)
    {
        var v = Value(name);
        if (v == null)
            return null;
        if (long.TryParse(v, out var n))
            return n;
        error ??= $"{name} must be a whole number, got \"{v}\"";
        return null;
    }

    var upload = new UploadInfo
    {
        FileName = Value("FileName") ?? Path.GetFileName(file.FileName),
        FileDescription = Value("FileDescription"),
        FilePath = Value("FilePath"),
        FileSize = Number("FileSize"),
        Status = (int?)Number("Status"),
        DirectoryId = Number("DirectoryId"),
        CompressionEngine = Value("CompressionEngine"),
        EncryptionType = Value("EncryptionType"),
        CompressionLevel = Value("CompressionLevel"),
    };
    if (error != null)
        return Api.BadRequest(error);

    await using var content = file.OpenReadStream();
    var result = await store.AddVersionAsync(Value("FileGuid"), upload, content);
    return Results.Json(Api.Ok(result));
});

app.MapPost("/File/Delete/{guid}", async (string guid) =>
{
    var deleted = await store.DeleteAsync(guid);
    return Results.Json(deleted
        ? new BaseResponse<bool> { Success = true, Data = true, Message = $"File {guid} deleted" }
        : new BaseResponse<bool> { Success = false, Data = false, Message = $"No stored file has the guid {guid}" });
});

app.MapPost("/File/UpdateMetaData", async (HttpRequest req) =>
{
    var body = await Api.ReadJson<UpdateMetaDataRequest>(req);
    if (body == null || string.IsNullOrWhiteSpace(body.FileGuid))
        return Api.BadRequest("A JSON body {\"fileGuid\", \"fileName\", \"fullPath\"} with a fileGuid is required");
    var dto = await store.UpdateMetaDataAsync(body.FileGuid, body.FileName, body.FullPath);
    return Results.Json(dto != null
        ? Api.Ok(dto)
        : Api.Fail<FileDto>($"No stored file has the guid {body.FileGuid}"));
});

app.Run();

static class Api
{
    public static BaseResponse<T> Ok<T>(T data) => new() { Success = true, Data = data };

    public static BaseResponse<T> Fail<T>(string message) => new() { Success = false, Message = message };

    public static IResult BadRequest(string message) =>
        Results.Json(Fail<object>(message), statusCode: StatusCodes.Status400BadRequest);

    /// <summary>The body as JSON (web defaults: property names case-insensitive), or null when it is absent or malformed.</summary>
    public static async Task<T> ReadJson<T>(HttpRequest req) where T : class
    {
        try
        {
            return await JsonSerializer.DeserializeAsync<T>(req.Body, JsonSerializerOptions.Web);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

/// <summary>The data folder and everything kept in it; see the layout at the top of this file.</summary>
sealed class Store
{
    private static readonly JsonSerializerOptions FileJson = new(JsonSerializerOptions.Web) { WriteIndented = true };

    private readonly SemaphoreSlim gate = new(1, 1);
    private readonly object tokenLock = new();
    private readonly HashSet<string> tokens = new(StringComparer.Ordinal);

    public string Root { get; }
    private string FilesDir => Path.Combine(Root, "files");
    private string EndpointsDir => Path.Combine(Root, "endpoints");
    private string TokensFile => Path.Combine(Root, "tokens.txt");
    private string NextIdFile => Path.Combine(Root, "next-file-id");

    public Store(string root)
    {
        Root = root;
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(FilesDir);
        Directory.CreateDirectory(EndpointsDir);
        if (File.Exists(TokensFile))
        {
            foreach (var line in File.ReadAllLines(TokensFile))
            {
                var token = line.Split('\t')[0].Trim();
                if (token.Length > 0)
                    tokens.Add(token);
            }
        }
    }

    // ---- tokens ----

    public string IssueToken(string email)
    {
        var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        lock (tokenLock)
        {
            File.AppendAllText(TokensFile, $"{token}\t{email.Replace('\t', ' ').Replace('\n', ' ')}\t{Now()}\n");
            tokens.Add(token);
        }
        return token;
    }

    public bool IsTokenValid(string token)
    {
        lock (tokenLock)
            return token.Length > 0 && tokens.Contains(token);
    }

    // ---- endpoints ----

    public async Task SetEndpointStatusAsync(long id, bool status)
    {
        await gate.WaitAsync();
        try
        {
            var now = Now();
            WriteJson(Path.Combine(EndpointsDir, $"{id}.json"),
                new EndpointRecord { EndPointId = id, EndPointStatus = status, UpdatedAt = now });
            File.AppendAllText(Path.Combine(EndpointsDir, "status.log"),
                $"{now}\t{id}\t{(status ? "true" : "false")}\n");
        }
        finally
        {
            gate.Release();
        }
    }

    // ---- files ----

    public async Task<ShieldResponse> AddVersionAsync(string fileGuid, UploadInfo upload, Stream content)
    {
        var guid = ParseGuid(fileGuid) ?? Guid.NewGuid();
        var key = guid.ToString("D");
        var dir = Path.Combine(FilesDir, key);

        await gate.WaitAsync();
        try
        {
            var now = Now();
            var meta = ReadMeta(dir);
            if (meta == null)
            {
                Directory.CreateDirectory(dir);
                meta = new FileMeta { FileGuid = key, Id = TakeNextId(), CreatedAt = now };
            }

            var number = meta.Versions.Count == 0 ? 1 : meta.Versions.Max(v => v.Version) + 1;
            var target = Path.Combine(dir, $"v{number}");
            var temp = target + ".part";
            string cid;
            long size = 0;
            using (var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
            {
                await using (var output = File.Create(temp))
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await content.ReadAsync(buffer)) > 0)
                    {
                        hash.AppendData(buffer, 0, read);
                        await output.WriteAsync(buffer.AsMemory(0, read));
                        size += read;
                    }
                }
                cid = Convert.ToHexStringLower(hash.GetHashAndReset());
            }
            File.Move(temp, target, overwrite: true);

            meta.FileName = upload.FileName;
            meta.FilePath = upload.FilePath ?? meta.FilePath;
            meta.FileDescription = upload.FileDescription ?? meta.FileDescription;
            meta.DirectoryId = upload.DirectoryId ?? meta.DirectoryId;
            meta.Status = upload.Status ?? meta.Status;
            meta.UpdatedAt = now;
            meta.Versions.Add(new FileVersion
            {
                Version = number,
                Cid = cid,
                Size = size,
                StoredAt = now,
                FileName = upload.FileName,
                FilePath = upload.FilePath,
                FileSize = upload.FileSize,
                CompressionEngine = upload.CompressionEngine,
                EncryptionType = upload.EncryptionType,
                CompressionLevel = upload.CompressionLevel,
            });
            WriteJson(Path.Combine(dir, "meta.json"), meta);

            return new ShieldResponse { Cid = cid, FileName = meta.FileName, FileGuid = key, Id = meta.Id };
        }
        finally
        {
            gate.Release();
        }
    }

    public async Task<bool> DeleteAsync(string fileGuid)
    {
        var guid = ParseGuid(fileGuid);
        if (guid == null)
            return false;
        var dir = Path.Combine(FilesDir, guid.Value.ToString("D"));

        await gate.WaitAsync();
        try
        {
            if (!File.Exists(Path.Combine(dir, "meta.json")))
                return false;
            Directory.Delete(dir, recursive: true);
            return true;
        }
        finally
        {
            gate.Release();
        }
    }

    public async Task<FileDto> UpdateMetaDataAsync(string fileGuid, string fileName, string fullPath)
    {
        var guid = ParseGuid(fileGuid);
        if (guid == null)
            return null;
        var dir = Path.Combine(FilesDir, guid.Value.ToString("D"));

        await gate.WaitAsync();
        try
        {
            var meta = ReadMeta(dir);
            if (meta == null)
                return null;
            if (!string.IsNullOrWhiteSpace(fileName))
                meta.FileName = fileName;
            if (!string.IsNullOrWhiteSpace(fullPath))
                meta.FilePath = fullPath;
            meta.UpdatedAt = Now();
            WriteJson(Path.Combine(dir, "meta.json"), meta);

            var last = meta.Versions.OrderBy(v => v.Version).LastOrDefault();
            return new FileDto
            {
                Cid = last?.Cid,
                FileName = meta.FileName,
                FilePath = meta.FilePath,
                FileDescription = meta.FileDescription,
                CustomerFileId = meta.Id,
                DirectoryId = meta.DirectoryId,
                FileExtension = Path.GetExtension(meta.FileName ?? string.Empty),
                Status = 1,
            };
        }
        finally
        {
            gate.Release();
        }
    }

    // ---- helpers (callers hold the gate where the store is touched) ----

    /// <summary>A usable GUID, or null for absent, empty, all-zero or malformed text.</summary>
    private static Guid? ParseGuid(string text) =>
        Guid.TryParse(text?.Trim(), out var g) && g != Guid.Empty ? g : null;

    private long TakeNextId()
    {
        long next = 1;
        if (File.Exists(NextIdFile) && long.TryParse(File.ReadAllText(NextIdFile).Trim(), out var stored) && stored > 0)
            next = stored;
        WriteAtomically(NextIdFile, (next + 1).ToString());
        return next;
    }

    private static FileMeta ReadMeta(string dir)
    {
        var path = Path.Combine(dir, "meta.json");
        if (!File.Exists(path))
            return null;
        var meta = JsonSerializer.Deserialize<FileMeta>(File.ReadAllText(path), FileJson);
        meta.Versions ??= new List<FileVersion>();
        return meta;
    }

    private static void WriteJson<T>(string path, T value) =>
        WriteAtomically(path, JsonSerializer.Serialize(value, FileJson) + "\n");

    private static void WriteAtomically(string path, string text)
    {
        var temp = path + ".tmp";
        File.WriteAllText(temp, text);
        File.Move(temp, path, overwrite: true);
    }

    private static string Now() => DateTime.UtcNow.ToString("O");
}

// ---- request shapes (the agent sends these from ApiCommunicationService and TokenEngine) ----

class SignInRequest
{
    public string Email { get; set; }
    public string Password { get; set; }
}

class EndPointStatusRequest
{
    public bool? EndPointStatus { get; set; }
}

class UpdateMetaDataRequest
{
    public string FileGuid { get; set; }
    public string FileName { get; set; }
    public string FullPath { get; set; }
}

// ---- stored shapes ----

class UploadInfo
{
    public string FileName { get; set; }
    public string FileDescription { get; set; }
    public string FilePath { get; set; }
    public long? FileSize { get; set; }
    public int? Status { get; set; }
    public long? DirectoryId { get; set; }
    public string CompressionEngine { get; set; }
    public string EncryptionType { get; set; }
    public string CompressionLevel { get; set; }
}

class EndpointRecord
{
    public long EndPointId { get; set; }
    public bool EndPointStatus { get; set; }
    public string UpdatedAt { get; set; }
}

class FileMeta
{
    public string FileGuid { get; set; }
    public long Id { get; set; }
    public string FileName { get; set; }
    public string FilePath { get; set; }
    public string FileDescription { get; set; }
    public long? DirectoryId { get; set; }
    public int Status { get; set; } = 1;
    public string CreatedAt { get; set; }
    public string UpdatedAt { get; set; }
    public List<FileVersion> Versions { get; set; } = new();
}

class FileVersion
{
    public int Version { get; set; }
    public string Cid { get; set; }
    public long Size { get; set; }
    public string StoredAt { get; set; }
    public string FileName { get; set; }
    public string FilePath { get; set; }
    public long? FileSize { get; set; }
    public string CompressionEngine { get; set; }
    public string EncryptionType { get; set; }
    public string CompressionLevel { get; set; }
}
