/*
 * Keeps the service interface given at construction for derived view models; it never changes
 * afterwards.
 */
using Shared;

namespace ViewModel
{
	public class ServiceAwareVm : VmBase
	{
		protected ServiceAwareVm(IServiceInteractions serviceInterface)
		{
			ServiceInterface = serviceInterface;
		}

		public IServiceInteractions ServiceInterface { get; }
	}
}
