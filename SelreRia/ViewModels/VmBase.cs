namespace SelreRia.ViewModels
{
    /// <summary>
    /// Base of the service's view models: property change notification as the client window's view models have it.
    /// </summary>
    public class VmBase : ViewModel.VmBase
    {
    }
}
