using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Web;
using SelreRia.Models;
using SelreRia.Utilities;
using Shared;
using Support;

namespace SelreRia.ViewModels
{
    /// <summary>
    /// The login page: the auth portal's page for the login domain and flow version, and the code it hands back
    /// exchanged for the user's tokens. A first login goes on to the initial sync; signing in again for the stored user
    /// keeps that user and returns to LoggedIn.
    /// </summary>
    public class SalesforceLoginVm : VmBase
    {
        private const string LoginPage = "https://auth-portal.example/auth/login";

        private readonly Logger _logger;
        private readonly bool _reAuthorize;
        private IDisposable _authCallbackObserver;

        /// <summary>
        /// Creates the login page's view model.
        /// </summary>
        /// <param name="reAuthorize">True to sign the stored user in again; false for a first login.</param>
        public SalesforceLoginVm(bool reAuthorize)
        {
            _logger = Logger.Create<SalesforceLoginVm>(this);
            _reAuthorize = reAuthorize;

            var svc = ServiceContext.Instance;
            Domain = svc.Domain;
            AuthVersion = svc.AuthVersion;

            // The domain parameter is added only when a domain is set. For example, with no domain
            // and version 2 the URL ends in "&version=2", and the portal uses its default domain.
            var url = $"{LoginPage}?redirect_uri={HttpUtility.UrlEncode(AppConstants.VelririxAuthRedirectUri)}&version={AuthVersion}";
            if (!string.IsNullOrEmpty(Domain))
            {
                url += $"&domain={HttpUtility.UrlEncode(Domain)}";
            }

            Url = url;
            // A sign-in callback that another instance hands over arrives through the event bus.
            // The subscription is dropped in OnAppEvent once the first callback arrives.
            _authCallbackObserver = svc.EventBus.Subscribe(Observer.Create<AppEventData>(OnAppEvent));
        }

        /// <summary>
        /// Raised once with the sign-in callback that a second instance handed over through the bridge (api/ext/auth)
        /// while this page is shown: the access code, the error code and the error description.
        /// </summary>
        public event Action<string, string, string> AuthCallback;

        /// <summary>
        /// The login domain the page signs in to, or null for the default one.
        /// </summary>
        public string Domain { get; }

        /// <summary>
        /// The version of the login flow.
        /// </summary>
        public int AuthVersion { get; }

        /// <summary>
        /// The login page the view opens.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// Exchanges the login page's code for the user's tokens, then goes on with them.
        /// </summary>
        /// <param name="code">The code of velririx://auth/callback.</param>
        public async Task Authenticate(string code)
        {
            _logger.Info("Exchanging the authorization code", nameof(Authenticate));
            var tokens = await new OAuth().ExchangeCode(code, Domain, AuthVersion);

            var svc = ServiceContext.Instance;
            // A first login goes to the initial sync with the new tokens. So does a re-auth when
            // no stored user remains.
            if (!_reAuthorize || svc.User == null)
            {
                svc.AppViewModel.ContentVm = new InitialSyncVm(tokens);
                return;
            }

            var authInfo = svc.User.AuthInfo;
            // The old tokens are copied before Set overwrites them, so they can be put back if the
            // check below finds another user.
            var previous = new UserContext.AuthContext
            {
                AccessToken = authInfo.AccessToken,
                RefreshToken = authInfo.RefreshToken,
                TokenExpiry = authInfo.TokenExpiry,
            };
            authInfo.Set(tokens.AccessToken, tokens.RefreshToken, tokens.Expiry);
            // The web factory has to carry the new tokens before Me() runs, or the check would go
            // out under the expired session.
            svc.WebFactory.AuthContext = authInfo;

            var me = await new VelririxServer().Me();
            if (!string.Equals(me.UUID, svc.User.Info.UserId, StringComparison.OrdinalIgnoreCase))
            {
                // Another user signed in: the stored user's data isn't theirs.
                _logger.Info("Signed in again as another user: logging out", nameof(Authenticate));
                // The other user's tokens are not left on the stored user's auth info when logging
                // out.
                authInfo.AccessToken = previous.AccessToken;
                authInfo.RefreshToken = previous.RefreshToken;
                authInfo.TokenExpiry = previous.TokenExpiry;
                svc.Logout(false);
                return;
            }

            svc.User.SaveAuth();
            // A page without its own domain keeps the stored user's domain.
            svc.User.SaveDomain(Domain ?? svc.User.Domain);
            _logger.Info("Signed in again", nameof(Authenticate));
            svc.StateManager.Fire(StateManager.Triggers.AppInitializedWithUser);
        }

        private void OnAppEvent(AppEventData e)
        {
            if (!(e is AppAuthCallbackEventData callback))
            {
                return;
            }

            // The subscription is disposed on the first callback, so AuthCallback is raised at
            // most once per page.
            _authCallbackObserver?.Dispose();
            _authCallbackObserver = null;
            // Only the page currently shown passes the callback on. A page that has been replaced
            // drops it.
            if (ServiceContext.Instance.AppViewModel.ContentVm == this)
            {
                AuthCallback?.Invoke((string)callback.Data?["accessCode"], (string)callback.Data?["errorCode"], (string)callback.Data?["errorDescription"]);
            }
        }
    }
}
