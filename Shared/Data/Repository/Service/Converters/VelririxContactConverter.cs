/*
 * Maps contact rows (ZCONTACT) to and from in-memory contact models in both directions.
 * ConvertDbToItem and ConvertDbToLiteItem resolve the type the same way. An explicit Company, Lead
 * or Person in ZTYPE wins, and a ZTYPE ending in StandardObjectType is classified by which name
 * columns are filled. Full items get every column, while ContactLite gets only display fields plus
 * computed titles and initials. ConvertItemToDb builds a new row and UpdateItem overwrites an
 * existing one with the same column mapping, while TransformContactFromJObject builds models from
 * JSON by their metadata type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Contact;
using Shared.Models;
using Shared.Models.CoreModel;
using static Shared.Models.CoreModel.Enums;
using Shared.Models.Model;
using Shared.Utils;
using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    public static class VelririxContactConverter
    {
        /// <summary>
        /// Builds a Company, Lead or Person (a MergedPerson for virtual record ids) from a row,
        /// copying the shared flags and sync data and then the type-specific name columns. A type
        /// it cannot resolve raises an exception rather than returning null.
        /// </summary>
        public static IContact ConvertDbToItem(ZCONTACT contact)
        {
            // Sentinel meaning no type was inferred; it is only replaced when ZTYPE ends in
            // StandardObjectType and one of the three name patterns below matches.
            var type = "StandardObjectType";
            // ZTYPE is dereferenced directly, so a row must carry a non-null ZTYPE. The suffix
            // test ignores case and accepts any prefix before StandardObjectType.
            if (contact.ZTYPE.EndsWith("StandardObjectType", StringComparison.OrdinalIgnoreCase))
            {
                // Checked first, so a row with both a company id and a name becomes Person even
                // when first and last names are also set; for example, ZCOMPANY "C1" and ZNAME
                // "Ann Lee" give Person.
                if (!string.IsNullOrEmpty(contact.ZCOMPANY) && !string.IsNullOrEmpty(contact.ZNAME))
                {
                    type = "Person";
                }
                else if (!string.IsNullOrEmpty(contact.ZFIRSTNAME) && !string.IsNullOrEmpty(contact.ZLASTNAME))
                {
                    type = "Lead";
                }
                else if (string.IsNullOrEmpty(contact.ZCOMPANY) && string.IsNullOrEmpty(contact.ZFIRSTNAME) && string.IsNullOrEmpty(contact.ZLASTNAME))
                {
                    type = "Company";
                }
            }

            // The explicit ZTYPE comparison is exact and case-sensitive, unlike the suffix test
            // above. Branches are tried in the order Company, Lead, Person, and each one returns,
            // so only one model is built.
            if ("Company".Equals(contact.ZTYPE) || "Company".Equals(type))
            {
                var item = new Company();
                // ZHASADDRESS and ZNEEDSYNC keep null as null; the other flag columns map only the
                // value 1 to true, so null or any other number becomes false.
                item.SetHasAddress(contact.ZHASADDRESS.HasValue ? contact.ZHASADDRESS.Value == 1 : (bool?)null);
                item.SetHasEmail(contact.ZHASEMAIL == 1);
                item.SetIsFavorite(contact.ZISFAVORITE == 1);
                item.SetIsHidden(contact.ZISHIDDEN == 1);
                item.SetTombstoned(contact.ZISTOMBSTONED == 1);
                item.SetVersion(contact.ZVERSION);
                item.SetMergedContactRecordId(contact.ZMERGEDCONTACT);
                item.SetSourceId(contact.ZSOURCE);
                item.SetVisitedAt(DateUtils.UnixTimeSecondsToDateTime(contact.ZVISITEDAT));
                item.SetPhotoURL(contact.ZPHOTOURL);
                item.SetRecordId(contact.ZRECORDID, false);
                item.SetRemoteId(contact.ZREMOTEID);
                item.SetSectionName(contact.ZSECTIONNAME);
                item.SetSortKey(contact.ZSORTKEY);
                item.SetSyncErrorCode(contact.ZSYNCERRORCODE);
                // Turns the comma-separated column back into a list: "Name,Email" gives ["Name",
                // "Email"], and null or empty gives an empty list. ConvertItemToDb joins the list
                // back with commas and stores null for an empty list.
                item.SetSyncErrorFields(
                    string.IsNullOrEmpty(contact.ZSYNCERRORFIELDS)
                        ? new List<string>()
                        : contact.ZSYNCERRORFIELDS.Split(',').ToList());
                item.SetSyncErrorMessage(contact.ZSYNCERRORMESSAGE);
                item.SetRecordSyncStatus(GetRecordSyncStatus(contact));
                item.SetName(contact.ZNAME);
                item.SetNeedsSync(contact.ZNEEDSYNC.HasValue ? contact.ZNEEDSYNC.Value == 1 : (bool?)null);
                item.SetLastModifiedDate(DateUtils.UnixTimeSecondsToDateTime(contact.ZLOCALMODIFIEDDATE));
                // Division is only set when the column has text, so an empty column leaves
                // whatever value the model starts with.
                if (!String.IsNullOrEmpty(contact.ZDIVISION))
                {
                    item.SetDivision(contact.ZDIVISION);
                }
                return item;
            }

            if ("Lead".Equals(contact.ZTYPE) || "Lead".Equals(type))
            {
                var item = new Lead();
                item.SetHasAddress(contact.ZHASADDRESS.HasValue ? contact.ZHASADDRESS.Value == 1 : (bool?)null);
                item.SetHasEmail(contact.ZHASEMAIL == 1);
                item.SetIsFavorite(contact.ZISFAVORITE == 1);
                item.SetIsHidden(contact.ZISHIDDEN == 1);
                item.SetTombstoned(contact.ZISTOMBSTONED == 1);
                item.SetVersion(contact.ZVERSION);
                item.SetMergedContactRecordId(contact.ZMERGEDCONTACT);
                item.SetSourceId(contact.ZSOURCE);
                item.SetVisitedAt(DateUtils.UnixTimeSecondsToDateTime(contact.ZVISITEDAT));
                item.SetPhotoURL(contact.ZPHOTOURL);
                item.SetRecordId(contact.ZRECORDID, false);
                item.SetRemoteId(contact.ZREMOTEID);
                item.SetSectionName(contact.ZSECTIONNAME);
                item.SetSortKey(contact.ZSORTKEY);
                item.SetSyncErrorCode(contact.ZSYNCERRORCODE);
                item.SetSyncErrorFields(
                    string.IsNullOrEmpty(contact.ZSYNCERRORFIELDS)
                        ? new List<string>()
                        : contact.ZSYNCERRORFIELDS.Split(',').ToList());
                item.SetSyncErrorMessage(contact.ZSYNCERRORMESSAGE);
                item.SetRecordSyncStatus(GetRecordSyncStatus(contact));
                // Leads get the person-name columns but no company id, unlike Person below.
                item.SetCompanyName(contact.ZCOMPANYNAME);
                item.SetFirstName(contact.ZFIRSTNAME);
                item.SetJobTitle(contact.ZJOBTITLE);
                item.SetLastName(contact.ZLASTNAME);
                item.SetNeedsSync(contact.ZNEEDSYNC.HasValue ? contact.ZNEEDSYNC.Value == 1 : (bool?)null);
                item.SetLastModifiedDate(DateUtils.UnixTimeSecondsToDateTime(contact.ZLOCALMODIFIEDDATE));
                if (!String.IsNullOrEmpty(contact.ZDIVISION))
                {
                    item.SetDivision(contact.ZDIVISION);
                }
                return item;
            }

            if ("Person".Equals(contact.ZTYPE) || "Person".Equals(type))
            {
                // A record id that ModelHelper.IsVirtualId accepts marks a merged contact and
                // yields a MergedPerson; the cast gives both arms of the conditional the type
                // Person.
                var item = IsMergedContact(contact) ? (Person)new MergedPerson() : new Person();
                item.SetHasAddress(contact.ZHASADDRESS.HasValue ? contact.ZHASADDRESS.Value == 1 : (bool?)null);
                item.SetHasEmail(contact.ZHASEMAIL == 1);
                item.SetIsFavorite(contact.ZISFAVORITE == 1);
                item.SetIsHidden(contact.ZISHIDDEN == 1);
                item.SetTombstoned(contact.ZISTOMBSTONED == 1);
                item.SetVersion(contact.ZVERSION);
                // The merged-contact pointer is only copied onto items that are not
                // IMergedContact, so a merged person never gets ZMERGEDCONTACT set through this
                // method.
                if (!(item is IMergedContact))
                    item.SetMergedContactRecordId(contact.ZMERGEDCONTACT);
                item.SetSourceId(contact.ZSOURCE);
                // Only Person copies ZCOMPANY, which holds the company id for persons.
                item.SetCompanyId(contact.ZCOMPANY);
                item.SetVisitedAt(DateUtils.UnixTimeSecondsToDateTime(contact.ZVISITEDAT));
                item.SetPhotoURL(contact.ZPHOTOURL);
                item.SetRecordId(contact.ZRECORDID, false);
                item.SetRemoteId(contact.ZREMOTEID);
                item.SetSectionName(contact.ZSECTIONNAME);
                item.SetSortKey(contact.ZSORTKEY);
                item.SetSyncErrorCode(contact.ZSYNCERRORCODE);
                item.SetSyncErrorFields(
                    string.IsNullOrEmpty(contact.ZSYNCERRORFIELDS)
                        ? new List<string>()
                        : contact.ZSYNCERRORFIELDS.Split(',').ToList());
                item.SetSyncErrorMessage(contact.ZSYNCERRORMESSAGE);
                item.SetRecordSyncStatus(GetRecordSyncStatus(contact));
                item.SetCompanyName(contact.ZCOMPANYNAME);
                item.SetFirstName(contact.ZFIRSTNAME);
                item.SetJobTitle(contact.ZJOBTITLE);
                item.SetLastName(contact.ZLASTNAME);
                item.SetNeedsSync(contact.ZNEEDSYNC.HasValue ? contact.ZNEEDSYNC.Value == 1 : (bool?)null);
                item.SetLastModifiedDate(DateUtils.UnixTimeSecondsToDateTime(contact.ZLOCALMODIFIEDDATE));
                if (!String.IsNullOrEmpty(contact.ZDIVISION))
                {
                    item.SetDivision(contact.ZDIVISION);
                }
                return item;
            }

            // Reaching this point means no branch matched; the message includes the raw ZTYPE so
            // the unresolvable value is visible.
            if (type.Equals("StandardObjectType"))
            {
                throw new InvalidCastException("Can't determine a type to Cast to from [" + contact.ZTYPE + "]");
            }
            throw new InvalidOperationException("Invalid contact type: " + contact.ZTYPE);
        }

        /// <summary>
        /// Builds a fresh row from a model and returns null for a null model. Nullable booleans
        /// become 1, 0 or null, and dates are stored through DateUtils as Unix seconds.
        /// </summary>
        public static ZCONTACT ConvertItemToDb(IContact item)
        {
            if (item == null)
            {
                return null;
            }

            var ISHasAddress = item.GetHasAddress();
            var needsSync = item.GetNeedsSync();
            var tombstoned = item.IsTombstoned();
            var sourceId = item.GetSourceId();

            // ZCOMPANY holds the company id for persons, the company name text for leads, and null
            // for companies. ZNAME is the Name property for companies and otherwise "First Last"
            // joined by a space, with null parts printed empty: FirstName "Ann" with no LastName
            // gives "Ann ". Z3_MERGEDCONTACT is always cleared. ZSYNCSTATUS stores the enum name,
            // which GetRecordSyncStatus compares against when reading.
            var current = new ZCONTACT
            {
                ZCOMPANY = item.IsPerson() ? (item as Person)?.GetCompanyId() : item.IsLead() ? item.GetProperty("CompanyName")?.ToString() : null,
                ZCOMPANYNAME = item.GetProperty("CompanyName")?.ToString(),
                ZFIRSTNAME = item.GetProperty("FirstName")?.ToString(),
                ZHASADDRESS = ISHasAddress == null ? (int?)null : (bool)ISHasAddress ? 1 : 0,
                ZHASEMAIL = item.GetHasEmail() ? 1 : 0,
                ZISFAVORITE = item.IsFavorite() ? 1 : 0,
                ZISHIDDEN = item.IsHidden() ? 1 : 0,
                ZISTOMBSTONED = tombstoned == null ? (int?)null : (bool)tombstoned ? 1 : 0,
                ZJOBTITLE = item.GetProperty("Title")?.ToString(),
                ZLASTNAME = item.GetProperty("LastName")?.ToString(),
                ZLOCALMODIFIEDDATE = DateUtils.DateTimeToUnixTimeSeconds(item.GetLastModifiedDate()),
                ZMERGEDCONTACT = item.GetMergedContactRecordId(),
                Z3_MERGEDCONTACT = null,
                ZNAME = item.IsCompany() ? item.GetProperty("Name")?.ToString() : $"{item.GetProperty("FirstName")} {item.GetProperty("LastName")}",
                ZNEEDSYNC = needsSync == null ? (int?)null : (bool)needsSync ? 1 : 0,
                ZPHOTOURL = item.GetPhotoURL(),
                ZRECORDID = item.GetRecordId(),
                ZREMOTEID = item.GetRemoteId(),
                ZSECTIONNAME = item.GetSectionName(),
                ZSORTKEY = item.GetSortKey(),
                ZSOURCE = sourceId,
                ZSYNCERRORCODE = item.GetSyncErrorCode(),
                ZSYNCERRORFIELDS = item.GetSyncErrorFields().Any() ? string.Join(",", item.GetSyncErrorFields()) : null,
                ZSYNCERRORMESSAGE = item.GetSyncErrorMessage() == null ? null : item.GetSyncErrorMessage(),
                ZSYNCSTATUS = item.GetRecordSyncStatus().ToString(),
                ZTYPE = item.GetVelririxType().GetSalesforceType(),
                ZVERSION = item.GetVersion(),
                ZVISITEDAT = DateUtils.DateTimeToUnixTimeSeconds(item.GetVisitedAt()),
                ZDIVISION = item.GetDivision()
            };

            return current;
        }

        /// <summary>
        /// Merged contacts are recognised only by their record id, through ModelHelper.IsVirtualId;
        /// no other column is consulted.
        /// </summary>
        public static bool IsMergedContact(ZCONTACT contact)
        {
            return ModelHelper.IsVirtualId(contact.ZRECORDID);
        }

        /// <summary>
        /// Overwrites every mapped column of an existing row with the model's values, including
        /// ZRECORDID and any nulls, using the same mapping as ConvertItemToDb. The one difference
        /// is ZNEEDSYNC, which is forced to 0 for merged contacts instead of being copied.
        /// </summary>
        public static void UpdateItem(ZCONTACT current, IContact item)
        {
            var ISHasAddress = item.GetHasAddress();
            var needsSync = item.IsMergedContact() ? false : item.GetNeedsSync(); // always false if merged
            var tombstoned = item.IsTombstoned();

            current.ZCOMPANY = item.IsPerson() ? (item as Person)?.GetCompanyId() : item.IsLead() ? item.GetProperty("CompanyName")?.ToString() : null;
            current.ZCOMPANYNAME = item.GetProperty("CompanyName")?.ToString();
            current.ZFIRSTNAME = item.GetProperty("FirstName")?.ToString();
            current.ZHASADDRESS = ISHasAddress == null ? (int?)null : (bool)ISHasAddress ? 1 : 0;
            current.ZHASEMAIL = item.GetHasEmail() ? 1 : 0;
            current.ZISFAVORITE = item.IsFavorite() ? 1 : 0;
            current.ZISHIDDEN = item.IsHidden() ? 1 : 0;
            current.ZISTOMBSTONED = tombstoned == null ? (int?)null : (bool)tombstoned ? 1 : 0;
            current.ZJOBTITLE = item.GetProperty("Title")?.ToString();
            current.ZLASTNAME = item.GetProperty("LastName")?.ToString();
            current.ZLOCALMODIFIEDDATE = DateUtils.DateTimeToUnixTimeSeconds(item.GetLastModifiedDate());
            current.Z3_MERGEDCONTACT = null;
            current.ZMERGEDCONTACT = item.GetMergedContactRecordId();
            current.ZNAME = item.IsCompany() ? item.GetProperty("Name")?.ToString() : $"{item.GetProperty("FirstName")} {item.GetProperty("LastName")}";
            // Because needsSync is false for merged contacts, this stores 0 rather than null for
            // them.
            current.ZNEEDSYNC = needsSync == null ? (int?)null : (bool)needsSync ? 1 : 0;
            current.ZPHOTOURL = item.GetPhotoURL();
            current.ZRECORDID = item.GetRecordId();
            current.ZREMOTEID = item.GetRemoteId();
            current.ZSECTIONNAME = item.GetSectionName();
            current.ZSORTKEY = item.GetSortKey();
            current.ZSOURCE = item.GetSourceId();
            current.ZSYNCERRORCODE = item.GetSyncErrorCode();
            current.ZSYNCERRORFIELDS = !item.GetSyncErrorFields().Any() ? null : string.Join(",", item.GetSyncErrorFields());
            current.ZSYNCERRORMESSAGE = item.GetSyncErrorMessage() == null ? null : item.GetSyncErrorMessage();
            current.ZSYNCSTATUS = item.GetRecordSyncStatus().ToString();
            current.ZTYPE = item.GetVelririxType().GetSalesforceType();
            current.ZVERSION = item.GetVersion();
            current.ZVISITEDAT = DateUtils.DateTimeToUnixTimeSeconds(item.GetVisitedAt());
            current.ZDIVISION = item.GetDivision();
        }

        /// <summary>
        /// Picks the model type from jObject["metadata"]["type"] and passes the whole object plus
        /// the service provider to that type's BuildFromJson. The match is exact and
        /// case-sensitive. A missing metadata object or type field yields null, which falls to the
        /// default branch and throws.
        /// </summary>
        public static IContact TransformContactFromJObject(Newtonsoft.Json.Linq.JObject jObject, IClientServiceProvider csp)
        {
            IContact item = null;
            var type = jObject["metadata"] is Newtonsoft.Json.Linq.JObject metadata && metadata.ContainsKey("type") ? metadata["type"]?.ToString() : null;
            switch (type)
            {
                case "Company":
                    item = Company.BuildFromJson(jObject, csp);
                    break;
                case "Lead":
                    item = Lead.BuildFromJson(jObject, csp);
                    break;
                case "Person":
                    item = Person.BuildFromJson(jObject, csp);
                    break;
                default:
                    throw new InvalidOperationException("Invalid contact type: " + type);
            }

            return item;
        }

        /// <summary>
        /// Builds a lightweight ContactLite for lists, using the same type resolution and
        /// exceptions as ConvertDbToItem. It copies only favourite, hidden, source, visit time,
        /// record id and division, then fills ContactType, titles and initials per type.
        /// </summary>
        public static IContactLite ConvertDbToLiteItem(ZCONTACT contact)
        {
            var type = "StandardObjectType";
            if (contact.ZTYPE.EndsWith("StandardObjectType", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(contact.ZCOMPANY) && !string.IsNullOrEmpty(contact.ZNAME))
                {
                    type = "Person";
                }
                else if (!string.IsNullOrEmpty(contact.ZFIRSTNAME) && !string.IsNullOrEmpty(contact.ZLASTNAME))
                {
                    type = "Lead";
                }
                else if (string.IsNullOrEmpty(contact.ZCOMPANY) && string.IsNullOrEmpty(contact.ZFIRSTNAME) && string.IsNullOrEmpty(contact.ZLASTNAME))
                {
                    type = "Company";
                }
            }

            if ("Company".Equals(contact.ZTYPE) || "Company".Equals(type))
            {
                var item = new ContactLite();

                item.IsFavorite = contact.ZISFAVORITE == 1;
                item.IsHidden = contact.ZISHIDDEN == 1;
                item.SourceId = contact.ZSOURCE;
                item.VisitedAt = DateUtils.UnixTimeSecondsToDateTime(contact.ZVISITEDAT);
                item.RecordId = contact.ZRECORDID;
                if(!String.IsNullOrEmpty(contact.ZDIVISION))
                {
                    item.Division = contact.ZDIVISION;
                }
                item.ContactType = "Company";
                item.LeftTitle = contact.ZNAME;
                // Company initials are the first two characters of ZNAME as stored, without
                // trimming or upper-casing: "acme" gives "ac", "A" gives "A", and a null or empty
                // name leaves NameInitials unset.
                if (item.LeftTitle?.Length > 1)
                {
                    item.NameInitials = item.LeftTitle.Substring(0, 2);
                }
                else if (item.LeftTitle?.Length > 0)
                {
                    item.NameInitials = $"{item.LeftTitle[0]}";
                }

                return item;
            }

            if ("Lead".Equals(contact.ZTYPE) || "Lead".Equals(type))
            {
                var item = new ContactLite();

                item.IsFavorite = contact.ZISFAVORITE == 1;
                item.IsHidden = contact.ZISHIDDEN == 1;
                item.SourceId = contact.ZSOURCE;
                item.VisitedAt = DateUtils.UnixTimeSecondsToDateTime(contact.ZVISITEDAT);
                item.RecordId = contact.ZRECORDID;
                if (!String.IsNullOrEmpty(contact.ZDIVISION))
                {
                    item.Division = contact.ZDIVISION;
                }
                item.ContactType = "Lead";
                // The first name is the left title when it has non-space text, otherwise the last
                // name is. The last name goes on the right only in the first case, so it is never
                // shown twice. First "Ann" and last "Lee" give "Ann"/"Lee"; a blank first name
                // with last "Lee" gives "Lee"/null.
                item.LeftTitle = !string.IsNullOrWhiteSpace(contact.ZFIRSTNAME) ? contact.ZFIRSTNAME : contact.ZLASTNAME;
                item.RightTitle = string.IsNullOrWhiteSpace(contact.ZFIRSTNAME) ? null : contact.ZLASTNAME;
                // The subtitle prefers the company name and falls back to the job title when the
                // name is blank.
                item.LeftSubTitle = string.IsNullOrWhiteSpace(contact.ZCOMPANYNAME) ? contact.ZJOBTITLE : contact.ZCOMPANYNAME;
                item.NameInitials = GetInitials(contact.ZFIRSTNAME, contact.ZLASTNAME);

                return item;
            }

            if ("Person".Equals(contact.ZTYPE) || "Person".Equals(type))
            {
                var item = new ContactLite();

                item.IsFavorite = contact.ZISFAVORITE == 1;
                item.IsHidden = contact.ZISHIDDEN == 1;
                item.SourceId = contact.ZSOURCE;
                item.VisitedAt = DateUtils.UnixTimeSecondsToDateTime(contact.ZVISITEDAT);
                item.RecordId = contact.ZRECORDID;
                if (!String.IsNullOrEmpty(contact.ZDIVISION))
                {
                    item.Division = contact.ZDIVISION;
                }
                item.ContactType = "Person";
                // Only Person lites carry the merged flag, and the merge pointer is filled only
                // for non-merged persons, as in ConvertDbToItem.
                item.IsMergedContact = IsMergedContact(contact);
                if (!item.IsMergedContact)
                {
                    item.MergeContactId = contact.ZMERGEDCONTACT;
                }
                item.LeftTitle = !string.IsNullOrWhiteSpace(contact.ZFIRSTNAME) ? contact.ZFIRSTNAME : contact.ZLASTNAME;
                item.RightTitle = string.IsNullOrWhiteSpace(contact.ZFIRSTNAME) ? null : contact.ZLASTNAME;
                item.LeftSubTitle = string.IsNullOrWhiteSpace(contact.ZCOMPANYNAME) ? contact.ZJOBTITLE : contact.ZCOMPANYNAME;
                item.NameInitials = GetInitials(contact.ZFIRSTNAME, contact.ZLASTNAME);

                return item;
            }

            if (type.Equals("StandardObjectType"))
            {
                throw new InvalidCastException("Can't determine a type to Cast to from [" + contact.ZTYPE + "]");
            }
            throw new InvalidOperationException("Invalid contact type: " + contact.ZTYPE);
        }
        
        /// <summary>
        /// Parses ZSYNCSTATUS by enum name, and the order of checks matters. Success is returned
        /// even without a version, while a null ZVERSION otherwise forces None, so "Pending" with
        /// no version gives None. Any unrecognised text with a version, such as "Failed", gives
        /// Error.
        /// </summary>
        private static RecordSyncStatus GetRecordSyncStatus(ZCONTACT contact)
        {
            if (RecordSyncStatus.Success.ToString().Equals(contact.ZSYNCSTATUS))
            {
                return RecordSyncStatus.Success;
            }
            if (RecordSyncStatus.None.ToString().Equals(contact.ZSYNCSTATUS) || string.IsNullOrEmpty(contact.ZSYNCSTATUS) ||
                 contact.ZVERSION == null)
            {
                return RecordSyncStatus.None;
            }
            if (RecordSyncStatus.Pending.ToString().Equals(contact.ZSYNCSTATUS))
            {
                return RecordSyncStatus.Pending;
            }

            return RecordSyncStatus.Error;
        }

        /// <summary>
        /// Builds two-letter badge text. With both names present it is their first letters
        /// upper-cased; with only one, it is up to that name's first two letters. ("ann", "lee")
        /// gives "AL", ("ann", null) gives "AN", (" ", "x") gives "X", and both empty give an empty
        /// string.
        /// </summary>
        private static string GetInitials(string firstName, string lastName)
        {
            string SingleStrInitials(string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return string.Empty;
                }

                return value.Substring(0, value.Length >= 2 ? 2 : 1).ToUpperInvariant();
            }

            // Trimming first makes whitespace-only names count as empty and keeps leading spaces
            // out of the initials.
            firstName = firstName?.Trim();
            lastName = lastName?.Trim();

            if (string.IsNullOrEmpty(lastName))
            {
                return SingleStrInitials(firstName);
            }

            if (string.IsNullOrEmpty(firstName))
            {
                return SingleStrInitials(lastName);
            }

            return $"{firstName[0]}{lastName[0]}".ToUpperInvariant();
        }
    }
}
