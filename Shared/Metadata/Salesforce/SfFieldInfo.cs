/*
 * Field metadata whose picklist items keep the raw validFor string.
 */
namespace Shared.Metadata.Salesforce
{
    public class SfFieldInfo : FieldInfoBase<SfPicklistItem>
    {
    }
}
