/*
 * Extension that accepts an event only if it is not deleted, has no hidden or deleted identifiers,
 * is an activity and is not a master activity item, and starts in a window from seven days before
 * today to fourteen days after.
 */
namespace Shared.Utils
{
    using Shared.Models.ActivityItem;
    using System;

    public static class ActivityItemUtils
    {
        // For calendar logic and fuzzy finding
        public static bool IsValidForCalendarAndFuzzyMatching(this VelririxCommonEvent e)
        {
            if (e == null) return false;
            if (e.IsDeleted() || e.HasHiddenOrDeletedIdentifiers() || !e.IsActivity() || e is IVelririxMasterActivityItem) return false;
            // Only dates are compared, using the local clock. If today is the 10th, start dates
            // from the 3rd through the 24th pass, including any time on the 24th. A null StartAt
            // is excluded.
            DateTime startFrame = DateTime.Now.Date.AddDays(-7);
            DateTime endFrame = DateTime.Now.Date.AddDays(14);

            DateTime? itemDate = e.StartAt()?.Date;
            return itemDate != null && itemDate >= startFrame && itemDate <= endFrame;
        }
    }
}
