/*
 * Logs out by loading the view model's logout URL in an embedded WebBrowser and waiting on a
 * background task for navigation to reach the redirect URI. The Navigated handler sets a flag and
 * a ManualResetEvent when it sees the redirect. The task waits up to ten seconds, logs if the flag
 * stayed unset, and then runs OnComplete on the UI thread either way.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using SelreRia.Utilities;
using SelreRia.ViewModels;

namespace SelreRia.Views
{
	/// <summary>
	/// Interaction logic for Logout.xaml
	/// </summary>
	public partial class Logout : UserControl
	{
		private readonly ManualResetEvent _taskEvent = new ManualResetEvent(false);
		private readonly Logger _logger;
		private bool _cleared;

		public Logout()
		{
			InitializeComponent();
			_logger = Logger.Create(this);
			webView.Navigate("about:blank");

			Loaded += async (sender, args) =>
			{
				if (!(this.DataContext is LogoutVm vm)) return;
				_cleared = false;
				_taskEvent.Reset();

				// The wait runs off the UI thread so that it cannot block the navigation events
				// that end it. The one-second delay comes before navigating.
				Task.Run(async () =>
				{
					await Task.Delay(1000);
					string logoutUri = vm.Url;

					Dispatcher.InvokeAsync(async () =>
					{
						_logger.Debug("About to clear cookies");
						webView.Navigate(logoutUri);
					});
	
					_taskEvent.WaitOne(10000);
					if (!_cleared)
					{
						_logger.Debug("Logout web-action didn't complete ⚠️");
					}
					Dispatcher.Invoke(vm.OnComplete);
					_taskEvent.Reset();
					vm = null;
				});
			};
		}

		private void OnWebViewNavigating(object sender, NavigatingCancelEventArgs e)
		{
			HideScriptErrors();
		}

		private void OnNavigated(object sender, NavigationEventArgs e)
		{
			// Only host, path and query are compared, ignoring case, so differences in scheme,
			// port or fragment still count as reaching the redirect.
			if (this.DataContext is LogoutVm logoutVm &&
				Uri.Compare(
					e.Uri,
					logoutVm.RedirectUri,
					UriComponents.Host | UriComponents.Path | UriComponents.Query,
					UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0)
			{

				_cleared = true;
				_logger.Debug("Logout complete detected");
				_taskEvent.Set();
			}
		}

		/// <summary>
		/// Uses reflection to reach the control's underlying browser object and sets its Silent
		/// property to suppress script error dialogs. If that object does not exist yet, it retries
		/// when the control loads.
		/// </summary>
		private void HideScriptErrors()
		{
			const string DynamicFieldName = "_axIWebBrowser2";

			const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
			FieldInfo dynamicField = typeof(WebBrowser).GetField(DynamicFieldName, flags);

			if (null == dynamicField)
			{
				return;
			}

			object dynamicValue = dynamicField.GetValue(webView);

			if (null == dynamicValue)
			{
				webView.Loaded += (o, s) => HideScriptErrors();
				return;
			}

			object[] parameters = { true };

			const BindingFlags key = BindingFlags.SetProperty;
			dynamicValue.GetType().InvokeMember("Silent", key, null, dynamicValue, parameters, CultureInfo.InvariantCulture);
		}
	}
}
