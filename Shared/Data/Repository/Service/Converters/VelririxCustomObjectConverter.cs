/*
 * Declares a static converter class that has no members.
 */
namespace Shared.Data.Repository.Service.Converters
{
    public static class VelririxCustomObjectConverter
    {
    }
}
