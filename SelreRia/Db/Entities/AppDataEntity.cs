/*
 * Maps rows of the APP_DATA table through KeyValueEntity's PK, KEY and VALUE columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelreRia.Db.Entities
{
    [Table("APP_DATA")]
    public class AppDataEntity : KeyValueEntity
    {
    }
}
