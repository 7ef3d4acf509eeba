/*
 * Entity Framework context over the assistant database at the user's AssistantDbPath, holding chat
 * messages and notifications; Lock serialises work through DbHelper.AssistantDb's lock.
 */
using System.Data.Entity;
using System.Threading.Tasks;
using SelreRia.Db.Entities;

namespace SelreRia.Db.Contexts
{
    public class AssistantDbContext : BaseDbContext
    {
        public AssistantDbContext()
            : base(ServiceContext.Instance.User.AssistantDbPath)
        {
        }

        /// <summary>
        /// Disposing the returned object releases the lock.
        /// </summary>
        public static async Task<System.IDisposable> Lock(string tag)
        {
            return await DbHelper.AssistantDb.Acquire(tag);
        }

        public DbSet<ChatMessageEntity> ChatMessages { get; set; }
        public DbSet<ZNOTIFICATION> NotificationItems { get; set; }
    }
}
