// Part of the Ralvira service stand-in: its in-memory state, seeded from seed.json (users with
// their e-mail, password and company accounts; each account's invoices and sync preferences).
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RalviraApi;

public class ServiceState
{
    public List<User> Users { get; set; } = new();

    private readonly ConcurrentDictionary<string, User> _sessions = new();

    public static ServiceState Load(string seedPath)
    {
        var state = JsonSerializer.Deserialize<ServiceState>(File.ReadAllText(seedPath), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        foreach (var account in state.Users.SelectMany(u => u.Accounts))
        {
            account.ApiKey = Guid.NewGuid().ToString("N");
            account.ApiPassword = Guid.NewGuid().ToString("N");
            foreach (var invoice in account.Invoices)
                account.PendingInvoices.Seed(invoice);
        }
        return state;
    }

    public User SignIn(string email, string password) =>
        Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase) && u.Password == password);

    public string StartSession(User user)
    {
        var token = Guid.NewGuid().ToString("N");
        _sessions[token] = user;
        return token;
    }

    /// <summary>
    /// The signed-in user of a bearer token or session cookie.
    /// </summary>
    public User SessionUser(HttpRequest request)
    {
        string authorization = request.Headers.Authorization;
        string bearer = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7) : null;
        foreach (var token in new[] { bearer, request.Cookies[RalviraApiStub.SessionCookie] })
        {
            if (token != null && _sessions.TryGetValue(token, out var user))
                return user;
        }
        return null;
    }

    /// <summary>
    /// The account whose key pair the x-api-key and x-api-password headers carry.
    /// </summary>
    public Account KeyAccount(HttpRequest request)
    {
        string key = request.Headers["x-api-key"], password = request.Headers["x-api-password"];
        return Users.SelectMany(u => u.Accounts).FirstOrDefault(a => a.ApiKey == key && a.ApiPassword == password);
    }
}

public class User
{
    public string Email { get; set; }
    public string Password { get; set; }
    public List<Account> Accounts { get; set; } = new();
}

public class Account
{
    public int UserID { get; set; }
    public string CompanyName { get; set; }
    public List<SyncPreference> SyncPreferences { get; set; } = new();
    public List<JsonObject> Invoices { get; set; } = new();

    public string ApiKey { get; set; }
    public string ApiPassword { get; set; }

    public Store PendingInvoices { get; } = new("ID");
    public Store Errors { get; } = new("ID");
    public Store Infos { get; } = new("ID");
    public Store Terms { get; } = new("TermOptionID");
    public Store Vendors { get; } = new("VendorID");
    public Store GLCodes { get; } = new("GLCodeID");
    public Store DimensionMetadata { get; } = new("ID");
    public Store Dimensions { get; } = new("ID");
    public Store Locations { get; } = new("ID");
    public Store Payments { get; } = new("ID");
}

public class SyncPreference
{
    public string Type { get; set; }
    public string Value { get; set; }
}

/// <summary>
/// Records of one kind, by key, each given an id in its id field when first stored.
/// </summary>
public class Store
{
    private readonly string _idField;
    private readonly Dictionary<string, JsonObject> _items = new(StringComparer.OrdinalIgnoreCase);
    private int _lastId;

    public Store(string idField)
    {
        _idField = idField;
    }

    public int Upsert(string key, JsonObject record)
    {
        lock (_items)
        {
            int id = _items.TryGetValue(key, out var old) ? (int)old[_idField] : ++_lastId;
            record[_idField] = id;
            _items[key] = record;
            return id;
        }
    }

    /// <summary>
    /// Stores a seeded record under the id it already has.
    /// </summary>
    public void Seed(JsonObject record)
    {
        lock (_items)
        {
            int id = (int)record[_idField];
            _lastId = Math.Max(_lastId, id);
            _items[id.ToString()] = record;
        }
    }

    /// <summary>
    /// Stores a record under its own new id.
    /// </summary>
    public int Add(JsonObject record)
    {
        lock (_items)
            return Upsert((_lastId + 1).ToString(), record);
    }

    public JsonObject Get(string key)
    {
        lock (_items)
            return _items.GetValueOrDefault(key);
    }

    public bool Remove(string key)
    {
        lock (_items)
            return _items.Remove(key);
    }

    public List<JsonObject> All()
    {
        lock (_items)
            return _items.Values.OrderBy(r => (int)r[_idField]).ToList();
    }
}
