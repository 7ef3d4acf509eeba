/*
 * Maps RECENT_CONTACT, keyed by Contact, so a contact has a single row, with VisitedAt stored as a
 * long.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelreRia.Db.Entities
{
    [Table("RECENT_CONTACT")]
    public class RecentContactEntity
    {
        [Key]
        [Column("Contact")]
        public string ContactId { get; set; }

        [Column("VisitedAt")]
        public long VisitedAt { get; set; }
    }
}
