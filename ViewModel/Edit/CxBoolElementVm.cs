/*
 * Maps a checkbox's bool to a nullable stored value, and a null stored value is shown as
 * unchecked.
 */
namespace ViewModel.Edit
{
    public class CxBoolElementVm : CxFormElementVm<bool, bool?>
    {
        protected override bool? UiToValue(bool uiValue)
        {
            return uiValue;
        }

        protected override bool ValueToUi(bool? value)
        {
            return value == true;
        }

        public CxBoolElementVm(CxFormElementInfo info) : base(info)
        {
        }
    }
}
