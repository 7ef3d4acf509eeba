/*
 * Builds a logout URL that carries the token and the redirect address, and on completion swaps the
 * main content to the given next view.
 */
using System;

namespace SelreRia.ViewModels
{
    public class LogoutVm : VmBase
    {
        private VmBase _nextView;

        public string Url { get; }

        public Uri RedirectUri { get; }

        public LogoutVm(string token, VmBase nextView)
        {
            _nextView = nextView;
            RedirectUri = new Uri($"https://www.vendor.example");
            Url = $"https://auth.vendor.example/oauth/logout?token={token}&post_logout_redirect_uri={RedirectUri.AbsoluteUri}";
        }

        public void OnComplete()
        {
            if (_nextView != null)
            {
                ServiceContext.Instance.AppViewModel.ContentVm = _nextView;
                // Cleared after use, so later calls to OnComplete do nothing.
                _nextView = null;
            }
        }
    }
}
