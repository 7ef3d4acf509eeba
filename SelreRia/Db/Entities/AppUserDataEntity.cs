/*
 * Maps a key/value entry to the USER_DATA table and ties each entry to one user through the User
 * column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelreRia.Db.Entities
{
    [Table("USER_DATA")]
    public class AppUserDataEntity : KeyValueEntity
    {
        [Column("User")]
        [MaxLength(100)]
        public string UserId { get; set; }
    }
}
