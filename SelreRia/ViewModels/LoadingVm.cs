/*
 * Adds nothing to VmBase; it serves only as a distinct content type.
 */
namespace SelreRia.ViewModels
{
    public class LoadingVm : VmBase
    {
    }
}
