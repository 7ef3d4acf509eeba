/*
 * Phone field, a text element with the same conversion and validation rules.
 */
namespace ViewModel.Edit
{
    public class CxPhoneElementVm : CxTextElementVm
    {
        public CxPhoneElementVm(CxFormElementInfo info) 
            : base(info)
        {
        }
    }
}
