/*
 * Hosts the developer console window. Its view model is built from the given service context only
 * after the window has loaded, and is disposed and dropped when the window closes. Each button
 * handler switches the console to one view by setting the view model's Mode.
 */
using System.Windows;
using SelreRia.ViewModels;

namespace SelreRia.Views
{
	/// <summary>
	/// Interaction logic for DevConsole.xaml
	/// </summary>
	public partial class DevConsole : Window
	{
		private DevConsoleVm _vm;

		public DevConsole(ServiceContext serviceContext)
		{
			InitializeComponent();
			Loaded += (sender, args) =>
			{
				// Because the view model is created here, every mode handler below depends on
				// Loaded having run first. Until then _vm is null.
				_vm = new DevConsoleVm(serviceContext);
				this.DataContext = _vm;
			};
			Closed += (sender, args) =>
			{
				// The view model is disposed along with the window and the field is cleared, so
				// the closed window keeps no reference to it.
				_vm.Dispose();
				_vm = null;
			};
		}

		private void OnAppInfo(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.AppInfo;
		}

		private void OnEvents(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.Events;
		}

		private void OnLogs(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.Logs;
		}

		private void OnSyncs(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.SyncHistory;
		}

		private void OnDatabase(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.Database;
		}

		private void OnAssistant(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.VelririxAssistant;
		}

		private void OnLiveUpdates(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.LiveUpdates;
		}

		private void OnReplicate(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.Replicate;
		}

		private void OnTest(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.Tests;
		}

		private void OnFormulas(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.Formulas;
		}

		private void OnSalesflow(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.Salesflow;
		}

		private void OnSkipValidation(object sender, RoutedEventArgs e)
		{
			_vm.Mode = DevConsoleVm.ModeOptions.SkipValidation;
		}
	}
}
