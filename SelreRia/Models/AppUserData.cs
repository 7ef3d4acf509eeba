/*
 * Backs the shared key/value cache with the database rows of a single user. Init opens a database
 * context, then lets the base class fill the cache through PopulateCache. Adds and removes only
 * stage changes on that context, and the base class calls SaveChanges after them. Disconnect
 * disposes the context, after which the store cannot be used until Init runs again.
 */
using System.Linq;
using SelreRia.Db.Contexts;
using SelreRia.Db.Entities;

namespace SelreRia.Models
{
    public class AppUserData : KeyValueStore
    {
        private readonly string _userId;
        private AppDbContext _ctx;

        public AppUserData(string userId)
        {
            _userId = userId;
        }

        public override void Init()
        {
            _ctx = new AppDbContext();
            // The base Init must come after the context is created, because PopulateCache queries
            // _ctx.
            base.Init();
        }

        public void Disconnect()
        {
            _ctx.Dispose();
            _ctx = null;
        }

        protected override void PopulateCache()
        {
            // ToDictionary throws if two rows of this user share a key.
            _cache = _ctx.AppUserData
                .Where(x => x.UserId == _userId)
                .ToDictionary(x => x.Key, x => (KeyValueEntity)x);
        }

        protected override KeyValueEntity AddToCollection(string key, string item)
        {
            return _ctx.AppUserData.Add(new AppUserDataEntity
            {
                UserId = _userId,
                Key = key,
                Value = item
            });
        }

        protected override void RemoveFromCollection(string key)
        {
            // Looks the row up in the database rather than the cache, and ignores a missing row.
            var entity = _ctx.AppUserData.FirstOrDefault(x => x.Key == key && x.UserId == _userId);
            if (entity != null)
            {
                _ctx.AppUserData.Remove(entity);
            }
        }

        protected override void SaveChanges()
        {
            _ctx.SaveChanges();
        }
    }
}
