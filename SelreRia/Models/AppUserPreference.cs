/*
 * Stores two user preference lists in the application's Entity Framework context: recent contacts,
 * each paired with a VisitedAt number, and favorite contact ids. Each read and each save opens its
 * own short-lived AppDbContext, so no tracked state carries over between calls. A save replaces
 * the whole stored list rather than merging into it.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using SelreRia.Db.Contexts;
using SelreRia.Db.Entities;

namespace SelreRia.Models {
    public class AppUserPreference {
        /// <summary>
        /// Reads without change tracking and applies no ordering, so the pairs come back in
        /// whatever order the database returns them.
        /// </summary>
        public async Task<KeyValuePair<string, long>[]> GetRecentContacts() {
            using (var ctx = new AppDbContext()) {
                return await ctx.RecentContacts
                    .AsNoTracking()
                    .Select(x => new KeyValuePair<string, long>(x.ContactId, x.VisitedAt)).ToArrayAsync();
            }
        }

        public async Task<string[]> GetFavoriteContacts() {
            using (var ctx = new AppDbContext()) {
                return await ctx.FavoriteContacts.AsNoTracking().Select(x => x.FavContactId).ToArrayAsync();
            }
        }

        public async Task SaveRecentContacts(KeyValuePair<string, long>[] contacts) {
            using (var ctx = new AppDbContext()) {
                // Every existing row is marked for deletion first, so a null or empty array clears
                // the list. The deletes and inserts are committed together by the single
                // SaveChangesAsync call.
                ctx.RecentContacts.RemoveRange(ctx.RecentContacts);
                if (contacts != null && contacts.Length > 0) {
                    ctx.RecentContacts.AddRange(contacts.Select(x => new RecentContactEntity {
                        ContactId = x.Key,
                        VisitedAt = x.Value
                    }));
                }

                await ctx.SaveChangesAsync();
            }
        }

        public async Task SaveFavoriteContacts(string[] contacts) {
            using (var ctx = new AppDbContext()) {
                // Duplicate ids in the input are inserted as separate rows; nothing here filters
                // them.
                ctx.FavoriteContacts.RemoveRange(ctx.FavoriteContacts);
                if (contacts != null && contacts.Length > 0) {
                    ctx.FavoriteContacts.AddRange(contacts.Select(x => new FavoriteContactEntity {FavContactId = x}));
                }

                await ctx.SaveChangesAsync();
            }
        }
    }
}
