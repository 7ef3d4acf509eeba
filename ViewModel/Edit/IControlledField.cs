/*
 * Exposes a controller name plus a settable controller value and label.
 */
namespace ViewModel.Edit
{
    public interface IControlledField
    {
        string Controller { get; }

        string ControllerValue { get; set; }

        string ControllerLabel { get; set; }
    }
}
