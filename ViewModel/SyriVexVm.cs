/*
 * Root view model. Its constructor first points the static data and metadata API singletons at the
 * service interactions' providers. It then builds the view model stack, the BedRock view model,
 * navigation and a settings command. Finally it pushes BedRock onto the stack and raises a
 * navigation event to the sales target. Dispose releases only BedRock.
 */
using System;
using System.Windows.Input;
using Shared;

namespace ViewModel
{
	public class SyriVexVm : ServiceAwareVm, IDisposable
	{
		private ICommand _cmdSettings;
		private AppNavVm _navigation;
		private VmStack _vmStack;
		private BedRockVm _bedRock;
		
		public AppNavVm Navigation
		{
			get => _navigation;
			set
			{
				// Reassigning the same instance raises no notification.
				if (Equals(value, _navigation)) return;
				_navigation = value;
				OnPropertyChanged();
			}
		}

		public ICommand CmdSettings
		{
			get => _cmdSettings;
			set
			{
				if (Equals(value, _cmdSettings)) return;
				_cmdSettings = value;
				OnPropertyChanged();
			}
		}

		public VmStack VmStack
		{
			get => _vmStack;
			set
			{
				if (Equals(value, _vmStack)) return;
				_vmStack = value;
				OnPropertyChanged();
			}
		}
		
		public BedRockVm BedRock
		{
			get => _bedRock;
			set
			{
				_bedRock = value;
				OnPropertyChanged();
			}
		}

		public SyriVexVm(IServiceInteractions serviceInteractions, IDialogService dialogService) : base(serviceInteractions)
		{
			var service = dialogService;
			// These singletons are set before any of the child view models below are created.
			Api.DataApi.Instance.DataProvider = serviceInteractions.RepoFactory;
			Api.DataApi.Instance.ClientServiceProvider = serviceInteractions.ClientServiceProvider;
			Api.MetaDataApi.Instance.MetaDataProvider = serviceInteractions.MetadataProvider;
			
			VmStack = new VmStack(serviceInteractions);
			// Reads the backing field that the VmStack setter on the previous line has just
			// filled.
			BedRock = new BedRockVm(ServiceInterface, service, _vmStack);
			Navigation = new AppNavVm(serviceInteractions, _vmStack);
			CmdSettings = new RelayCommand(e =>
			{
				// The command ignores its parameter and only raises a settings navigation event.
				ServiceInterface.AppEvents.NotifyEvent(new AppNavigateEventData(AppNavigateEventData.NavigationTarget.Settings));
			});
			
			// BedRock is on the stack before the initial Sales navigation event is raised.
			_vmStack.Push(BedRock);
			serviceInteractions.AppEvents.NotifyEvent(new AppNavigateEventData(AppNavigateEventData.NavigationTarget.Sales));
		}

		public void Dispose()
		{
			// The null-conditional and the reset make repeated Dispose calls harmless.
			_bedRock?.Dispose();
			_bedRock = null;
		}
	}
}
