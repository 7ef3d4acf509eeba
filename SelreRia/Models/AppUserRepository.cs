/*
 * Reads, creates and updates user records through one database context that Init opens, so every
 * other method needs Init to have run first. Entities are mapped to new UserInfo objects on the
 * way out, so callers get copies and not the tracked entities.
 */
using System;
using System.Linq;
using Shared;
using SelreRia.Db.Contexts;
using SelreRia.Db.Entities;

namespace SelreRia.Models
{
    public class AppUsers
    {
        private AppDbContext _ctx;
        public void Init()
        {
            _ctx = new AppDbContext();
        }

        public UserInfo GetUser(string userId)
        {
            var u = GetUserEntity(userId);
            if (u != null)
            {
                return MapFromEntity(u);
            }

            return null;
        }

        /// <summary>
        /// LastUsed is set to local time on creation. The returned info is mapped from the added
        /// entity after SaveChanges.
        /// </summary>
        public UserInfo AddUser(UserInfo info)
        {
            var user = _ctx.AppUsers.Add(new AppUserEntity
            {
                FirstName = info.FirstName,
                LastName = info.LastName,
                UserId = info.UserId,
                Email = info.Email,
                Username = info.Username,
                LastUsed = DateTime.Now
            });

            _ctx.SaveChanges();

            return MapFromEntity(user);
        }

        /// <summary>
        /// Only first and last name are updated, and a user id with no record throws.
        /// </summary>
        public void UpdateUser(UserInfo user)
        {
            var ent = GetUserEntity(user.UserId);
            if (ent == null)
            {
                throw new Exception("User not found to update");
            }
            ent.FirstName = user.FirstName;
            ent.LastName = user.LastName;
            _ctx.SaveChanges();
        }

        private AppUserEntity GetUserEntity(string userId)
        {
            // Returns null when no record matches, or the first record the query yields if several
            // match.
            return _ctx.AppUsers.FirstOrDefault(x => x.UserId == userId);
        }
        
        private UserInfo MapFromEntity(AppUserEntity u)
        {
            return new UserInfo()
            {
                UserId = u.UserId,
                FirstName = u.FirstName,
                LastName = u.LastName,
                Email = u.Email,
                Username = u.Username
            };
        }
    }
}
