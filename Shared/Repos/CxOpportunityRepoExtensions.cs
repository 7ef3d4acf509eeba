/*
 * Builds read-only opportunity queries and marks an opportunity for pushing. CreateListQuery
 * returns live rows, optionally narrowed to a division. Because SelectList accepts only an ordered
 * query, callers must sort that query before projecting it into list rows. PushToCrm changes the
 * given object in place and returns it so calls can be chained.
 */
using Newtonsoft.Json;
using Shared.Models.Concrete;
using System.Collections.Immutable;
using System.Data;
using System.Data.Entity;
using System.Linq;
using NorvoRo;

namespace Shared.Repos
{
    public static class CxOpportunityRepoExtensions
    {
        public static IQueryable<ZOPPORTUNITY> CreateListQuery(this IContentDbContext dbContext, string division = null)
        {
            // AsNoTracking means changes made to the returned entities are not saved by this
            // context. A null tombstone flag counts as live, just like 0.
            IQueryable<ZOPPORTUNITY> query = dbContext.ZOPPORTUNITY
                .AsNoTracking()
                .Where(x => x.ZISTOMBSTONED == null || x.ZISTOMBSTONED == 0);

            // A null or empty division skips the division filter.
            if (!string.IsNullOrEmpty(division))
            {
                // Rows with no division are kept for every division, so "X" returns rows with
                // ZDIVISION "X" or null.
                query = query.Where(x => x.ZDIVISION == null || x.ZDIVISION == division);
            }

            return query;
        }

        public static IQueryable<ZOPPORTUNITYLIST> SelectList(this IOrderedQueryable<ZOPPORTUNITY> query)
        {
            // Only these columns are copied. Any other ZOPPORTUNITYLIST members keep their default
            // values.
            return query
                .Select(x => new ZOPPORTUNITYLIST
                {
                    ZNAME = x.ZNAME,
                    ZDIVISION = x.ZDIVISION,
                    ZIDENTIFIER = x.ZIDENTIFIER,
                    ZAMOUNT = x.ZAMOUNT,
                    ZCLOSEDATE = x.ZCLOSEDATE,
                    ZISCLOSED = x.ZISCLOSED,
                    ZISWON = x.ZISWON,
                    ZTYPE = x.ZTYPE,
                    ZLEADSOURCE = x.ZLEADSOURCE,
                    ZNEXTSTEP = x.ZNEXTSTEP,
                    ZSTAGENAME = x.ZSTAGENAME,
                    ZFORECASTCATEGORY = x.ZFORECASTCATEGORY,
                    ZOPPORTUNITYDESCRIPTION = x.ZOPPORTUNITYDESCRIPTION,
                    ZEXPECTEDREVENUE = x.ZEXPECTEDREVENUE,
                    ZPROBABILITY = x.ZPROBABILITY,
                    ZQUANTITY = x.ZQUANTITY,
                    ZISINLIST1 = x.ZISINLIST1,
                    ZISINLIST2 = x.ZISINLIST2,
                    ZISINLIST3 = x.ZISINLIST3,
                    ZISINLIST4 = x.ZISINLIST4,
                    ZISINLIST5 = x.ZISINLIST5,
                    ZISINLIST6 = x.ZISINLIST6,
                    ZISINLIST7 = x.ZISINLIST7,
                    ZISINLIST8 = x.ZISINLIST8,
                    ZISINLIST9 = x.ZISINLIST9,
                    ZISINLIST10 = x.ZISINLIST10
                });
        }

        public static CxOpportunity PushToCrm(this CxOpportunity oppty, int source)
        {
            // This replaces any earlier targets with a one-element array holding only source.
            oppty.PushToSourceIds = new int[] {source};
            return oppty;
        }
    }
}
