using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelreRia.Db.Entities
{
    /// <summary>
    /// Represents a chat message item as stored in the database.
    /// These are interpreted by the view model layer and sent to the client through IPC.
    /// </summary>
    [Table("CHAT_MESSAGES")]
    public class ChatMessageEntity
    {
        /// <summary>
        /// A unique identifier for this chat message item.
        /// The PK of the table
        /// </summary>
        [Key]
        [Column("Id")]
        public Guid Id { get; set; }

        /// <summary>
        /// A unique identifier for the group of chat messages this message belongs to
        /// </summary>
        [Column("MessageGroupId")]
        public Guid MessageGroupId { get; set; }

        /// <summary>
        /// The sequence number of the chat message according to the server
        /// </summary>
        [Column("SequenceNumber")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// The date of when the message was sent on the server, represented in Unix time stamp
        /// </summary>
        [Column("Timestamp")]
        public long Timestamp { get; set; }

        /// <summary>
        /// The sender of this message
        /// </summary>
        [Column("Origin")]
        public byte Origin { get; set; }

        /// <summary>
        /// The message content, only text-messages are stored here
        /// </summary>
        [Column("ContentData")]
        public string ContentData { get; set; }

        /// <summary>
        /// The mime-type for the content
        /// </summary>
        [Column("ContentMimeType")]
        public string ContentMimeType { get; set; }

        /// <summary>
        /// The content filename. This will be set to a guid value for image messages
        /// </summary>
        [Column("Filename")]
        public string Filename { get; set; }

        /// <summary>
        /// Is this a text-message or an image-message?
        /// </summary>
        [Column("MessageType")]
        public byte MessageType { get; set; }

        /// <summary>
        /// Image width
        /// </summary>
        [Column("ImageWidth")]
        public int ImageWidth { get; set; }

        /// <summary>
        /// Image height
        /// </summary>
        [Column("ImageHeight")]
        public int ImageHeight { get; set; }

        /// <summary>
        /// The status of this message from the servers point of view
        /// </summary>
        [Column("Status")]
        public byte Status { get; set; }
    }
}
