/*
 * Maps the ZNOTIFICATION table that DbHelper.AssistantDb.CreateNotificationTable creates in the
 * assistant database; it is reached through AssistantDbContext.NotificationItems. Each property
 * binds through [Column] to the column of the same name. The bool flags land in INTEGER columns as
 * 0 or 1, and the times and creation day are kept as raw long values. ZID is a string key that EF
 * doesn't generate, so the caller must set it, and a repeated ZID breaks the primary key on
 * insert.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelreRia.Db.Entities
{
    /// <summary>
    /// ZTITLE must be set too: the table declares it NOT NULL although the property has no
    /// [Required], so a null title is refused by SQLite rather than by EF validation.
    /// </summary>
    [Table("ZNOTIFICATION")]
    public class ZNOTIFICATION
    {
        //Id;
        [Key]
        [Required]
        [Column("ZID")]
        public string ZID { get; set; }
        
        //IconId
        [Column("ZICONID")]
        public string ZICONID { get; set; }

        //NotificationType
        [Required]
        [Column("ZTYPE")]
        public string ZTYPE { get; set; }

        //Title
        [Column("ZTITLE")]
        public string ZTITLE { get; set; }

        //Message
        [Column("ZMESSAGE")]
        public string ZMESSAGE { get; set; }

        //IsRead
        [Required]
        [Column("ZISREAD")]
        public bool ZISREAD { get; set; }

        //IsDismissed
        [Required]
        [Column("ZISDISMISSED")]
        public bool ZISDISMISSED { get; set; }

        //MainAction
        [Column("ZMAINACTION")]
        public string ZMAINACTION { get; set; }

        //SubAction
        [Column("ZSUBACTIONS")]
        public string ZSUBACTIONS { get; set; }

        //CreatedAt
        [Required]
        [Column("ZCREATEAT")]
        public long ZCREATEAT { get; set; }

        //Timestamp
        [Required]
        [Column("ZTIMESTAMP")]
        public long ZTIMESTAMP { get; set; }

        //CreationDay
        [Required]
        [Column("ZCREATIONDAY")]
        public long ZCREATIONDAY { get; set; }

        //LastModifiedDate
        [Required]
        [Column("ZLASTMODIFIEDDATE")]
        public long ZLASTMODIFIEDDATE { get; set; }

        //VaultVersion
        [Required]
        [Column("ZVAULTVERSION")]
        public int ZVAULTVERSION { get; set; }

        //NeedsSync
        [Required]
        [Column("ZNEEDSSYNC")]
        public bool ZNEEDSSYNC { get; set; }

        //SyncErrorItemType
        [Column("ZSYNCERRORITEMTYPE")]
        public string ZSYNCERRORITEMTYPE { get; set; }

        //SyncErrorCode
        [Column("ZSYNCERRORCODE")]
        public string ZSYNCERRORCODE { get; set; }

        //SyncErrorMessage
        [Column("ZSYNCERRORMESSAGE")]
        public string ZSYNCERRORMESSAGE { get; set; }

        //SyncErrorFields
        [Column("ZSYNCERRORFIELDS")]
        public string ZSYNCERRORFIELDS { get; set; }
    }
}
