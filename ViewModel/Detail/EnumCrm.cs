/*
 * Lists CRM kinds; the last member aliases EvleVex's underlying value.
 */
namespace ViewModel.Detail
{
    public enum EnumCrm
    {
        None,
        EvleVex,
        Salesforce,

        Velririx = EvleVex
    }
}
