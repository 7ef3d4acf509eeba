/*
 * Base view model that raises PropertyChanged; the property name defaults to the calling member's
 * name through CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ViewModel.Properties;

namespace ViewModel
{
	public class VmBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
