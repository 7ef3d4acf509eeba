/*
 * Builds an Organization model from a ZORGANIZATION database row, copying its identifier, source
 * and current-organization flag, and copying its division only when one is present.
 */
using Shared.Models.Model;
using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    public static class VelririxOrganizationConverter
    {
        public static Organization ConvertDbToItem(ZORGANIZATION org)
        {
            var orgSummary = new Organization();

            orgSummary.SetRecordId(org.ZIDENTIFIER, false);
            // The stored flag counts as current only when it equals exactly 1; 0, 2 or any other
            // value gives false.
            orgSummary.SetIsCurrentOrganization(org.ZISCURRENTORGANIZATION == 1);
            orgSummary.SetSourceId(org.ZSOURCE);
            if (!string.IsNullOrEmpty(org.ZDIVISION))
            {
                orgSummary.SetDivision(org.ZDIVISION);
            }

            return orgSummary;
        }
    }
}
