// Stand-in for the app's Web API (contract: shared SERVER.md). Answers every call of WebApiClient with
// JSON, whatever the Accept header, from the seed data in data/, and keeps the questionnaires users
// upload. Address: --urls, else BRADAVEL_SERVER_URL, else http://127.0.0.1:5080. Uploads are kept
// under BRADAVEL_SERVER_DATA (default: a folder in the temp folder).
using BRADAVEL.Server;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
var urls = new ConfigurationBuilder().AddCommandLine(args).Build()["urls"]
    ?? Environment.GetEnvironmentVariable("BRADAVEL_SERVER_URL")
    ?? "http://127.0.0.1:5080";
builder.WebHost.UseUrls(urls);
builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);

var dataFolder = Environment.GetEnvironmentVariable("BRADAVEL_SERVER_DATA");
if (string.IsNullOrWhiteSpace(dataFolder))
{
    dataFolder = Path.Combine(Path.GetTempPath(), "bradavel-server");
}
var catalog = new Catalog(Path.Combine(AppContext.BaseDirectory, "data"));
var uploads = new Uploads(dataFolder);
var questionnaires = new Questionnaires(catalog, uploads);

var app = builder.Build();

// The culture of a reference set: the LocaleCode header every GET carries.
string Locale(HttpRequest request) => catalog.Culture(request.Headers["LocaleCode"].ToString());
string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/";
string UserName(HttpRequest request) => request.Headers["UserName"].ToString().Trim();

// Reference content (SynchronizationService)
app.MapGet("/api/translations", (string id, HttpRequest r) =>
    Json.Result(catalog.Translations(catalog.Culture(string.IsNullOrWhiteSpace(id) ? r.Headers["LocaleCode"].ToString() : id))));
app.MapGet("/api/coldchainequipment", (int? type) => Json.Result(catalog.ColdChainEquipment(type ?? 0)));
app.MapGet("/api/countries", (HttpRequest r) => Json.Result(catalog.Countries(Locale(r))));
app.MapGet("/api/vaccines", () => Json.Result(catalog.Vaccines()));
app.MapGet("/api/supplychaingroup", (HttpRequest r) => Json.Result(catalog.SupplyChainGroups(Locale(r))));
app.MapGet("/api/supplychainlevel", (HttpRequest r) => Json.Result(catalog.SupplyChainLevels(Locale(r))));
app.MapGet("/api/versions", () => Json.Result(catalog.Versions()));
app.MapGet("/api/resources", (HttpRequest r) => Json.Result(catalog.Resources(Locale(r), BaseUrl(r))));
app.MapGet("/api/languages", () => Json.Result(catalog.Languages()));
app.MapGet("/api/OrphanQuestionnaireStructure", (HttpRequest r) => Json.Result(catalog.Structures(Locale(r))));
app.MapGet("/api/categories", (HttpRequest r) => Json.Result(catalog.Categories(Locale(r))));
app.MapGet("/api/criteria", (HttpRequest r) => Json.Result(catalog.Criteria(Locale(r))));
app.MapGet("/api/vaccinetracers", () => Json.Result(catalog.VaccineTracers()));
app.MapGet("/api/requirementscores", () => Json.Result(catalog.RequirementScores()));
app.MapGet("/api/locations", () => Json.Result(catalog.Locations()));
app.MapGet("/api/QuestionnaireTranslations", (string versions, HttpRequest r) =>
{
    List<string> versionIds;
    try
    {
        versionIds = Json.Parse(versions ?? "[]").ToObject<List<string>>() ?? new List<string>();
    }
    catch (Exception)
    {
        return Json.Refusal(StatusCodes.Status400BadRequest, "versions must be a JSON array of version ids.");
    }
    return Json.Result(catalog.QuestionnaireTranslations(versionIds.Where(v => v != null), Locale(r)));
});
app.MapGet("/api/checkupdates", (string id, string serializedHashDictionary) =>
{
    Dictionary<string, string> client;
    try
    {
        client = Json.Parse(serializedHashDictionary ?? "{}").ToObject<Dictionary<string, string>>();
    }
    catch (Exception)
    {
        client = null;
    }
    return Json.Result(ContentHashes.Compare(ContentHashes.For(catalog, catalog.Culture(id)), client));
});

// The files resources link to
app.MapGet("/files/{name}", (string name) =>
{
    var path = Path.Combine(catalog.FilesFolder, Path.GetFileName(name));
    if (name != Path.GetFileName(name) || !File.Exists(path))
    {
        return Results.NotFound();
    }
    var type = Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".pdf" => "application/pdf",
        ".txt" => "text/plain",
        _ => "application/octet-stream"
    };
    return Results.File(path, type, name);
});

// Questionnaires (QuestionnairesService): the user is the UserName header.
var questionnairesApi = app.MapGroup("/api/questionnaires").AddEndpointFilter(async (context, next) =>
    string.IsNullOrEmpty(UserName(context.HttpContext.Request))
        ? Json.Refusal(StatusCodes.Status401Unauthorized, "Please sign in first.")
        : await next(context));

questionnairesApi.MapGet("", (HttpRequest r) => Json.Result(questionnaires.Headers(UserName(r), Locale(r))));

questionnairesApi.MapGet("/checkpreupload/{id}/{countryId}", (string id, string countryId, HttpRequest r) =>
{
    var held = questionnaires.Held(id);
    if (held == null)
    {
        return Json.Result(new JObject { ["CanUpload"] = false, ["Message"] = "This questionnaire is not on the server, so it cannot be uploaded.", ["IsPending"] = false, ["UploadDate"] = null });
    }
    if ((string)held["CountryId"] != countryId)
    {
        return Json.Result(new JObject { ["CanUpload"] = false, ["Message"] = "This questionnaire belongs to another country on the server.", ["IsPending"] = false, ["UploadDate"] = null });
    }
    var earlier = uploads.Find(id, Uploads.UserId(UserName(r)));
    var pending = earlier != null && earlier.Status == Uploads.Pending;
    return Json.Result(new JObject { ["CanUpload"] = true, ["Message"] = null, ["IsPending"] = pending, ["UploadDate"] = pending ? earlier.UploadDate : null });
});

// A miss answers with no body: the client reads an empty body as null, not as an empty questionnaire.
questionnairesApi.MapGet("/{id}/{versionId}/{getUploadedAnswers}", (string id, string versionId, string getUploadedAnswers, string otherUserId, HttpRequest r) =>
{
    var held = questionnaires.Held(id);
    if (held == null || (string)held["VersionId"] != versionId || !bool.TryParse(getUploadedAnswers, out var mine))
    {
        return Results.NotFound();
    }
    Upload upload = null;
    if (mine)
    {
        upload = uploads.Find(id, Uploads.UserId(UserName(r)));
    }
    else if (!string.IsNullOrWhiteSpace(otherUserId))
    {
        upload = Guid.TryParse(otherUserId, out var other) ? uploads.Find(id, other) : null;
    }
    if (upload == null && (mine || !string.IsNullOrWhiteSpace(otherUserId)))
    {
        return Results.NotFound();
    }
    return Json.Result(questionnaires.Build(held, Locale(r), upload));
});

questionnairesApi.MapPost("", async (HttpRequest r) =>
{
    JObject payload;
    try
    {
        using var reader = new StreamReader(r.Body);
        payload = Json.Parse(await reader.ReadToEndAsync()) as JObject;
    }
    catch (Exception)
    {
        payload = null;
    }
    if (payload == null)
    {
        return Json.Refusal(StatusCodes.Status400BadRequest, "The body must be a questionnaire.");
    }
    var id = (string)payload["Id"];
    var held = id == null ? null : questionnaires.Held(id);
    if (held == null)
    {
        return Json.Refusal(StatusCodes.Status404NotFound, "This questionnaire is not on the server, so it cannot be uploaded.");
    }
    if ((string)held["VersionId"] != (string)payload["VersionId"])
    {
        return Json.Refusal(StatusCodes.Status409Conflict, "The server holds another version of this questionnaire.");
    }
    var userName = UserName(r);
    uploads.Save(new Upload
    {
        QuestionnaireId = id,
        VersionId = (string)payload["VersionId"],
        UserId = Uploads.UserId(userName),
        UserName = userName,
        UploadDate = DateTimeOffset.Now,
        Status = Uploads.Pending,
        Payload = payload
    });
    return Results.Ok();
});

app.Run();
