/*
 * Read-only contact summary with left and right title and subtitle slots, flags and initials.
 * Merged entries carry their originals as nested IContactLite items.
 */
namespace Shared.Models.Model
{
    using System;
    using System.Collections.Generic;
    public interface IContactLite
    {
        string RecordId { get; }

        int? SourceId { get; }

        string LeftTitle { get; }

        string RightTitle { get; }

        string LeftSubTitle { get; }

        string RightSubTitle { get; }

        bool IsFavorite { get; }

        DateTime? VisitedAt { get; }

        bool IsHidden { get; }

        string Division { get; }

        string ContactType { get; }

        string NameInitials { get; }

        string MergeContactId { get; }

        bool IsMergedContact { get; }

        IList<IContactLite> OriginalLiteContacts { get; }

        bool IsPerson { get; }
    }
}
