/*
 * Converts CRM-specific metadata into the app's own Metadata type.
 */
namespace Shared.Metadata
{
    public interface ICrmMetadata
    {
        Metadata ToAppMetadata();
    }
}
