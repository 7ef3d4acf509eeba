/*
 * Query helpers for the ZCONTACT table. CreateListQuery builds an untracked query of contacts that
 * are neither tombstoned nor hidden, optionally narrowed by division and type. SelectList projects
 * an ordered query onto the lighter ZCONTACTLIST shape. ToDbZType and ToAppType map between the
 * app's contact type names and the stored ZTYPE values.
 */
using System;
using System.Data.Entity;
using System.Linq;

namespace Shared.Repos
{
	using NorvoRo;

	public static class CxContactRepoExtensions
	{
		public static IQueryable<ZCONTACT> CreateListQuery(this IContentDbContext dbContext, string division, string type)
		{
			// Null and 0 both count as not set, so rows whose tombstone or hidden flag was never
			// written are kept.
			var query = dbContext.ZCONTACT
				.AsNoTracking()
				.Where(x => x.ZISTOMBSTONED == null || x.ZISTOMBSTONED == 0)
				.Where(x => x.ZISHIDDEN == null || x.ZISHIDDEN == 0);
			// A null or empty division or type leaves that filter off, so the query spans every
			// division or type.
			if (!string.IsNullOrEmpty(division)) query = query.Where(x => x.ZDIVISION == division);
			if (!string.IsNullOrEmpty(type)) query = query.Where(x => x.ZTYPE == type);
			return query;
		}

		public static IQueryable<ZCONTACTLIST> SelectList(this IOrderedQueryable<ZCONTACT> query)
		{
			return query
				.Select(x => new ZCONTACTLIST
				{
					ZRECORDID = x.ZRECORDID,
					ZNAME = x.ZNAME,
					ZSECTIONNAME = x.ZSECTIONNAME,
					ZSORTKEY = x.ZSORTKEY,
					ZTYPE = x.ZTYPE,
					ZLASTNAME = x.ZLASTNAME,
					ZMERGEDCONTACT = x.ZMERGEDCONTACT,
					ZFIRSTNAME = x.ZFIRSTNAME,
					ZDIVISION = x.ZDIVISION,
					ZCOMPANYNAME = x.ZCOMPANYNAME,
					ZCOMPANY = x.ZCOMPANY,
					ZJOBTITLE = x.ZJOBTITLE,
					ZSOURCE = x.ZSOURCE,
					ZISFAVORITE = x.ZISFAVORITE,
				});
		}

		public static string ToDbZType(this string appType)
		{
			// For example, 'Account' maps to 'Company', and ToAppType maps it back. Any name
			// outside the three known ones throws ArgumentNullException with the value in its
			// message.
			return appType switch
			{
				"Account" => "Company",
				"Contact" => "Person",
				"Lead" => "Lead",
				_ => throw new ArgumentNullException("Unknown contact-type : " + appType)
			};
		}

		public static string ToAppType(this string dbType)
		{
			return dbType switch
			{
				"Company" => "Account",
				"Person" => "Contact",
				"Lead" => "Lead",
				_ => throw new ArgumentNullException("Unknown contact-type : " + dbType)
			};
		}
	}
}
