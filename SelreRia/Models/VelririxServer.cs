/*
 * Talks to the backend REST API and holds response types for the user profile, remote user search,
 * database download location, checksum, and sources. It also defines exceptions for resync and
 * re-login. Every API call except the health check and the database download goes through
 * WrapCall. WrapCall sends the request through the shared WebFactory client and returns successful
 * responses. On 401 it acts by error code: it fires re-auth, logs out, or refreshes the OAuth
 * token and retries once. Other failures become typed exceptions. Callers then deserialize the
 * body string with Json.NET.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Models;
using SelreRia.Utilities;

namespace SelreRia.Models {
    public class MeResponse {
        [JsonProperty("app_version")]
        public string AppVersion { get; set; }

        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("username")]
        public string Username { get; set;  }

        [JsonProperty("current_onboarding_state")]
        public string CurrentOnboardingState { get; set; }

        [JsonProperty("all_emails")]
        public string[] AllEmails { get; set; }

        public MeResponse Sanitize() {
            // Username must not be null, since Regex.IsMatch throws on null. The match drops a
            // trailing dot followed by eight or more digits: "jane.doe.12345678" becomes
            // "jane.doe", while "jane.doe.123" is kept.
            if (Regex.IsMatch(Username, @"\.\d{8,}$")) {
                Username = Username.Substring(0, Username.LastIndexOf('.'));
            }

            return this;
        }

        public bool IsDbReady => CurrentOnboardingState == "initial_db_finished";
    }

    public class RemoteSearchResponse {
        public class UserData {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("remote_id")]
            public string RemoteId { get; set; }

            [JsonProperty("source_id")]
            public string SourceId { get; set; }

            [JsonProperty("data")]
            public UserDetails Details { get; set; }
        }

        public class UserDetails {
            public string Username { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
        }

        [JsonProperty("User")]
        public UserData[] User { get; set; }
    }

    public class DbUriResponse {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("headers")]
        public Dictionary<string, string> Headers { get; set; }
    }

    public class DbMd5Response {
        [JsonProperty("md5")]
        public string Md5 { get; set; }
    }

    public class SourcesResponse {
        public class SourceSettings {
            /// <summary>
            /// Nullable, so a missing key leaves it null rather than false.
            /// </summary>
            [JsonProperty("Event.activity_sharing")]
            public bool? EventActivitySharing { get; set; }
        }

        [JsonProperty("last_updated")]
        public string LastUpdated { get; set; }

        [JsonProperty("sources")]
        public List<Source> Sources { get; set; }

        /// <summary>
        /// Returns the first source for which IsSalesforce or IsEvleVex holds, or null when Sources
        /// is null or nothing matches.
        /// </summary>
        public Source GetCrmSource() {
            return Sources?.FirstOrDefault(x => x.IsSalesforce() || x.IsEvleVex());
        }
    }

    public class RequiresReSyncException : System.Exception {
        public RequiresReSyncException() : base("DB Version Mismatch. Requires Re-sync") { }

        public RequiresReSyncException(string msg) : base(msg) { }
    }

    public class TokenExpiredException : System.Exception {
        /// <summary>
        /// Logout tells WrapCall whether to log the user out or only fire the ReAuth trigger.
        /// </summary>
        public TokenExpiredException(bool logout) : base("Requires Re-Login") {
            Logout = logout;
        }

        public bool Logout { get; }
    }

    public class BadRequestException : HttpRequestException {
        public string ResponseData { get; set; }
    }

    public class VelririxServer {
        internal readonly Logger _logger;

        public VelririxServer() {
            _logger = Logger.Create<VelririxServer>(this);
        }

        public bool Online() {
            using (var wc = new WebClient()) {
                try {
                    // WebClient reports non-success statuses and connection failures as
                    // WebException, and both map to false. Other exception types propagate.
                    using (wc.OpenRead("https://api.backend.example/p/health_check")) {
                        return true;
                    }
                }
                catch (WebException) {
                    return false;
                }
            }
        }

        public async Task<MeResponse> Me() {
            var response = await WrapCall(async () => {
                var client = GetClient();
                var req = new HttpRequestMessage(HttpMethod.Get, "/v1/me");
                // When the related window is minimized or closed, the request is marked as a
                // background sync.
                if (RelatedWindowCollector.IsVelririxWindowMinimizedOrClosed()) {
                    req.Headers.Add(WebFactory.Headers.BackgroundSync, "true");
                }

                return await client.SendAsync(req);
            });
            var data = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<MeResponse>(data).Sanitize();
        }

        public async Task<RemoteSearchResponse.UserData> UserDetails(string username) {
            var response = await WrapCall(async () => await GetClient().PostAsync("/v1/search_remote", new StringContent(JsonConvert.SerializeObject(new {
                types = new[] { "User" },
                query = username
            }))));
            var data = await response.Content.ReadAsStringAsync();
            var searchResp = JsonConvert.DeserializeObject<RemoteSearchResponse>(data);
            // Needs an exact username match: First throws InvalidOperationException when no
            // returned user matches, and ArgumentNullException when User is null.
            return searchResp.User.First(x => x.Details.Username == username);
        }

        public async Task<DbUriResponse> FetchDatabaseUri() {
            var response = await WrapCall(async () => await GetClient().GetAsync("/v1/sqlite_db"));
            var data = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<DbUriResponse>(data);
        }

        public async Task<DbMd5Response> FetchDatabaseMd5() {
            var response = await WrapCall(async () => await GetClient().GetAsync("/v1/sqlite_db/md5"));
            var data = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<DbMd5Response>(data);
        }

        public async Task DownloadDatabase(DbUriResponse dbUriData, string location) {
            try {
                // Uses the Generic client, which has no base address or default headers. The URL
                // is absolute and its headers come from the server's response. They are added
                // without validation, so values that the typed header parsers would reject still
                // pass.
                var client = ServiceContext.Instance.WebFactory.GetClient(WebFactory.Target.Generic);
                using (var newRequest = new HttpRequestMessage(HttpMethod.Get, dbUriData.Url)) {
                    foreach (var h in dbUriData.Headers) {
                        newRequest.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }

                    using (var response = await client.SendAsync(newRequest)) {
                        // A non-success status throws before File.Create, so the file at location
                        // is only created or truncated after a successful response.
                        response.EnsureSuccessStatusCode();

                        using (var stream = await response.Content.ReadAsStreamAsync()) {
                            using (var writer = System.IO.File.Create(location)) {
                                await stream.CopyToAsync(writer);
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                _logger.Error("Error in downloading DB", e, nameof(DownloadDatabase));
                // The error is logged, then rethrown with "throw;" so the original stack trace is
                // kept.
                throw;
            }
        }

        public async Task<SourcesResponse> GetSources(string lastUpdated = null) {
            // With no lastUpdated the full list is requested; otherwise the value is appended
            // unencoded as the last_updated query parameter.
            var response = await WrapCall(async () => await GetClient().GetAsync(string.IsNullOrEmpty(lastUpdated) ? "/v1/sources" : $"/v1/sources?last_updated={lastUpdated}"));
            var data = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<SourcesResponse>(data);
        }

        public async Task<SourcesResponse> PostSource(DeviceInfo deviceInfo) {
            var sourceJson = deviceInfo.ToJson();
            // StringContent(string) defaults to text/plain with UTF-8, so the JSON is not labeled
            // as application/json here.
            var response = await WrapCall(async () => await GetClient().PostAsync("/v1/sources", new StringContent(sourceJson)));
            var data = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<SourcesResponse>(data);
        }

        public async Task InformSourcesAdded() {
            var response = await WrapCall(async () => await GetClient().PostAsync("/v1/sources_added", null));
            // The body is read and discarded; WrapCall has already thrown on any failure.
            await response.Content.ReadAsStringAsync();
        }

        public async Task<string> GetCustomizations() {
            var response = await WrapCall(async () => await GetClient().GetAsync("/v1/customizations"));
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// The clients are owned and cached by WebFactory, so callers must not dispose them.
        /// </summary>
        protected HttpClient GetClient(WebFactory.Target target = WebFactory.Target.Api) => ServiceContext.Instance.WebFactory.GetClient(target);

        /// <summary>
        /// Takes a delegate rather than a request because an HttpRequestMessage cannot be sent
        /// twice, and each call builds a fresh one. GetClient also runs inside the delegate, so a
        /// retry after a token refresh picks up the rebuilt client and its new bearer header.
        /// </summary>
        protected async Task<HttpResponseMessage> WrapCall(Func<Task<HttpResponseMessage>> call) {
            var response = await call();
            if (response.IsSuccessStatusCode) {
                return response;
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized) {
                // Expects a JSON body on 401; err is null when error_code is absent, and that case
                // takes the default branch.
                var err = JObject.Parse(await response.Content.ReadAsStringAsync())["error_code"];
                switch (err?.ToString()) {
                    // After ReAuth or Logout the switch breaks without retrying. The response is
                    // still 401, so the checks below end in EnsureSuccessStatusCode throwing.
                    case "709": // authorization expiry
                        ServiceContext.Instance.StateManager.Fire(StateManager.Triggers.ReAuth);
                        break;
                    case "704": // invalid token
                    case "710": // logged in from other device
                        ServiceContext.Instance.Logout(false);
                        break;
                    default:
                        var info = ServiceContext.Instance;
                        var user = info.User;
                        if (user?.AuthInfo != null) {
                            try {
                                // Any other 401 code tries to refresh the token with the stored
                                // refresh token and the user's domain.
                                var decrypted    = user.AuthInfo.Decrypted();
                                var oAuth        = new OAuth();
                                AuthToken newAuthToken = await oAuth.RefreshToken(decrypted.RefreshToken, user.Domain);
                                // The new tokens are stored and persisted. Assigning AuthContext
                                // makes WebFactory dispose and rebuild every client with the new
                                // access token.
                                user.AuthInfo.Set(newAuthToken.AccessToken, newAuthToken.RefreshToken, newAuthToken.Expiry);
                                user.SaveAuth();
                                info.WebFactory.AuthContext = user.AuthInfo;
                            }
                            catch (TokenExpiredException e) {
                                // The exception decides between logout and re-auth, and is then
                                // rethrown so the caller sees it.
                                if (e.Logout) {
                                    info.Logout(false);
                                }
                                else {
                                    info.StateManager.Fire(StateManager.Triggers.ReAuth);
                                }

                                throw;
                            }
                        }
                        else {
                            // With no stored auth, the 401 throws HttpRequestException here and no
                            // retry happens.
                            response.EnsureSuccessStatusCode();
                        }

                        // The call is retried exactly once. A second failure falls through to the
                        // status checks below, which use the retry's response.
                        response = await call();
                        if (response.IsSuccessStatusCode) {
                            return response;
                        }

                        break;
                }
            }

            if (response.StatusCode == HttpStatusCode.PreconditionFailed) {
                // A 412 status means the local database version no longer matches the server's.
                throw new RequiresReSyncException(); // db mismatch
            }

            if (response.StatusCode == HttpStatusCode.BadRequest) {
                var data = await response.Content.ReadAsStringAsync();
                // The 400 body is kept on the exception for the caller to inspect.
                throw new BadRequestException() {
                    ResponseData = data
                };
            }

            // Every success has already returned, so this always throws HttpRequestException and
            // callers never receive null.
            response.EnsureSuccessStatusCode();

            return null;
        }

    }
}
