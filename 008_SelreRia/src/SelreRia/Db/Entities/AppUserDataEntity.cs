using System.ComponentModel.DataAnnotations;

namespace SelreRia.Db.Entities
{
    public class AppUserDataEntity : KeyValueEntity
    {
        [MaxLength(100)]
        public string UserId { get; set; }
    }
}
