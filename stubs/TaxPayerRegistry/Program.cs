// Stand-in for the public tax payer registry ("Wykaz podatników VAT", the white list API) for tests and the example.
// Answers on http://127.0.0.1:{port}/ strictly from a JSON data file (default: taxpayers.json next to the dll).
// Usage: dotnet TaxPayerRegistry.dll <port> [dataFile]
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

// Serves the registry's search, bank-account check and flat-file requests on loopback, one request
// at a time, from the data file read once at start. Handle returns a status and a reply object,
// with the first failed check giving a 400 error body, and the loop writes it as camelCase JSON.
// Flat-file hashes are recomputed for the requested day on every request.
var json = new JsonSerializerOptions
{
    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    PropertyNameCaseInsensitive = true,
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
};
if (args.Length < 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("Usage: dotnet TaxPayerRegistry.dll <port> [dataFile]");
    return 2;
}
var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "taxpayers.json");
var data = JsonSerializer.Deserialize<RegistryData>(File.ReadAllText(dataFile), json);

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"TaxPayerRegistry listening on http://127.0.0.1:{port}/ ({data.Subjects.Count} subjects from {dataFile})");

while (true)
{
    var ctx = listener.GetContext();
    int status;
    object body;
    try { (status, body) = Handle(ctx.Request); }
    catch (Exception ex) { (status, body) = (500, new { code = "WL-100", message = "Wystąpił nieoczekiwany błąd serwera. " + ex.Message }); }
    var bytes = JsonSerializer.SerializeToUtf8Bytes(body, json);
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json; charset=utf-8";
    ctx.Response.ContentLength64 = bytes.Length;
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}

(int, object) Handle(HttpListenerRequest req)
{
    var p = req.Url.AbsolutePath.Trim('/').Split('/');
    if (req.HttpMethod != "GET") return NotFound();

    // GET /flatfile/{yyyyMMdd}
    if (p.Length == 2 && p[0] == "flatfile")
        return IsDate(p[1], "yyyyMMdd") ? (200, FlatFile(p[1])) : Error("WL-102", "Pole 'data' ma nieprawidłowy format.");

    if (p.Length < 4 || p[0] != "api" || p[2] != "nip") return NotFound();
    var search = p.Length == 4 && p[1] == "search";
    var check = p.Length == 6 && p[1] == "check" && p[4] == "bank-account";
    if (!search && !check) return NotFound();

    var nip = p[3];
    if (nip.Length != 10) return Error("WL-113", "Pole 'NIP' ma nieprawidłową długość. Wymagane 10 znaków.");
    if (!nip.All(char.IsAsciiDigit)) return Error("WL-114", "Pole 'NIP' zawiera niedozwolone znaki. Wymagane tylko cyfry.");
    if (!NipChecksumOk(nip)) return Error("WL-115", "Nieprawidłowy NIP.");
    if (check)
    {
        if (p[5].Length != 26) return Error("WL-109", "Pole 'numer rachunku' ma nieprawidłową długość. Wymagane 26 znaków.");
        if (!p[5].All(char.IsAsciiDigit)) return Error("WL-110", "Pole 'numer rachunku' zawiera niedozwolone znaki. Wymagane tylko cyfry.");
    }
    var date = req.QueryString["date"];
    if (string.IsNullOrEmpty(date)) return Error("WL-101", "Pole 'data' nie może być puste.");
    if (!IsDate(date, "yyyy-MM-dd")) return Error("WL-102", "Pole 'data' ma nieprawidłowy format.");

    var subject = data.Subjects.FirstOrDefault(s => s.Nip == nip);
    var requestId = Guid.NewGuid().ToString("N")[..10];
    var requestDateTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
    if (search)
        return (200, new { result = new { subject, requestId, requestDateTime } });
    var assigned = subject != null && subject.AccountNumbers.Contains(p[5]);
    return (200, new { result = new { accountAssigned = assigned ? "TAK" : "NIE", requestId, requestDateTime } });
}

// The day's flat file: one hash per account of each active (Czynny) or exempt (Zwolniony) subject.
object FlatFile(string day)
{
    // The day's file is returned here as plain JSON with no masks of virtual accounts. The public
    // registry instead publishes it as a 7z archive that also carries such masks.
    List<string> Hashes(string statusVat) => data.Subjects
        .Where(s => s.StatusVat == statusVat)
        .SelectMany(s => s.AccountNumbers.Select(a => Hash(day + s.Nip + a)))
        .ToList();
    return new
    {
        naglowek = new { dataGenerowaniaDanych = day, liczbaTransformacji = data.LiczbaTransformacji.ToString(CultureInfo.InvariantCulture) },
        skrotyPodatnikowCzynnych = Hashes("Czynny"),
        skrotyPodatnikowZwolnionych = Hashes("Zwolniony"),
    };
}

// SHA-512 (lowercase hex) applied liczbaTransformacji times in all: first to yyyyMMdd+nip+account, then to the hex string.
string Hash(string s)
{
    for (var i = 0; i < data.LiczbaTransformacji; i++) s = Sha512Hex(s);
    return s;
}

static string Sha512Hex(string s) => Convert.ToHexStringLower(SHA512.HashData(Encoding.UTF8.GetBytes(s)));

static bool NipChecksumOk(string nip)
{
    int[] w = { 6, 5, 7, 2, 3, 4, 5, 6, 7 };
    var sum = w.Select((x, i) => x * (nip[i] - '0')).Sum() % 11;
    return sum != 10 && sum == nip[9] - '0';
}

static bool IsDate(string s, string format) =>
    DateTime.TryParseExact(s, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

static (int, object) Error(string code, string message) => (400, new { code, message });
static (int, object) NotFound() => (404, new { code = "404", message = "Nie znaleziono zasobu." });

class RegistryData
{
    public int LiczbaTransformacji { get; set; }
    public List<Subject> Subjects { get; set; } = new();
}

class Subject
{
    public string Name { get; set; }
    public string Nip { get; set; }
    public string StatusVat { get; set; }
    public string Regon { get; set; }
    public List<string> AccountNumbers { get; set; } = new();
}
