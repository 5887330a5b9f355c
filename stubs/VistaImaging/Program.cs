// Stand-in for the imaging service that EFR_Lib's AuthService and StudyService call: an HTTP
// server on 127.0.0.1 that issues API tokens and answers study queries from its own store of
// studies (a CSV file).
//
//   dotnet VistaImaging.dll <port> <studies.csv>
//
//   GET  /token          header userId: <user>          -> 200, the token as plain text
//   POST /studies/query  header apiToken: <token>,
//                        body {"patientICN":"<icn>"}    -> 200, {"studies":[...]} (the patient's
//                                                          rows of the file; none if unknown)
// A token request without a userId, or a study query without a token issued here, gets 401.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

if (args.Length != 2 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: VistaImaging <port> <studies.csv>");
    return 2;
}

List<Dictionary<string, string>> studies = StudyFile.Load(args[1]);
var tokens = new ConcurrentDictionary<string, string>();   // token -> user it was issued to

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"VistaImaging stand-in listening on http://127.0.0.1:{port}/ with {studies.Count} studies");

while (true)
{
    HttpListenerContext context = await listener.GetContextAsync();
    _ = Task.Run(() => Handle(context));
}

void Handle(HttpListenerContext context)
{
    HttpListenerRequest request = context.Request;
    int status;
    string body;
    string contentType = "application/json";
    try
    {
        string path = request.Url!.AbsolutePath.TrimEnd('/');
        if (path == "/token")
        {
            (status, body, contentType) = IssueToken(request);
        }
        else if (path == "/studies/query")
        {
            (status, body) = QueryStudies(request);
        }
        else
        {
            (status, body) = (404, Error("no such endpoint"));
        }
    }
    catch (Exception ex)
    {
        (status, body) = (500, Error(ex.Message));
    }

    Console.WriteLine($"{request.HttpMethod} {request.Url!.AbsolutePath} -> {status}");
    byte[] bytes = Encoding.UTF8.GetBytes(body);
    context.Response.StatusCode = status;
    context.Response.ContentType = contentType + "; charset=utf-8";
    context.Response.ContentLength64 = bytes.Length;
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

(int, string, string) IssueToken(HttpListenerRequest request)
{
    if (request.HttpMethod != "GET")
    {
        return (405, Error("use GET"), "application/json");
    }
    string? userId = request.Headers["userId"];
    if (string.IsNullOrWhiteSpace(userId))
    {
        return (401, Error("userId header required"), "application/json");
    }
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = userId;
    return (200, token, "text/plain");
}

(int, string) QueryStudies(HttpListenerRequest request)
{
    if (request.HttpMethod != "POST")
    {
        return (405, Error("use POST"));
    }
    string? token = request.Headers["apiToken"];
    if (string.IsNullOrEmpty(token) || !tokens.ContainsKey(token))
    {
        return (401, Error("a valid apiToken header is required"));
    }

    string? icn;
    try
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        using JsonDocument query = JsonDocument.Parse(reader.ReadToEnd());
        icn = query.RootElement.TryGetProperty("patientICN", out JsonElement value) ? value.GetString() : null;
    }
    catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException)
    {
        return (400, Error("body must be {\"patientICN\":\"...\"}"));
    }
    if (string.IsNullOrEmpty(icn))
    {
        return (400, Error("patientICN required"));
    }

    using var stream = new MemoryStream();
    using (var writer = new Utf8JsonWriter(stream))
    {
        writer.WriteStartObject();
        writer.WriteStartArray("studies");
        foreach (Dictionary<string, string> study in studies.Where(s => s.GetValueOrDefault("patientICN") == icn))
        {
            StudyFile.Write(writer, study);
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }
    return (200, Encoding.UTF8.GetString(stream.ToArray()));
}

static string Error(string message) => JsonSerializer.Serialize(new { error = message });
