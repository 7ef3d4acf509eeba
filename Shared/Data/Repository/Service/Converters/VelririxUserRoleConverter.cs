/*
 * Builds a UserRole model from a ZUSERROLE database row by copying its identifier and source, and
 * copying its division only when it is non-empty.
 */
using Shared.Models.Model;
using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
	public class VelririxUserRoleConverter
	{
        public static UserRole ConvertDbToItem(ZUSERROLE org)
        {
            var userRoleSummary = new UserRole();

            userRoleSummary.SetRecordId(org.ZIDENTIFIER, false);
            userRoleSummary.SetSourceId(org.ZSOURCE);
            // A null or empty division is not passed on, so the UserRole keeps whatever division
            // its constructor gave it.
            if (!string.IsNullOrEmpty(org.ZDIVISION))
            {
                userRoleSummary.SetDivision(org.ZDIVISION);
            }

            return userRoleSummary;
        }
    }
}
