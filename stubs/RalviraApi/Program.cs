// Stand-in for the Ralvira payables REST service, which this machine cannot reach: a small
// working replacement written from the program's client code (RalviraController and
// RalviraSDKController), with in-memory state seeded from seed.json beside it. Start it with
//   dotnet run --project stubs/RalviraApi -- --urls http://127.0.0.1:5080
// and point a client at http://127.0.0.1:5080/api/Rest (see README).
using System.Globalization;
using System.Text.Json.Nodes;

namespace RalviraApi;

public static class RalviraApiStub
{
    public const string SessionCookie = "RalviraSession";

    public static void Main(string[] args) => Create(args).Run();

    /// <summary>
    /// Builds the service; "--seed PATH" names another seed file.
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var state = ServiceState.Load(builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        builder.Services.AddSingleton(state);
        var app = builder.Build();

        app.MapPost("/api/Session/Authenticate", (SignInBody body, HttpContext context) =>
        {
            var user = state.SignIn(body.Email, body.Password);
            if (user == null)
                return Results.Unauthorized();
            var token = state.StartSession(user);
            context.Response.Cookies.Append(SessionCookie, token, new CookieOptions { HttpOnly = true, Path = "/" });
            return Results.Ok(new { token });
        });

        var rest = app.MapGroup("/api/Rest");

        // Signed in: the user's accounts. With an account's key pair: that account.
        rest.MapGet("/Accounts", (HttpRequest request) =>
        {
            var accounts = state.SessionUser(request)?.Accounts;
            if (accounts == null && state.KeyAccount(request) is Account keyed)
                accounts = new List<Account> { keyed };
            return accounts == null ? Results.Unauthorized() : Results.Ok(accounts.Select(a => new { a.UserID, a.CompanyName }));
        });

        rest.MapPost("/Accounts/ApiKeys/{id:int}", (int id, HttpRequest request) =>
        {
            var user = state.SessionUser(request);
            if (user == null)
                return Results.Unauthorized();
            var account = user.Accounts.FirstOrDefault(a => a.UserID == id);
            return account == null
                ? Results.Problem($"Account {id} is not one of this user's accounts.", statusCode: 403)
                : Results.Ok(new { Key = account.ApiKey, Password = account.ApiPassword });
        });

        // Every other route acts for the account whose key pair the request carries.
        var keyed = rest.MapGroup("").AddEndpointFilter(async (context, next) =>
        {
            var account = state.KeyAccount(context.HttpContext.Request);
            if (account == null)
                return Results.Unauthorized();
            context.HttpContext.Items[typeof(Account)] = account;
            return await next(context);
        });
        static Account Of(HttpContext context) => (Account)context.Items[typeof(Account)];

        keyed.MapGet("/Status", (HttpContext c) => new
        {
            Status = "Online",
            Of(c).UserID,
            Of(c).CompanyName,
            ErrorCount = Of(c).Errors.All().Count,
            InfoCount = Of(c).Infos.All().Count
        });
        keyed.MapPost("/Log/Error", (JsonObject entry, HttpContext c) => Log(Of(c).Errors, entry));
        keyed.MapPost("/Log/Info", (JsonObject entry, HttpContext c) => Log(Of(c).Infos, entry));

        keyed.MapGet("/SyncPreferences", (HttpContext c) => Of(c).SyncPreferences);
        keyed.MapPut("/SyncPreferences/{type}/{value}", (string type, string value, HttpContext c) =>
        {
            var preferences = Of(c).SyncPreferences;
            lock (preferences)
            {
                var preference = preferences.FirstOrDefault(p => string.Equals(p.Type, type, StringComparison.OrdinalIgnoreCase));
                if (preference == null)
                    return Results.BadRequest($"Unknown sync preference \"{type}\".");
                preference.Value = Uri.UnescapeDataString(value);
                return Results.Ok(preferences);
            }
        });

        keyed.MapPost("/Terms", (JsonObject term, HttpContext c) =>
        {
            if (Text(term, "Description") is not string description)
                return Results.BadRequest("A term needs a Description.");
            term["MasterUserID"] = Of(c).UserID;
            return Results.Ok(Of(c).Terms.Upsert(description, term));
        });
        keyed.MapGet("/Terms", (HttpContext c) => Of(c).Terms.All());
        // A route value keeps an escaped '/' as %2F, so path segments are unescaped once more.
        keyed.MapDelete("/Terms/{description}", (string description, HttpContext c) => Of(c).Terms.Remove(Uri.UnescapeDataString(description)));

        keyed.MapPut("/Vendors/v2", (JsonObject vendor, HttpContext c) =>
            Text(vendor, "VendorNumber") is string number
                ? Results.Ok(Of(c).Vendors.Upsert(number, vendor))
                : Results.BadRequest("A vendor needs a VendorNumber."));
        keyed.MapDelete("/Vendors/Number/{number}", (string number, HttpContext c) => Of(c).Vendors.Remove(number));

        // A GL code sent with StatusID 0, and a dimension or its metadata sent with Status 0
        // (Inactive), is deactivated: the answer says whether it was found.
        keyed.MapPut("/ChartOfAccounts", (JsonObject code, HttpContext c) =>
            Upsert(Of(c).GLCodes, Text(code, "FullGLCode"), code, "StatusID", "Active"));
        keyed.MapGet("/ChartOfAccounts", (int page, int pageSize, HttpContext c) =>
            page < 1 || pageSize < 1
                ? Results.BadRequest("page starts at 1 and pageSize must be positive.")
                : Results.Ok(Of(c).GLCodes.All().Where(g => (int?)g["StatusID"] != 0).Skip((page - 1) * pageSize).Take(pageSize)));
        keyed.MapPut("/Dimensions/Metadata", (JsonObject meta, HttpContext c) =>
            Upsert(Of(c).DimensionMetadata, Text(meta, "Code"), meta, "Status"));
        keyed.MapPut("/Dimensions", (JsonObject dimension, HttpContext c) =>
            Upsert(Of(c).Dimensions, Text(dimension, "Code") == null ? null : $"{Text(dimension, "MetaCode")}/{Text(dimension, "Code")}", dimension, "Status"));
        keyed.MapPut("/Locations", (JsonObject glClass, HttpContext c) =>
            Text(glClass, "Name") is string name
                ? Results.Ok(Of(c).Locations.Upsert(name, glClass))
                : Results.BadRequest("A location needs a Name."));

        keyed.MapGet("/Invoices", (HttpContext c) =>
        {
            var invoices = Of(c).PendingInvoices.All();
            return new { invoices, PageCount = invoices.Count == 0 ? 0 : 1 };
        });
        keyed.MapPatch("/Invoices", (List<int> ids, HttpContext c) =>
            ids.Count(id => Of(c).PendingInvoices.Remove(id.ToString())));

        keyed.MapPost("/Payments", (JsonObject payment, HttpContext c) =>
        {
            if (PaymentError(payment) is string error)
                return Results.BadRequest(error);
            int id = Of(c).Payments.Add(payment);
            Console.WriteLine($"Payment {id} for {Of(c).CompanyName}: check {Text(payment, "checkNumber")} of {(decimal)payment["amount"]} " +
                $"to {Text(payment["vendorAddress"].AsObject(), "name")} from {Text(payment, "bankAccount")}, {payment["remittances"]?.AsArray().Count ?? 0} remittance(s)");
            return Results.Ok(id);
        });
        keyed.MapPost("/Attachments/Payment/{id:int}", (int id, JsonObject attachment, HttpContext c) =>
        {
            var payment = Of(c).Payments.Get(id.ToString());
            if (payment == null)
                return Results.NotFound($"There is no payment {id}.");
            byte[] content;
            try
            {
                content = Convert.FromBase64String(Text(attachment, "Content") ?? "");
            }
            catch (FormatException)
            {
                return Results.BadRequest("Content is not base64.");
            }
            if (Text(attachment, "FileName") is not string fileName || content.Length == 0)
                return Results.BadRequest("An attachment needs a FileName and Content.");
            lock (payment)
            {
                if (payment["Attachments"] is not JsonArray attachments)
                    payment["Attachments"] = attachments = new JsonArray();
                attachments.Add(attachment);
            }
            Console.WriteLine($"Attachment {fileName} ({Text(attachment, "MimeType")}, {content.Length} bytes) for payment {id}");
            return Results.Ok(true);
        });

        return app;
    }

    public record SignInBody(string Email, string Password);

    private static string Text(JsonObject record, string name) =>
        record[name] is JsonValue value && value.TryGetValue(out string text) && !string.IsNullOrWhiteSpace(text) ? text : null;

    private static IResult Log(Store log, JsonObject entry)
    {
        if (Text(entry, "ServiceName") == null || Text(entry, "Activity") == null)
            return Results.BadRequest("A log entry needs a ServiceName and an Activity.");
        return Results.Ok(log.Add(entry));
    }

    /// <summary>
    /// Stores an active record and answers its id, or deactivates an inactive one and answers
    /// whether it was there.
    /// </summary>
    private static IResult Upsert(Store store, string key, JsonObject record, string statusField, string activeField = null)
    {
        if (key == null)
            return Results.BadRequest("The record has no code.");
        if (record[statusField] is JsonValue status && status.TryGetValue(out int value) && value == 0)
        {
            var stored = store.Get(key);
            if (stored == null)
                return Results.Ok(false);
            stored[statusField] = 0;
            if (activeField != null)
                stored[activeField] = false;
            return Results.Ok(true);
        }
        return Results.Ok(store.Upsert(key, record));
    }

    /// <summary>
    /// What is wrong with a payment body, or null when it is one to accept.
    /// </summary>
    private static string PaymentError(JsonObject payment)
    {
        if (Text(payment, "bankAccount") == null)
            return "bankAccount is required.";
        if (!(payment["amount"] is JsonValue amount && amount.TryGetValue(out decimal total) && total > 0))
            return "amount must be a positive number.";
        if (Text(payment, "checkNumber") == null)
            return "checkNumber is required.";
        if (!DateTime.TryParse(payment["processingDate"]?.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            return "processingDate must be a date.";
        if (payment["vendorAddress"] is not JsonObject vendor || Text(vendor, "name") == null || Text(vendor, "vendorId") == null)
            return "vendorAddress needs a name and a vendorId.";
        foreach (var remittance in payment["remittances"]?.AsArray() ?? new JsonArray())
        {
            if (remittance is not JsonObject r || r["documentId"] is not JsonValue || r["paymentAmount"] is not JsonValue)
                return "Each remittance needs a documentId and a paymentAmount.";
            if (!(r["docType"] is JsonValue docType && docType.TryGetValue(out int type) && (type == 1 || type == 2)))
                return "A remittance's docType is 1 (bill) or 2 (credit).";
        }
        return null;
    }
}
