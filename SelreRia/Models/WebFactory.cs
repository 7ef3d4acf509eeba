/*
 * Builds and caches one HttpClient per target (auth, API, assistant, generic), each set up with
 * its base address and default headers. Setting User or AuthContext rebuilds all four clients with
 * the current access token, or disposes them all when auth is cleared. GetClient creates any
 * missing client on demand. Time zone values are read once, at construction.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using SelreRia.Utilities;

namespace SelreRia.Models {
    public class WebFactory {
        public static class Headers {
            // ReSharper disable MemberHidesStaticFromOuterClass
            public const string Accept = "Accept";
            public const string Authorization = "Authorization";
            public const string AppVersion = "X-SYRIVEX-VERSION";
            public const string Agent = "X-VELRIRIX-AGENT";
            public const string TimeZone = "VELRIRIX-TIME-ZONE";
            public const string GmtOffset = "VELRIRIX-GMT-OFFSET";
            public const string UserId = "VELRIRIX-USER-ID";
            public const string DbVersion = "X-VELRIRIX-DB-DATA-VERSION";
            public const string BackgroundSync = "VELRIRIX_BACKGROUND_SYNC";
            // ReSharper restore MemberHidesStaticFromOuterClass
        }

        public enum Target {
            Auth,
            Api,
            Assistant,
            Generic
        }

        private const string AcceptedFormat = "application/json";
        private const string AuthenticationPolicy = "Bearer";

        private readonly string _daylightName;
        /// <summary>
        /// Base offset in seconds, without daylight saving; for example, UTC+05:30 gives 19800.
        /// </summary>
        private readonly double _gmtOffset;
        private readonly Dictionary<Target, HttpClient> _clients;
        private UserContext _user;
        private UserContext.AuthContext _authContext;

        public WebFactory() {
            var timeZoneInfo = TimeZoneInfo.Local;

            // The daylight name is captured whether or not daylight saving is currently in effect.
            _daylightName = timeZoneInfo.DaylightName;
            _gmtOffset = timeZoneInfo.BaseUtcOffset.TotalSeconds;

            _clients = new Dictionary<Target, HttpClient>();
        }

        public UserContext User {
            get => _user;
            set {
                _user = value;
                // Setting User also resets AuthContext, so a null user or a user without AuthInfo
                // disposes all clients.
                AuthContext = User?.AuthInfo;
            }
        }

        public UserContext.AuthContext AuthContext {
            get => _authContext;
            set {
                _authContext = value;
                // Any assignment, even of the same context, disposes and rebuilds all four
                // clients, because Create calls Clean first.
                if (_authContext != null) {
                    _clients[Target.Api] = Create(Target.Api);
                    _clients[Target.Assistant] = Create(Target.Assistant);
                    _clients[Target.Generic] = Create(Target.Generic);
                    _clients[Target.Auth] = Create(Target.Auth);
                }
                else {
                    Clean(Target.Api);
                    Clean(Target.Assistant);
                    Clean(Target.Generic);
                    Clean(Target.Auth);
                }
            }
        }

        public HttpClient GetClient(Target target) {
            // A null entry counts as missing. Api and Assistant clients can only be built while an
            // AuthContext is set, since InterfaceApi reads its access token.
            if (_clients.TryGetValue(target, out var client) && client != null) {
                return client;
            }

            client        = Create(target);
            _clients[target] = client;

            return client;
        }

        private HttpClient Create(Target target) {
            Clean(target);
            switch (target) {
                case Target.Auth:
                    return InterfaceAuth(new HttpClient());
                case Target.Api:
                    return InterfaceApi(new HttpClient());
                case Target.Assistant:
                    return InterfaceAssistant(new HttpClient());
                default:
                    return new HttpClient();
            }
        }

        private void Clean(Target target) {
            // Disposes any existing client for the target and removes its entry; an absent target
            // only goes through the removal.
            if (_clients.TryGetValue(target, out var svc)) {
                svc?.Dispose();
            }

            _clients[target] = null;
            _clients.Remove(target);
        }

        private HttpClient InterfaceApi(HttpClient client) {
            client.BaseAddress = new Uri("https://api.backend.example");
            client.DefaultRequestHeaders.Add(Headers.Accept, AcceptedFormat);
            // The token is decrypted once and fixed in the default headers. A new token therefore
            // needs a rebuilt client, which the AuthContext setter provides.
            client.DefaultRequestHeaders.Add(Headers.Authorization, AuthenticationPolicy + " " + _authContext.Decrypted().AccessToken);
            client.DefaultRequestHeaders.Add(Headers.AppVersion, "1059");
            client.DefaultRequestHeaders.Add(Headers.Agent, "windows");
            client.DefaultRequestHeaders.Add(Headers.TimeZone, _daylightName);
            client.DefaultRequestHeaders.Add(Headers.GmtOffset, _gmtOffset.GetInvariantString());
            // The user id and DbVersion headers are added only when User is set. An AuthContext
            // assigned directly, with no User, leaves them out.
            if (User != null) {
                client.DefaultRequestHeaders.Add(Headers.UserId, User.Info.UserId);
                client.DefaultRequestHeaders.Add(Headers.DbVersion, User.DbVersion.GetInvariantString());
            }

            return client;
        }

        private HttpClient InterfaceAssistant(HttpClient client) {
            // Carries the same headers as the API client; only the base address differs.
            client = InterfaceApi(client);
            client.BaseAddress = new Uri("https://assistant.backend.example");

            return client;
        }

        private HttpClient InterfaceAuth(HttpClient client) {
            client.BaseAddress = new Uri("https://auth.backend.example");
            // The auth client sends only Accept, with no Authorization header.
            client.DefaultRequestHeaders.Add(Headers.Accept, AcceptedFormat);

            return client;
        }
    }
}
