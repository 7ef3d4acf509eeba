/*
 * Builds Entity Framework queries over custom objects that are flagged as in the list and not
 * tombstoned, optionally narrowed by type and division, then sorted by text or numeric key. A
 * separate helper marks an object for pushing to a single source.
 */
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using NorvoRo;

namespace Shared.Repos
{
    public static class CxCustomObjectRepoExtensions
    {
        public static IQueryable<ZCUSTOMOBJECT> CreateCustomObjectListQuery(this IContentDbContext dbContext, string type, string division)
        {
            var query = dbContext.ZCUSTOMOBJECT.AsNoTracking()
                .Where(x => x.ZISINLIST == 1)
                .Where(x => x.ZISTOMBSTONED != 1);

            if (!String.IsNullOrEmpty(type)) query = query.Where(x => x.ZTYPE == type);
            // Rows with no division are kept alongside the requested division. An empty or null
            // division applies no filter at all.
            if (!String.IsNullOrEmpty(division)) query = query.Where(x => x.ZDIVISION == null || x.ZDIVISION == division);

            return query;
        }
        public static IOrderedQueryable<ZCUSTOMOBJECT> OrderResults(this IQueryable<ZCUSTOMOBJECT> query, bool alphabetical, bool ascending)
        {
            // Alphabetical sorts on ZSORTSTRING. Otherwise the sort uses ZSORTNUMBER.
            if (alphabetical)
            {
                if (!ascending) return query.OrderByDescending(x => x.ZSORTSTRING);
                return query.OrderBy(x => x.ZSORTSTRING);
            }

            if (!ascending) return query.OrderByDescending(x => x.ZSORTNUMBER);
            return query.OrderBy(x => x.ZSORTNUMBER);
        }
        public static CxCustomObject PushToCrm(this CxCustomObject amo, int source)
        {
            // Replaces any earlier targets with a one-element array. Returns the same instance so
            // calls can be chained.
            amo.PushToSourceIds = new[] { source };
            return amo;
        }

    }
}
