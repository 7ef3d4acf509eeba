/*
 * Holds the longitude and latitude field-name strings, each beginning with two underscores.
 */
namespace Shared.Models.ActivityItem
{
    public static class VelririxCustomFieldsActivityItemConstants
    {
        public const string LONGITUDE = "__Longitude__s";
        public const string LATITUDE = "__Latitude__s";
    }
}
