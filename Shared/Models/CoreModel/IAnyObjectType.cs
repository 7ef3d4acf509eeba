/*
 * Maps one object type to Salesforce and meta type names and compares it with a
 * VelririxObjectType.
 */
namespace Shared.Models.CoreModel
{
    public interface IAnyObjectType
    {
        string GetSalesforceType();

        string GetMetaType();

        bool Equivalent(ModelConstants.VelririxObjectType type);
    }
}
