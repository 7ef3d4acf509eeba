/*
 * Builds a Profile model from a ZPROFILE database row by copying its identifier and source, and
 * copying its division only when it is non-empty.
 */
using Shared.Models.Model;
using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    public static class VelririxProfileConverter
    {
        public static Profile ConvertDbToItem(ZPROFILE org)
        {
            var profileSummary = new Profile();

            profileSummary.SetRecordId(org.ZIDENTIFIER, false);
            profileSummary.SetSourceId(org.ZSOURCE);
            // A null or empty division is not passed on, so the Profile keeps whatever division
            // its constructor gave it.
            if (!string.IsNullOrEmpty(org.ZDIVISION))
            {
                profileSummary.SetDivision(org.ZDIVISION);
            }

            return profileSummary;
        }
    }
}
