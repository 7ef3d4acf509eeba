/*
 * Maps FAVORITE_CONTACT; its one column, Contact, is the key, so each contact id appears once at
 * most.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelreRia.Db.Entities
{
    [Table("FAVORITE_CONTACT")]
    public class FavoriteContactEntity
    {
        [Key]
        [Column("Contact")]
        public string FavContactId { get; set; }
    }
}
