/*
 * Holds the fields for one contact row as plain settable properties: left and right titles and
 * subtitles, favorite, hidden and last-visit state, and for a merged contact the merge id plus the
 * list of its original entries.
 */
using System;
using System.Collections.Generic;

namespace Shared.Models.Model
{
    public class ContactLite : IContactLite
    {
        public string RecordId { get; set; }
        public int? SourceId { get; set; }

        public string LeftTitle { get; set; }
        public string RightTitle { get; set; }
        public string LeftSubTitle { get; set; }
        public string RightSubTitle { get; set; }
        public bool IsFavorite { get; set; }
        public DateTime? VisitedAt { get; set; }
        public bool IsHidden { get; set; }

        public string Division { get; set; }
        public string ContactType { get; set; }
        public string NameInitials { get; set; }
        public string MergeContactId { get; set; }
        public bool IsMergedContact { get; set; }
        public IList<IContactLite> OriginalLiteContacts { get; set; }
        /// <summary>
        /// Ordinal, case-sensitive match on ContactType, so a null or "person" value gives false.
        /// </summary>
        public bool IsPerson => "Person".Equals(ContactType);
    }
}
