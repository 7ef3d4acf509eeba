using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using SelreRia.Models;
using SelreRia.Utilities;

namespace SelreRia.ViewModels
{
    /// <summary>
    /// Checks the stored user on entering LoggedIn: the tokens are there (refreshed when they have expired) and the
    /// server still knows the user, then fires RequiresOnBoarding when content is missing or OnBoarded when it is all
    /// there. A user without tokens, or whose session the server ended, is logged out; an expired session
    /// re-authorizes.
    /// </summary>
    public class ValidateUserVm : VmBase
    {
        private readonly Logger _logger;
        private readonly bool _justLoggedIn;

        /// <summary>
        /// Starts checking the stored user.
        /// </summary>
        /// <param name="justLoggedIn">True when the user came through NoUser (a login this run): the initial sync has
        /// just checked the user with the server.</param>
        public ValidateUserVm(bool justLoggedIn)
        {
            _logger = Logger.Create<ValidateUserVm>(this);
            _justLoggedIn = justLoggedIn;
            // Validate is queued on the dispatcher, so it runs after the constructor returns. No
            // state trigger fires while this view model is still being built.
            ServiceContext.Instance.Dispatcher.InvokeAsync(Validate);
        }

        private async Task Validate()
        {
            var svc = ServiceContext.Instance;
            var user = svc.User;
            var tokens = user?.AuthInfo?.Decrypted();
            // Only a refresh token can renew an expired access token. Without one, the user can't
            // be kept.
            if (tokens == null || string.IsNullOrEmpty(tokens.RefreshToken))
            {
                _logger.Info("The stored user has no tokens: logging out", nameof(Validate));
                svc.Logout(false);
                return;
            }

            try
            {
                // Converting to UTC makes the comparison independent of how the expiry was stored.
                // An expiry exactly equal to now counts as expired.
                if (tokens.TokenExpiry.ToUniversalTime() <= DateTime.UtcNow)
                {
                    _logger.Info("The access token expired: refreshing it", nameof(Validate));
                    var newTokens = await new OAuth().RefreshToken(tokens.RefreshToken, user.Domain);
                    user.AuthInfo.Set(newTokens.AccessToken, newTokens.RefreshToken, newTokens.Expiry);
                    // The refreshed tokens are saved and given to the web factory before Me(), so
                    // the check runs with them.
                    user.SaveAuth();
                    svc.WebFactory.AuthContext = user.AuthInfo;
                }

                // After a login this run, the initial sync has already checked the user, so the
                // extra call is skipped.
                if (!_justLoggedIn)
                {
                    // The server's answers to an ended session (re-auth, logout) are VelririxServer's.
                    await new VelririxServer().Me();
                }
            }
            catch (TokenExpiredException e)
            {
                _logger.Info($"The session ended (logout: {e.Logout})", nameof(Validate));
                // Acts only while still in LoggedIn. Another trigger may have moved the state
                // while the call was running.
                if (svc.StateManager.CurrentState == StateManager.State.LoggedIn)
                {
                    if (e.Logout)
                    {
                        svc.Logout(false);
                    }
                    else
                    {
                        svc.StateManager.Fire(StateManager.Triggers.ReAuth);
                    }
                }

                return;
            }
            catch (Exception e)
            {
                // Offline or the server failing: the stored content is enough to go on.
                _logger.Info($"The server could not check the user ({e.Message}); going on with the stored content", nameof(Validate));
            }

            // A re-auth or logout that the server's answer fired runs first.
            await svc.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Background);
            // Anything other than LoggedIn means a re-auth or logout has taken over, so no
            // on-boarding trigger is fired.
            if (svc.StateManager.CurrentState != StateManager.State.LoggedIn)
            {
                return;
            }

            if (user.PendingOnBoardings.Any())
            {
                _logger.Info("The user needs on-boarding", nameof(Validate));
                svc.StateManager.Fire(StateManager.Triggers.RequiresOnBoarding);
            }
            else
            {
                _logger.Info("The user is on-boarded", nameof(Validate));
                svc.StateManager.Fire(StateManager.Triggers.OnBoarded);
            }
        }
    }
}
