/*
 * Base for key/value tables: it has no [Table] of its own, so each subclass names its table and
 * inherits the PK, KEY and VALUE columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelreRia.Db.Entities
{
    public class KeyValueEntity
    {
        [Key]
        [Column("PK")]
        public long Id { get; set; }

        [Column("KEY")]
        public string Key { get; set; }

        [Column("VALUE")]
        public string Value { get; set; }
    }
}
