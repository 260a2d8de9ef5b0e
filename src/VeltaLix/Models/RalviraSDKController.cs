/*
 * Talks to the RALVIRA REST API. It picks the environment, logs in, switches to a child account's
 * API keys, pulls payable invoices and lookup lists, and posts payments with attachments. One
 * instance handles two kinds of authentication. Authenticate stores a JWT and a session cookie,
 * which RestGetJwt and RestPostJwt send with each request. SwitchAccount writes the child
 * account's key and secret into ApiSettings, and PatchResource sends them as headers. Authenticate
 * must therefore run before ListAccounts or SwitchAccount. Async calls are waited on, so every
 * public method runs synchronously.
 */
using Ralvira;
using Ralvira.Data;
using VeltaLix.Properties;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace VeltaLix.Models
{
    public class RalviraSDKController : RalviraController
    {
        /// <summary>
        /// Settings are built before the base constructor runs, so the environment is fixed when
        /// the controller is constructed.
        /// </summary>
        public RalviraSDKController() : base(BuildApiSettings())
        {
        }

        // Stores the JWT token received from the login endpoint
        // This is used for management calls (e.g., list accounts) that don't require an API key
        private string _jwtToken;
        // Stores the JWT cookie received from Set-Cookie header for session-based authentication
        private string _jwtCookie;

        /// <summary>
        /// Sets fixed key values first; SwitchAccount overwrites ApiSettings.ApiKey and SecretKey
        /// later. Any exception in the try block, such as a missing registry key or value, is
        /// swallowed and leaves isStaging false, so the environment falls back to Live.
        /// </summary>
        public static RalviraApiSettings BuildApiSettings()
        {
            var settings = new RalviraApiSettings();
            settings.ApiKey = "YOUR_API_KEY";
            settings.SecretKey = "YOUR_SECRET_KEY";

            var isStaging = false;
            try
            {
                // Check saved settings first
                var savedSettings = Settings.GetSavedSettings();
                // A missing 'staging' entry counts as false.
                bool savedStaging = savedSettings.ContainsKey("staging") ? savedSettings["staging"] : false;

                // The registry EndPoint decides the environment
                string reg;
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RALVIRA\QB"))
                    reg = (string)key.GetValue("EndPoint");
                // Only the value 'staging', in any letter case, selects Staging. Any other value
                // selects Live.
                isStaging = reg.ToLower() == "staging";

                // Self-heal: if registry says staging but text=false (or vice versa), persist the correct value
                if (savedStaging != isStaging)
                {
                    Settings.SaveSetting("staging", isStaging);
                }
            }
            catch { }
            settings.Environment = isStaging ? RalviraEnvironment.Staging : RalviraEnvironment.Live;

            return settings;
        }

        // -----------------------------------------------------------------------
        // AUTHENTICATION
        // -----------------------------------------------------------------------
        public void Authenticate(string email, string password)
        {
            // Removing '/Rest' puts the login endpoint beside the REST root, so a base ending in
            // '/api/Rest' becomes '/api/Session/Authenticate'.
            var url = $"{ApiSettings.BaseApiServiceUrl.Replace("/Rest", "")}/Session/Authenticate";
            // The anonymous object serializes with the JSON names 'email' and 'password', taken
            // from the parameter names.
            var body = JsonConvert.SerializeObject(new { email, password });

            using (var http = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                var response = http.SendAsync(request).GetAwaiter().GetResult();

                // A 401 is checked before EnsureSuccessStatusCode, so bad credentials raise a
                // RalviraException with a readable message. Other failures throw
                // HttpRequestException.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new RalviraException("Invalid email or password.");

                response.EnsureSuccessStatusCode();

                var json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                var obj = JObject.Parse(json);
                // Authenticate returns { "token": "JWT..." }
                _jwtToken = obj["token"]?.ToString();

                // Extract JWT cookie from Set-Cookie header for session-based authentication
                if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                {
                    _jwtCookie = string.Join(";", setCookies);
                }

                // The token is checked after the cookie is stored, so a response that has a cookie
                // but no token still throws.
                if (string.IsNullOrEmpty(_jwtToken))
                    throw new RalviraException("Authentication failed: no token returned.");
            }
        }

        // -----------------------------------------------------------------------
        // ACCOUNT MANAGEMENT (JWT-authenticated)
        // Sends the session cookie captured at login
        // -----------------------------------------------------------------------
        public List<RalviraLogin> ListAccounts()
        {
            // The path is appended to BaseApiServiceUrl, so it resolves under the REST root. A
            // JSON null body gives null rather than an empty list.
            return JsonConvert.DeserializeObject<List<RalviraLogin>>(RestGetJwt("/Accounts"));
        }

        /// <summary>
        /// Posts an empty JSON object to get the key pair for the given account id, then stores the
        /// returned 'Key' and 'Password' in ApiSettings.
        /// </summary>
        public void SwitchAccount(int masterUserId)
        {
            // Get API key for child account
            var json = RestPostJwt("/Accounts/ApiKeys/" + masterUserId, "{}");
            var keys = JObject.Parse(json);
            // When the value differs, the ApiKey and SecretKey setters mark the settings dirty and
            // raise OnChanged.
            ApiSettings.ApiKey = keys["Key"]?.ToString();
            ApiSettings.SecretKey = keys["Password"]?.ToString();
            // Both values are already overwritten when this check runs, so a missing key replaces
            // the previous pair before the exception is thrown.
            if (string.IsNullOrEmpty(ApiSettings.ApiKey))
                throw new Exception("SwitchAccount failed: no API key returned.");
        }

        public string CurrentApiKey => ApiSettings.ApiKey;
        public string CurrentSecretKey => ApiSettings.SecretKey;

        // -----------------------------------------------------------------------
        // PAYABLES SYNC
        // -----------------------------------------------------------------------
        public List<Invoice> SyncAPInvoices()
        {
            // Task.Run runs the async call on a thread-pool thread before the code waits on it,
            // which avoids a deadlock on a UI synchronization context.
            var invoiceList = JsonConvert.DeserializeObject<InvoiceListResponse>(Task.Run(() =>
            {
                return GetResource("/Invoices", true);
            }).GetAwaiter().GetResult());

            // A null response or a missing 'invoices' array gives an empty list.
            var results = invoiceList?.Invoices ?? new List<InvoiceDto>();
            return results.Select(dto => dto.ToInvoice()).ToList();
        }

        public void ClearSyncAPInvoices(List<int> invoiceIds)
        {
            // The ids go as a bare JSON array, such as [12,15], in a PATCH to /Invoices that
            // carries the API key headers.
            Task.Run(() => PatchResource("/Invoices", JsonConvert.SerializeObject(invoiceIds))).GetAwaiter()
                .GetResult();
        }

        // GL Codes (ChartOfAccounts): GET Rest/ChartOfAccounts?page={page}&pageSize={pageSize}
        // Page: first=1

        public List<GLCode> GetAllGLCodes(int page, int pageSize)
        {
            var result = JsonConvert.DeserializeObject<List<GLCode>>(Task.Run(() =>
            {
                // Page and size go straight into the query string: page 2 with pageSize 50 gives
                // '/ChartOfAccounts?page=2&pageSize=50'.
                return GetResource($"/ChartOfAccounts?page={page}&pageSize={pageSize}", true);
            }).GetAwaiter().GetResult());
            return result ?? new List<GLCode>();
        }

        public List<InvoiceTerm> GetInvoiceTermOptions()
        {
            var result = JsonConvert.DeserializeObject<List<InvoiceTerm>>(Task.Run(() =>
            {
                return GetResource("/Terms", true);
            }).GetAwaiter().GetResult());
            return result ?? new List<InvoiceTerm>();
        }
        public void AddGLClass(GLClass glClass)
        {
            // The PUT result is discarded. GetResult rethrows any failure as the original
            // exception.
            Task.Run(() =>
            {
                var payload = JsonConvert.SerializeObject(glClass);
                return PutResource("/Locations", payload, true);

            }).GetAwaiter().GetResult();
        }

        /**
        *  To send a bill payment.  
        * A customer may optionally include attachmentPaths as (.pdf, .bmp, .gif, jpg, png, or .Tif)
        */
        public int? SendPayablesPaymentByVendorNumber(Payment payment, Vendor vendor, BankAccount bankAccount, IEnumerable<string> attachmentPaths = null)
        {

            //DocumentType:
            //1 = Bill
            //2 = CR

            payment.Remittance?.ForEach(r =>
            {
                // Normalize runs on every remittance before the payload reads its fields.
                r.Normalize();
            });

            // The property names of this anonymous object become the JSON field names. A
            // remittance with no DocumentType is sent as 1, and one with no InvoiceNumber is sent
            // with an empty string. The vendor name falls back to CompanyName when
            // PrintNameOnCheck is null.
            var payload = new
            {
                bankAccount = bankAccount.AccountName,
                amount = payment.Amount,
                checkNumber = payment.CheckNumber,
                memo = payment.Memo,
                processingDate = payment.ProcessingDate,
                remittances = payment.Remittance?.Select(r => new
                {
                    referenceId = 0,
                    documentId = r.InvoiceNumber ?? "",
                    documentDate = r.ReferenceDate,
                    paymentAmount = r.Amount,
                    docType = r.DocumentType ?? 1,
                    transactionType = 0
                }),
                vendorAddress = new
                {
                    name = vendor.PrintNameOnCheck ?? vendor.CompanyName,
                    vendorId = vendor.VendorNumber,
                    addressObject = vendor.AddressInfo
                }
            };

            var result = Task.Run(() =>
            {
                return PostResource("/Payments", JsonConvert.SerializeObject(payload), true);
            }).GetAwaiter().GetResult();

            // The body must parse as a plain integer id. A body of 123 gives 123, but a quoted
            // "123" fails, so the method returns null and sends no attachments.
            if (int.TryParse(result, out var id))
            {
                if (attachmentPaths != null)
                {
                    foreach (var path in attachmentPaths)
                    {
                        try
                        {
                            // Missing files are skipped, and read or upload errors are swallowed
                            // per file, so one failing attachment neither stops the rest nor
                            // changes the returned id.
                            if (!File.Exists(path))
                                continue;

                            var fileBytes = File.ReadAllBytes(path);
                            var fileName = Path.GetFileName(path);
                            var mimeType = GetMimeType(fileName);
                            // The file is sent inline as Base64, which is about four thirds of its
                            // size: 300 bytes become 400 characters.
                            var attachDto = new
                            {
                                FileName = fileName,
                                MimeType = mimeType,
                                Content = Convert.ToBase64String(fileBytes)
                            };
                            Task.Run(() =>
                            {
                                return PostResource(
                                    $"/Attachments/Payment/{id}",
                                    JsonConvert.SerializeObject(attachDto), true);
                            }).GetAwaiter()
                                .GetResult();
                        }
                        catch
                        {
                            // Silently skip individual attachment failures
                        }
                    }
                }

                return id;
            }

            return null;
        }

        /// <summary>
        /// Matching uses the lowercased extension, so 'SCAN.TIF' maps to image/tiff. Unknown or
        /// missing extensions fall back to application/octet-stream.
        /// </summary>
        private static string GetMimeType(string fileName)
        {
            var ext = Path.GetExtension(fileName)?.ToLowerInvariant() ?? "";
            return ext switch
            {
                ".pdf" => "application/pdf",
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".tif" or ".tiff" => "image/tiff",
                ".gif" => "image/gif",
                ".bmp" => "image/bmp",
                _ => "application/octet-stream"
            };
        }

        // -----------------------------------------------------------------------
        // RAW HTTP HELPERS (needed because JWT auth must come from header, not ApiSettings)
        // All JWT requests also send the session cookie
        // -----------------------------------------------------------------------
        private string RestGetJwt(string path)
        {
            // The request carries the token from Authenticate as a Bearer header and no API key
            // headers, so it works before SwitchAccount has stored any keys.
            using (var http = new HttpClient())
            {
                var req = new HttpRequestMessage(HttpMethod.Get, ApiSettings.BaseApiServiceUrl + path);
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _jwtToken);
                // Send the session cookie for session-based endpoints
                if (!string.IsNullOrEmpty(_jwtCookie))
                    req.Headers.Add("Cookie", _jwtCookie);
                var response = http.SendAsync(req).GetAwaiter().GetResult();
                // A non-success status throws HttpRequestException instead of returning the body.
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Works like RestGetJwt but sends a POST with the body as UTF-8 JSON.
        /// </summary>
        private string RestPostJwt(string path, string body)
        {
            using (var http = new HttpClient())
            {
                var req = new HttpRequestMessage(HttpMethod.Post, ApiSettings.BaseApiServiceUrl + path);
                req.Content = new StringContent(body, Encoding.UTF8, "application/json");
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _jwtToken);
                // Send the session cookie for session-based endpoints
                if (!string.IsNullOrEmpty(_jwtCookie))
                    req.Headers.Add("Cookie", _jwtCookie);
                var response = http.SendAsync(req).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Authenticates with x-api-key and x-api-password, read from ApiSettings at call time, so
        /// it uses whatever keys SwitchAccount stored last.
        /// </summary>
        async private Task<string> PatchResource(string path, string body)
        {
            // Adds a leading slash if none is present, so 'Invoices' and '/Invoices' give the same
            // URL.
            path = (path.StartsWith("/") ? "" : "/") + path;
            var req = new HttpRequestMessage(new HttpMethod("PATCH"), ApiSettings.BaseApiServiceUrl + path);
            req.Content = new StringContent(body, Encoding.UTF8, "application/json");
            req.Headers.Add("x-api-key", ApiSettings.ApiKey);
            req.Headers.Add("x-api-password", ApiSettings.SecretKey);

            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.SendAsync(req);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        

        #region helpers
        private class InvoiceListResponse
        {
            [JsonProperty("invoices")]
            public List<InvoiceDto> Invoices { get; set; }

            [JsonProperty("PageCount")]
            public int PageCount { get; set; }
        }

        private class InvoiceDto
        {
            [JsonProperty("ID")]
            public int ID { get; set; }

            [JsonProperty("InvoiceNumber")]
            public string InvoiceNumber { get; set; }

            [JsonProperty("InvoiceType")]
            public string InvoiceType { get; set; }

            [JsonProperty("VendorName")]
            public string VendorName { get; set; }

            [JsonProperty("VendorNumber")]
            public string VendorNumber { get; set; }

            [JsonProperty("InvoiceDate")]
            public DateTime InvoiceDate { get; set; }

            [JsonProperty("DueDate")]
            public DateTime DueDate { get; set; }

            [JsonProperty("Amount")]
            public decimal Amount { get; set; }

            [JsonProperty("Notes")]
            public string Notes { get; set; }

            [JsonProperty("PONumber")]
            public string PONumber { get; set; }

            [JsonProperty("TermDescription")]
            public string TermDescription { get; set; }

            [JsonProperty("Selected")]
            public bool Selected { get; set; }

            [JsonProperty("GLCodeList")]
            public List<InvoiceGLCode> GLCodeList { get; set; }

            [JsonProperty("LineItems")]
            public List<InvoiceItem> LineItems { get; set; }

            /// <summary>
            /// Maps the DTO to an Invoice. VendorName fills both CompanyName and PrintNameOnCheck,
            /// Notes becomes Description, TermDescription becomes Term, and null lists become empty
            /// lists.
            /// </summary>
            public Invoice ToInvoice()
            {
                return new Invoice
                {
                    InvoiceID = ID,
                    InvoiceNumber = InvoiceNumber,
                    InvoiceType = ParseInvoiceType(InvoiceType),
                    Vendor = new Vendor
                    {
                        CompanyName = VendorName,
                        PrintNameOnCheck = VendorName,
                        VendorNumber = VendorNumber
                    },
                    InvoiceDate = InvoiceDate,
                    DueDate = DueDate,
                    Amount = Amount,
                    Description = Notes,
                    PONumber = PONumber,
                    Term = TermDescription,
                    GLCodes = GLCodeList ?? new List<InvoiceGLCode>(),
                    LineItems = LineItems ?? new List<InvoiceItem>()
                };
            }

            private static Ralvira.Data.InvoiceType ParseInvoiceType(string raw)
            {
                if (string.IsNullOrEmpty(raw)) return Ralvira.Data.InvoiceType.Invoice;
                // Lowercases the text and removes spaces before matching, so 'Credit Memo' and
                // 'CREDITMEMO' both give CreditMemo. Null, empty or unknown text gives Invoice.
                return raw.ToLower().Replace(" ", "") switch
                {
                    "creditmemo" => Ralvira.Data.InvoiceType.CreditMemo,
                    "debitmemo" => Ralvira.Data.InvoiceType.DebitMemo,
                    "return" => Ralvira.Data.InvoiceType.Return,
                    "financecharge" => Ralvira.Data.InvoiceType.FinanceCharge,
                    _ => Ralvira.Data.InvoiceType.Invoice
                };
            }
        }



        #endregion
    }
}
