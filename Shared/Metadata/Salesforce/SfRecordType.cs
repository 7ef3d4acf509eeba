/*
 * Record type whose picklists and layout elements use the raw picklist item type.
 */
namespace Shared.Metadata.Salesforce
{
    public class SfRecordType : RecordTypeBase<SfPicklistItem, SfLayoutElement>
    {
    }
}
