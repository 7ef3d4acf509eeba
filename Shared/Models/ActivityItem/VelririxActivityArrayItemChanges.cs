/*
 * Holds the entries added, removed and updated in one array property. Each list starts empty
 * rather than null.
 */
using System.Collections;

namespace Shared.Models.ActivityItem
{
    public class VelririxActivityArrayItemChanges
    {
        public ArrayList Added { get; set; } = new ArrayList();

        public ArrayList Removed { get; set; } = new ArrayList();

        public ArrayList Updated { get; set; } = new ArrayList();
    }
}
