using Ralvira.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Ralvira
{
    /// <summary>
    /// Base client for the accounts-payable service. Each call builds one request, adds the key
    /// headers and returns the raw response body as a string.
    /// </summary>
    public abstract class RalviraController
    {
        #region FIELDS

        /// <summary>
        /// One client is created per controller and reused for every request, so all calls share
        /// its connection pool.
        /// </summary>
        HttpClient _httpClient;

        #endregion


        #region PROPERTIES

        /// <summary>
        /// The provider of connection/authentication data for making the API calls.
        /// </summary>
        /// <remarks>
        /// Child class may shadow/hide this property with a custom version.
        /// </remarks>
        public virtual RalviraApiSettings ApiSettings
        {
            get { return _apiSettings; }
            protected set { _apiSettings = value; }
        }
        private RalviraApiSettings _apiSettings = new RalviraApiSettings();

        #endregion


        #region CONSTRUCTORS

        /// <summary>
        /// The settings passed in replace the default instance, so a null argument leaves
        /// ApiSettings null and every request fails when it reads the base URL.
        /// </summary>
        public RalviraController(RalviraApiSettings apiSettings)
        {
            ApiSettings = apiSettings;
            _httpClient = new HttpClient();
        }

        #endregion


        #region INTEGRATION MONITORING
        /// <summary>
        /// Any failure, including a non-success status or unparsable JSON, yields an empty
        /// dictionary, so callers cannot tell "service down" from "no status fields".
        /// </summary>
        public async Task<Dictionary<string,object>> CheckStatus()
        {
            try
            {
                string data = await GetResource($"/Status/");
                return DeserializeFromJson<Dictionary<string,object>>(data);
            }
            catch
            {
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Returns false instead of throwing when logging fails, so an error report can never raise
        /// a second exception inside a catch block.
        /// </summary>
        public async Task<bool> SendError(Exception ex, Dictionary<string,string> additionalInfo = null)
        {
            try
            {
                // Passed by ref because a null dictionary is replaced here, and the version entry
                // is then added to the caller's own dictionary.
                string serviceName = GatherServiceInfo(ref additionalInfo);

                // Falls back to the inner exception's trace when the outer one has never been
                // thrown; both may be null, which yields "unknown".
                string stackTrace = ex.StackTrace;
                if (stackTrace == null)
                    stackTrace = ex.InnerException?.StackTrace;
                string activity = ExtractMethodNameFromStackTrace(stackTrace);

                var se = new SyncException()
                {
                    ServiceName = serviceName,
                    Activity = activity,
                    StackTrace = SerializeToJson(ex),
                    AdditionalInfo = SerializeToJson(additionalInfo)
                };
                string postBody = SerializeToJson(se);

                await PostResource($"/Log/Error", postBody, false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Walks the trace from the last frame upward and returns the first frame not containing
        /// "RunSync". A trace with no such frame returns "NoMethodFound".
        /// </summary>
        public static string ExtractMethodNameFromStackTrace(string stackTrace)
        {
            if (stackTrace == null)
                return "unknown";

            var lines = stackTrace.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                if (!lines[i].Contains("RunSync"))      //filter out the Sync facade method
                    return ExtractMethodNameFromLine(lines[i]);
            }
            return "NoMethodFound";
        }
        /// <summary>
        /// For "   at A.B.Work(Int32 x)" start lands after " at ", end at '(', and the text between
        /// is "A.B.Work", so the result is "Work".
        /// </summary>
        private static string ExtractMethodNameFromLine(string line)
        {
            int start = line.LastIndexOf(" at ") + 4;
            int end = line.IndexOf('(', start);

            // When " at " is missing, LastIndexOf gives -1 and start becomes 3, so the line is
            // only rejected if no '(' follows that position.
            if (start < 0 || end < 0 || start >= end)
                return null;

            // Sometimes the stack trace contains constructs that need more processing, e.g.:
            // CheckEmails+<RunSync>d__10+MoveNext")
            // For now, just take the last element of the full method name.
            var methodNameParts = line.Substring(start, end - start).Split('.');
            // Split always returns at least one element, so this check never fires. An empty name
            // only comes from the start >= end guard.
            if (!methodNameParts.Any())
                return null;

            return methodNameParts.Last();
        }

        /// <summary>
        /// Info messages reuse the error record with Activity fixed to "Info" and no stack trace.
        /// </summary>
        public async Task<bool> SendInfo(Dictionary<string, string> info)
        {
            try
            {
                string serviceName = GatherServiceInfo(ref info);

                var se = new SyncException()
                {
                    ServiceName = serviceName,
                    Activity = "Info",
                    AdditionalInfo = SerializeToJson(info)
                };
                string postBody = SerializeToJson(se);

                await PostResource($"/Log/Info", postBody, false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string GatherServiceInfo(ref Dictionary<string, string> additionalInfo)
        {
            if (additionalInfo == null)
                additionalInfo = new Dictionary<string, string>();

            // GetEntryAssembly can be null when hosted from unmanaged code. The resulting
            // exception is swallowed by the callers, which then return false.
            var assembly = Assembly.GetEntryAssembly();
            string serviceName = assembly.GetName().Name; //eg. SyncDummyService
            var serviceVersion = assembly.GetName().Version;

            additionalInfo["SyncServiceVersion"] = serviceVersion.ToString();
            return serviceName;
        }
        #endregion


        #region SETTINGS

        /// <summary>
        /// Gets the synchronization settings at the Integration Partner Customer level
        /// </summary>
        /// <returns>
        /// Collection of Properties containing all sync settings.
        /// </returns>
        public async Task<List<Property>> GetSyncSettings()
        {
            string data = await GetResource($"/SyncPreferences");
            return DeserializeFromJson<List<Property>>(data);
        }

        /// <summary>
        /// Updates a sync setting in the Customer Settings at the Ingtegration Partner Customer level
        /// </summary>
        /// <returns>
        /// Collection of Properties containing all sync settings including the validation of the changed property.
        /// </returns>
        public async Task<List<Property>> UpdateSyncSetting(Property property)
        {
            // Type and Value are escaped as path segments. A null body sends a PUT with no content.
            string data = await PutResource($"/SyncPreferences/{Uri.EscapeDataString(property.Type)}/{Uri.EscapeDataString(property.Value)}", null);
            return DeserializeFromJson<List<Property>>(data);
        }
        #endregion


        #region ACCOUNTS
        public async Task<string> GetAccount()
        {
            string data = await GetResource($"/Accounts");
            // Only the first account's company name is used. An empty array throws instead of
            // returning null.
            JArray json = JArray.Parse(data);
            return json[0]["CompanyName"].ToString();
        }
        #endregion


        #region TERMS
        public async Task<int> AddTerm(InvoiceTerm term)
        {
            string postBody = term.SerializeToJson();
            // Any non-numeric response body yields 0 as the term id.
            postBody = await PostResource($"/Terms?ignoreOverwrite=true", postBody);
            int.TryParse(postBody, out int termId);
            return termId;
        }

        public async Task<bool> DeleteTerm(string termDescription)
        {
            // The description is escaped as one path segment, slashes included.
            string data = await DeleteResource($"/Terms/" + Uri.EscapeDataString(termDescription));
            if(bool.TryParse(data, out bool success))
                return success;
            return false;
        }
        #endregion


        #region VENDORS
        public async Task<int> AddVendor(Vendor vendor)
        {
            string postBody = vendor.SerializeToJson();
            // Vendors are created with PUT to the v2 endpoint. A non-numeric reply maps to 0.
            postBody = await PutResource($"/Vendors/v2?ignoreOverwrite=true", postBody);
            if (int.TryParse(postBody, out int vendorId))
                return vendorId;
            return 0;
        }

        public async Task DeleteVendor(string vendorNumber)
        {
            // Guarded because an empty number would send DELETE to the bare "/Vendors/Number/"
            // path.
            if (string.IsNullOrWhiteSpace(vendorNumber))
                throw new Exception("vendorNumber must be set");
            await DeleteResource($"/Vendors/Number/" + vendorNumber);
        }
        #endregion


        #region GLCODE
        public async Task<int> AddGLCode(GLCode glcode)
        {
            // Optional requirements are removed from the caller's own list before sending, so the
            // object is changed even if the call fails.
            if (glcode.GLDimensionRequirements != null)
                glcode.GLDimensionRequirements.RemoveAll(r => r.ValuePosting == ValuePosting.Optional);

            string postBody = glcode.SerializeToJson();
            postBody = await PutResource($"/ChartOfAccounts?ignoreOverwrite=true", postBody);

            if (int.TryParse(postBody, out int glId))
                return glId;
            return 0;
        }

        public async Task<bool> DeleteGLCode(GLCode glcode)
        {
            // Deletion is a soft deactivation, as for dimensions: the code is marked inactive on the
            // caller's object and sent to the same upsert endpoint as AddGLCode.
            glcode.Active = false;
            string postBody = glcode.SerializeToJson();
            postBody = await PutResource($"/ChartOfAccounts?ignoreOverwrite=true", postBody);
            bool.TryParse(postBody, out bool success);
            return success;
        }
        #endregion


        #region DIMENSIONS
        public async Task<int> AddDimensionMeta(DimensionMetadata meta)
        {
            string postBody = meta.SerializeToJson();
            postBody = await PutResource($"/Dimensions/Metadata", postBody);
            int.TryParse(postBody, out int metaId);
            return metaId;
        }

        public async Task<bool> DeleteDimensionMeta(DimensionMetadata meta)
        {
            // Deletion is a soft deactivation: the status is set on the caller's object and the
            // same upsert endpoint is called.
            meta.Status = RalviraStatus.Inactive;
            string postBody = meta.SerializeToJson();
            postBody = await PutResource($"/Dimensions/Metadata", postBody);
            bool.TryParse(postBody, out bool success);
            return success;
        }

        public async Task<int> AddDimension(Dimension dimension)
        {
            string postBody = dimension.SerializeToJson();
            postBody = await PutResource($"/Dimensions", postBody);
            if(int.TryParse(postBody, out int dimensionId))
                return dimensionId;
            return 0;
        }

        public async Task<bool> DeleteDimension(Dimension dimension)
        {
            // Same soft delete as for metadata. The Status change stays on the passed object.
            dimension.Status = RalviraStatus.Inactive;
            string postBody = dimension.SerializeToJson();
            postBody = await PutResource($"/Dimensions", postBody);
            bool.TryParse(postBody, out bool success);
            return success;
        }
        #endregion


        #region API Support Methods

        /// <summary>
        /// Gets a resource from a 3rd party API (really just a specification of the current API base).
        /// </summary>
        /// <param name="resourceUrl">An API URL for the requested resource of the derived API.  This is either absolute (starting with
        /// a forward-slash) or relative to the base URL as specified in configuration.</param>
        /// <param name="isProtectedResource">When true, authentication is required to access the referenced resource.  This is
        /// normally true but is optional for operations that are allowed to customers as public information, for instance.</param>
        /// <returns></returns>
        protected virtual async Task<string> GetResource(string resourceUrl, bool isProtectedResource = true)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(resourceUrl))
                {
                    throw new ArgumentException("The URL of the resource being requested cannot be null or empty.", "resourceUrl");
                }

                // MAKE SURE THE RESOURCE URL STARTS WITH A FORWARD-SLASH
                resourceUrl = (resourceUrl.StartsWith("/") ? "" : "/") + resourceUrl;

                // START A NEW REQUEST AND ADD THE OUTBOUND DATA
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, ApiSettings.BaseApiServiceUrl + resourceUrl);

                // NOW EXECUTE THE REQUEST AND GET THE RESPONSE AS A STRING
                return await ProcessResponse(request);
            }
            catch (Exception exception)
            {
                // Rethrowing this way resets the stack trace to this method, which changes what
                // ExtractMethodNameFromStackTrace sees.
                throw exception;
            }
        }

        protected virtual async Task<string> PostResource(string resourceUrl, string postData, bool isProtectedResource = true)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(resourceUrl))
                {
                    throw new ArgumentException("The URL of the resource being requested cannot be null or empty.", "resourceUrl");
                }

                // MAKE SURE THE RESOURCE URL STARTS WITH A FORWARD-SLASH
                resourceUrl = (resourceUrl.StartsWith("/") ? "" : "/") + resourceUrl;

                // START A NEW REQUEST AND ADD THE OUTBOUND DATA
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, ApiSettings.BaseApiServiceUrl + resourceUrl);
                // A null postData makes StringContent throw, unlike PutResource, which allows a
                // null body.
                request.Content = new StringContent(postData, Encoding.UTF8, "application/json");

                // NOW EXECUTE THE REQUEST AND GET THE RESPONSE AS A STRING
                return await ProcessResponse(request);
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        protected virtual async Task<string> PutResource(string resourceUrl, string postData, bool isProtectedResource = true)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(resourceUrl))
                {
                    throw new ArgumentException("The URL of the resource being requested cannot be null or empty.", "resourceUrl");
                }

                // MAKE SURE THE RESOURCE URL STARTS WITH A FORWARD-SLASH
                resourceUrl = (resourceUrl.StartsWith("/") ? "" : "/") + resourceUrl;

                // START A NEW REQUEST AND ADD THE OUTBOUND DATA
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, ApiSettings.BaseApiServiceUrl + resourceUrl);
                if (postData != null)
                    request.Content = new StringContent(postData, Encoding.UTF8, "application/json");

                // NOW EXECUTE THE REQUEST AND GET THE RESPONSE AS A STRING
                return await ProcessResponse(request);
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        protected virtual async Task<string> DeleteResource(string resourceUrl, bool isProtectedResource = true)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(resourceUrl))
                {
                    throw new ArgumentException("The URL of the resource being requested cannot be null or empty.", "resourceUrl");
                }

                // MAKE SURE THE RESOURCE URL STARTS WITH A FORWARD-SLASH
                resourceUrl = (resourceUrl.StartsWith("/") ? "" : "/") + resourceUrl;

                // START A NEW REQUEST AND ADD THE OUTBOUND DATA
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, ApiSettings.BaseApiServiceUrl + resourceUrl);

                // NOW EXECUTE THE REQUEST AND GET THE RESPONSE AS A STRING
                return await ProcessResponse(request);
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Credentials are added per request, not to the shared client, so changed ApiSettings take
        /// effect on the next call.
        /// </summary>
        private async Task<string> ProcessResponse(HttpRequestMessage request)
        {
            // ADD AUTHENTICATION TO THE REQUEST
            request.Headers.Add("x-api-key", ApiSettings.ApiKey);
            request.Headers.Add("x-api-password", ApiSettings.SecretKey);

            // SEND THE REQUEST AND WAIT FOR THE RESULT
            HttpResponseMessage result = await _httpClient.SendAsync(request);

            // IF THE CALL IS NOT SUCCESSFUL, CRASH!
            if (!result.IsSuccessStatusCode)
            {
                // This check comes after IsSuccessStatusCode was already read, so a null result
                // has thrown before reaching it.
                if (result == null) throw new Exception("Response is null.");
                if (result.Content == null) throw new Exception("Response content is null.");
                
                // Blocking with .Result inside an async method can deadlock when awaited on a UI
                // synchronization context.
                string responseBody = result.Content.ReadAsStringAsync().Result;
                if (result.Content.Headers.ContentType != null && 
                    result.Content.Headers.ContentType.MediaType == "text/html")
                {
                    // HTML error pages are dropped so the exception message holds only the reason
                    // phrase and any plain-text or JSON detail.
                    responseBody = "";//Remove html error page.
                }

                throw new Exception($"{result.ReasonPhrase}: {responseBody}");
            }

            // FINALLY, RETURN THE SUCCESSFUL RESULT
            return result.Content.ReadAsStringAsync().Result;
        }

        #endregion

        #region FORMAT SUPPORT METHODS

        protected virtual Exception HandleException(Exception exception)
        {
            return exception;
        }

        /// <summary>
        /// ISO 8601 dates keep the format the same for every request body, matching
        /// DataObject.SerializeToJson.
        /// </summary>
        private string SerializeToJson(object value)
        {
            var jsonSerializerSettings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat };
            return JsonConvert.SerializeObject(value, jsonSerializerSettings);
        }

        private IDataObject DeserializeFromJson(string rawData)
        {
            // Untyped deserialization yields JObject or JArray, which do not implement
            // IDataObject, so the cast throws for JSON objects.
            return (IDataObject)JsonConvert.DeserializeObject(rawData);
        }

        private T DeserializeFromJson<T>(string rawData)
        {
            return JsonConvert.DeserializeObject<T>(rawData);
        }

        #endregion
    }

    #region EXCEPTIONS

    public class RalviraException : Exception
    {
        public RalviraException() { }
        public RalviraException(string message) : base(message) { }
        public RalviraException(string message, Exception inner) : base(message, inner) { }
        protected RalviraException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    #endregion
}
