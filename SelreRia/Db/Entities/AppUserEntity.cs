/*
 * Maps a row of the USERS table in app.db, exposed by AppDbContext as AppUsers; PK is the key, and
 * LastUsed comes back as UTC because the connection string sets DateTimeKind=Utc.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelreRia.Db.Entities
{
    [Table("USERS")]
    public class AppUserEntity
    {
        [Key]
        [Column("PK")]
        public long Id { get; set; }

        [Column("UID")]
        public string UserId { get; set; }

        [Column("USERNAME")]
        public string Username { get; set; }

        [Column("EMAIL")]
        public string Email { get; set; }

        [Column("F_NAME")]
        public string FirstName { get; set; }

        [Column("L_NAME")]
        public string LastName { get; set; }

        [Column("LAST_USED")]
        public DateTime LastUsed { get; set; }
    }
}
