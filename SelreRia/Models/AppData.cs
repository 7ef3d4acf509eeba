/*
 * Backs the KeyValueStore base with the AppData table of an AppDbContext. Init creates the context
 * before calling base.Init, so any hook the base runs from there already has a context. Adds and
 * removes are only staged on the context until SaveChanges commits them.
 */
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;
using SelreRia.Db.Contexts;
using SelreRia.Db.Entities;

namespace SelreRia.Models
{
    /// <summary>
    /// A key-value data store persisted in the app's internal db. 
    /// Data is cached in active memory
    /// </summary>
    public class AppData : KeyValueStore
    {
        private AppDbContext _ctx;

        public override void Init()
        {
            _ctx = new AppDbContext();
            base.Init();
        }


        protected override void PopulateCache()
        {
            // Reads the whole table on each call. ToDictionary throws if two rows share a Key.
            _cache = _ctx.AppData
                .Select(x => x)
                .ToDictionary(x => x.Key, x => (KeyValueEntity)x);
        }

        protected override KeyValueEntity AddToCollection(string key, string item)
        {
            return _ctx.AppData.Add(new AppDataEntity {Key = key, Value = item});
        }

        protected override void RemoveFromCollection(string key)
        {
            // A key with no row is ignored, so removing an absent key does nothing.
            var entity = _ctx.AppData.FirstOrDefault(x => x.Key == key);

            if (entity != null)
            {
                _ctx.AppData.Remove(entity);
            }
        }

        protected override void SaveChanges()
        {
            _ctx.SaveChanges();
        }
    }
}
