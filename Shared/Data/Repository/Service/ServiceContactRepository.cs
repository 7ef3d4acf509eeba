using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Data.Repository.Service.Converters;
using Shared.Models;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using Shared.Repos;
using Shared.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using NorvoRo;
using static Shared.Models.CoreModel.Enums;

namespace Shared.Data.Repository.Service
{
    /// <summary>
    /// The service-side <see cref="ContactRepository"/>: persons, leads and companies stored in ZCONTACT with their
    /// fields (ZCONTACTFIELD), emails (ZCONTACTEMAIL), phones (ZCONTACTPHONE), addresses (ZADDRESS) and relationships
    /// (ZCONTACTRELATIONSHIP). Reads take the child rows from the repository's <see cref="ChildTableDataSet"/>;
    /// writes store the contact and its child rows in one save, drop that cache and raise a <see cref="DataModifiedEvent"/>.
    /// </summary>
    public class ServiceContactRepository : ContactRepository
    {
        /// <summary>
        /// ZTYPE values as stored. ToZType passes these through unchanged and maps "Contact" and
        /// "Account" onto the stored values.
        /// </summary>
        private const string TypePerson = "Person";
        private const string TypeLead = "Lead";
        private const string TypeCompany = "Company";
        /// <summary>
        /// ZSYNCSTATUS values: SaveContact writes Pending and UpdateRecordsAsSynced writes Success.
        /// </summary>
        private const string SyncStatusPending = "Pending";
        private const string SyncStatusSuccess = "Success";

        /// <summary>
        /// Creates the repository over the content database that <paramref name="dbContextGenerator"/> opens.
        /// </summary>
        public ServiceContactRepository(Func<IContentDbContext> dbContextGenerator,
                                        IMetadataProvider metadataProvider,
                                        ISourcesProvider sourcesProvider,
                                        IVelririxLogFactory logFactory,
                                        IClientServiceProvider csp = null)
            : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Info("N-Tier Contact (Service-Side) Repo Created");
        }

        #region Create, update, delete

        /// <summary>
        /// Stores a contact that is not in the database yet, with its child rows.
        /// </summary>
        /// <returns>false when the contact is already stored or is not a contact.</returns>
        public override async Task<bool> Create<T>(T amo)
        {
            var contact = AsContact(amo, nameof(Create));
            if (contact == null)
            {
                return false;
            }

            // With insertOnly, a contact that is already stored makes SaveContact return false,
            // and no event is raised.
            var created = await SaveContact(contact, insertOnly: true);
            if (created)
            {
                NotifyModified(contact, DataModifiedEvent.ModificationType.Create);
            }

            return created;
        }

        /// <summary>
        /// Stores a contact made on this device: it is marked as pending sync before it is created.
        /// </summary>
        public override async Task<bool> InsertNewItem<T>(T item)
        {
            if (item == null)
            {
                return false;
            }

            // These flags are set before Create so that SaveContact sees GetNeedsSync true and
            // stores ZSYNCSTATUS "Pending", unless the contact is a merged one.
            item.SetNeedsSync(true);
            item.SetLastModifiedDate(DateTime.UtcNow);
            item.SetRecordSyncStatus(RecordSyncStatus.Pending);
            return await Create(item);
        }

        /// <summary>
        /// Replaces a stored contact and its child rows.
        /// </summary>
        /// <returns>false when the contact is not stored.</returns>
        public override async Task<bool> Update<T>(T amo)
        {
            var contact = AsContact(amo, nameof(Update));
            if (contact == null)
            {
                return false;
            }

            var updated = await SaveContact(contact, updateOnly: true);
            if (updated)
            {
                NotifyModified(contact, DataModifiedEvent.ModificationType.Edit);
            }

            return updated;
        }

        /// <summary>
        /// Inserts or updates each contact (the sync's merge) and raises one <see cref="DataModifiedEvent"/>.
        /// </summary>
        public override async Task<bool> MergeToDb<T>(IList<T> amos)
        {
            if (amos == null || amos.Count == 0)
            {
                return true;
            }

            var ok = true;
            var modified = new List<DataModifiedEvent.ModifiedItem>();
            foreach (var amo in amos)
            {
                // When isStop is set, the loop breaks. The contacts saved so far are still
                // announced, and ok covers only the ones processed.
                if (isStop)
                {
                    break;
                }

                var contact = AsContact(amo, nameof(MergeToDb));
                if (contact == null)
                {
                    ok = false;
                    continue;
                }

                // Read before the save so that the event can say Create or Edit. A failed read
                // falls back to false, which reports Create.
                var existed = await Exists(contact.GetRecordId());
                // Each contact is saved in its own Write, so a failure leaves earlier contacts
                // stored. ok turns false but the loop goes on.
                var saved = await SaveContact(contact);
                ok &= saved;
                if (saved)
                {
                    modified.Add(ModifiedItem(contact, existed ? DataModifiedEvent.ModificationType.Edit : DataModifiedEvent.ModificationType.Create));
                }
            }

            // One event covers all saved contacts; Notify skips it when none was saved.
            Notify(modified.ToArray());
            return ok;
        }

        /// <summary>
        /// Removes a contact and its child rows.
        /// </summary>
        public override async Task<bool> Delete<T>(T amo)
        {
            var contact = AsContact(amo, nameof(Delete));
            if (contact == null)
            {
                return false;
            }

            var id = contact.GetRecordId();
            var deleted = await Write(dbContext =>
            {
                var row = dbContext.ZCONTACT.FirstOrDefault(x => x.ZRECORDID == id);
                if (row == null)
                {
                    return false;
                }

                // The child rows go in the same save as the contact row.
                RemoveChildRows(dbContext, id);
                dbContext.ZCONTACT.Remove(row);
                return true;
            });

            if (deleted)
            {
                NotifyModified(contact, DataModifiedEvent.ModificationType.Delete);
            }

            return deleted;
        }

        /// <summary>
        /// Marks the records whose local change is not newer than the synced one as synced.
        /// </summary>
        public override async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap)
        {
            if (recordIdToLocalModifiedDateMap == null || recordIdToLocalModifiedDateMap.Count == 0)
            {
                return;
            }

            var ids = recordIdToLocalModifiedDateMap.Keys.ToList();
            await Write(dbContext =>
            {
                foreach (var row in dbContext.ZCONTACT.Where(x => ids.Contains(x.ZRECORDID)).ToList())
                {
                    // The ids came from the map's keys, so each matched row has an entry.
                    var localModDate = recordIdToLocalModifiedDateMap[row.ZRECORDID];
                    // A row changed locally after the synced time stays pending. Example: stored
                    // 200 and given 150 leaves the row as it is; stored 150 and given 200 marks it
                    // synced and stores 200.
                    if (row.ZLOCALMODIFIEDDATE == null || row.ZLOCALMODIFIEDDATE <= localModDate)
                    {
                        row.ZLOCALMODIFIEDDATE = localModDate;
                        row.ZNEEDSYNC = 0;
                        row.ZSYNCSTATUS = SyncStatusSuccess;
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// Removes the given merged (virtual) contacts that no original contact points at any more.
        /// </summary>
        /// <returns>The ids removed.</returns>
        public override async Task<IList<string>> DeleteUnusedMergedContacts(IList<string> recordIds)
        {
            if (recordIds == null || recordIds.Count == 0)
            {
                return new List<string>();
            }

            var ids = recordIds.ToList();
            var removed = new List<string>();
            await Write(dbContext =>
            {
                // A merged contact counts as used while some other row names it in ZMERGEDCONTACT.
                // Its own self-reference does not count.
                var used = dbContext.ZCONTACT.Where(x => ids.Contains(x.ZMERGEDCONTACT) && x.ZRECORDID != x.ZMERGEDCONTACT).Select(x => x.ZMERGEDCONTACT).Distinct().ToList();
                foreach (var row in dbContext.ZCONTACT.Where(x => ids.Contains(x.ZRECORDID)).ToList())
                {
                    if (used.Contains(row.ZRECORDID))
                    {
                        continue;
                    }

                    RemoveChildRows(dbContext, row.ZRECORDID);
                    dbContext.ZCONTACT.Remove(row);
                    removed.Add(row.ZRECORDID);
                }

                // Saves only when at least one row was removed.
                return removed.Count > 0;
            });

            // With nothing removed the array is empty, and Notify raises no event.
            Notify(removed.Select(id => new DataModifiedEvent.ModifiedItem { Id = id, Type = SharedConstants.META_CONTACT, Modification = DataModifiedEvent.ModificationType.Delete }).ToArray());
            return removed;
        }

        /// <summary>
        /// Points an original contact at another merged contact.
        /// </summary>
        public override async Task<bool> UpdateMergedContactRecordId(string recordId, string newMergedContactRecordId)
        {
            if (string.IsNullOrWhiteSpace(recordId))
            {
                return false;
            }

            return await Write(dbContext =>
            {
                var row = dbContext.ZCONTACT.FirstOrDefault(x => x.ZRECORDID == recordId);
                if (row == null)
                {
                    return false;
                }

                // The new id is stored as given; null clears the link.
                row.ZMERGEDCONTACT = newMergedContactRecordId;
                return true;
            });
        }

        /// <summary>
        /// Copies contacts of one type (all types when <paramref name="contactType"/> is null) under new record ids,
        /// with <paramref name="suffix"/> added to their names: test data for the developer console.
        /// </summary>
        /// <param name="count">Number of copies.</param>
        /// <param name="suffix">Text added to the names of the copies.</param>
        /// <param name="contactType">"Account", "Contact", "Lead" or null.</param>
        public override async Task Replicate(int count, string suffix, string contactType)
        {
            if (count < 1)
            {
                return;
            }

            // A null zType keeps every type.
            var zType = string.IsNullOrEmpty(contactType) ? null : contactType.ToDbZType();
            var sources = await Read(dbContext => dbContext.ZCONTACT.AsNoTracking()
                .Where(x => x.ZISTOMBSTONED == null || x.ZISTOMBSTONED == 0)
                .Where(x => zType == null || x.ZTYPE == zType)
                .OrderBy(x => x.ZSORTKEY)
                .ToList(), new List<ZCONTACT>());
            // Merged contacts are never copied. The filter runs before Take(count), so up to count
            // originals are used.
            var originals = sources.Where(x => !VelririxContactConverter.IsMergedContact(x)).Take(count).ToList();
            if (originals.Count == 0)
            {
                Logger.Info($"Replicate(): no {contactType ?? "contact"} to copy");
                return;
            }

            var copies = new List<IModelObject>();
            for (var i = 0; i < count; i++)
            {
                // The originals are reused in turn: 5 copies from 2 originals come from originals
                // 0, 1, 0, 1, 0. Each copy is converted fresh from the row, so no two copies share
                // an object.
                var contact = ToContacts(new[] { originals[i % originals.Count] }).FirstOrDefault();
                if (contact == null)
                {
                    continue;
                }

                // Child rows are loaded under the old id. AddChildRows later points them at the
                // new record id.
                await LoadChildTables(new[] { contact }, true, true);
                var remoteId = Guid.NewGuid().ToString();
                contact.SetRemoteId(remoteId);
                // The new record id is derived from the source id and a fresh remote id, so
                // MergeToDb inserts each copy as a new row.
                contact.SetRecordId(ModelHelper.GenerateRecordId(contact.GetSourceId(), remoteId), true);
                contact.SetMergedContactRecordId(null);
                contact.SetIsHidden(false);
                // Copies are not marked for sync, so they stay on this device.
                contact.SetNeedsSync(false);
                if (contact is Company company)
                {
                    company.SetName($"{company.GetName()} {suffix}");
                }
                else if (contact is AbstractPerson person)
                {
                    person.SetLastName($"{person.GetLastName()} {suffix}");
                }

                copies.Add(contact);
            }

            // Saved as one merge, so a single DataModifiedEvent covers all the copies.
            await MergeToDb(copies);
        }

        #endregion

        #region Single records

        /// <summary>
        /// Gets one contact with its child rows.
        /// </summary>
        /// <param name="recordId">Record id of the contact.</param>
        /// <param name="findHidden">Whether a hidden contact is returned.</param>
        /// <param name="skipMarkAsVisited">false to record the visit (recent contacts).</param>
        public override async Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true)
        {
            // This overload always loads addresses and fields.
            var contact = await GetContact(recordId, findHidden, true, true);
            if (contact != null && !skipMarkAsVisited)
            {
                await UpdateVisitedAt(contact, DateTime.UtcNow);
            }

            // A contact that is not a T gives default(T) instead of a cast exception.
            return contact is T item ? item : default(T);
        }

        /// <summary>
        /// Gets one contact, loading its addresses and fields only when asked (the reference picker).
        /// Emails, phones and relationships are always loaded.
        /// </summary>
        /// <param name="recordId">Record id of the contact.</param>
        /// <param name="withAddresses">Whether the addresses are loaded.</param>
        /// <param name="withFields">Whether the Salesforce fields are loaded.</param>
        /// <param name="findHidden">Whether a hidden contact is returned.</param>
        public override async Task<T> GetByRecordId<T>(string recordId, bool withAddresses, bool withFields, bool findHidden = true)
        {
            var contact = await GetContact(recordId, findHidden, withAddresses, withFields);
            return contact is T item ? item : default(T);
        }

        /// <summary>
        /// Gets the contact changed last on this device.
        /// </summary>
        public override async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited)
        {
            // Rows with a null ZLOCALMODIFIEDDATE never qualify. Hidden and merged contacts are
            // not filtered here.
            var contacts = await Load(dbContext => dbContext.ZCONTACT.AsNoTracking()
                .Where(x => x.ZLOCALMODIFIEDDATE != null)
                .OrderByDescending(x => x.ZLOCALMODIFIEDDATE), 1);
            var contact = contacts.FirstOrDefault();
            if (contact != null && !skipMarkAsVisited)
            {
                await UpdateVisitedAt(contact, DateTime.UtcNow);
            }

            return contact is T item ? item : default(T);
        }

        /// <summary>
        /// Gets the list item of one contact; a merged contact carries the list items of its originals.
        /// </summary>
        public override async Task<T> GetLiteContactByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true)
        {
            if (string.IsNullOrWhiteSpace(recordId))
            {
                return default(T);
            }

            var lite = (await LoadLite(dbContext => dbContext.ZCONTACT.AsNoTracking()
                .Where(x => x.ZRECORDID == recordId)
                .Where(x => findHidden || x.ZISHIDDEN == null || x.ZISHIDDEN == 0), 1)).FirstOrDefault();
            if (lite != null && !skipMarkAsVisited)
            {
                // Unix seconds, with 0 when the conversion gives null. UpdateVisitedAt keeps the
                // newer of the stored and the given time.
                await UpdateVisitedAt(new Dictionary<string, long> { { recordId, DateUtils.DateTimeToUnixTimeSeconds(DateTime.UtcNow) ?? 0 } });
            }

            return lite is T item ? item : default(T);
        }

        /// <summary>
        /// Gets the id of the merged contact that an original contact belongs to (null when it belongs to none).
        /// </summary>
        public override async Task<string> GetMergedContactId(string contactId)
        {
            if (string.IsNullOrWhiteSpace(contactId))
            {
                return null;
            }

            return await Read(dbContext => dbContext.ZCONTACT.AsNoTracking()
                .Where(x => x.ZRECORDID == contactId)
                .Select(x => x.ZMERGEDCONTACT)
                .FirstOrDefault(), null);
        }

        #endregion

        #region Lists

        /// <summary>
        /// Gets the contacts that are not tombstoned, by sort key. <paramref name="whereClause"/> and
        /// <paramref name="sortClause"/> are SQL over ZCONTACT; <paramref name="bindVars"/> bind @p0, @p1, ...
        /// </summary>
        public override async Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true, string sortClause = "", int limit = 100)
        {
            // A negative limit gives an empty list without querying. A limit of 0 runs the query
            // and also gives an empty list.
            if (limit < 0)
            {
                return new List<T>();
            }

            return Cast<T>(await Load(dbContext => ListQuery(dbContext, whereClause, bindVars, findHidden, sortClause), limit));
        }

        /// <summary>
        /// Gets the contacts that are neither hidden nor tombstoned.
        /// </summary>
        public override Task<IList<T>> GetAllNonHidden<T>(string whereClause = "", IList<string> bindVars = null, string sortClause = "", int limit = 100)
        {
            return GetAll<T>(whereClause, bindVars, false, sortClause, limit);
        }

        /// <summary>
        /// Gets the list items of the contacts that are not tombstoned; merged contacts carry their originals.
        /// </summary>
        public override async Task<IList<T>> GetAllLite<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true, string sortClause = "", int limit = 100)
        {
            if (limit < 0)
            {
                return new List<T>();
            }

            return (await LoadLite(dbContext => ListQuery(dbContext, whereClause, bindVars, findHidden, sortClause), limit)).OfType<T>().ToList();
        }

        /// <summary>
        /// Gets the contacts with the given record ids.
        /// </summary>
        public override async Task<IList<T>> GetMultiple<T>(IList<string> recordList)
        {
            if (recordList == null || recordList.Count == 0)
            {
                return new List<T>();
            }

            var ids = recordList.ToList();
            return Cast<T>(await Load(dbContext => dbContext.ZCONTACT.AsNoTracking().Where(x => ids.Contains(x.ZRECORDID))));
        }

        /// <summary>
        /// Gets the contacts visited last, newest first.
        /// </summary>
        public override async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit = 100)
        {
            if (limit < 0)
            {
                return new List<T>();
            }

            // ListQuery gets a null sortClause. This OrderByDescending then replaces its sort-key
            // order, so the newest visit comes first.
            return Cast<T>(await Load(dbContext => ListQuery(dbContext, whereClause, bindVars, false, null)
                .Where(x => x.ZVISITEDAT != null)
                .OrderByDescending(x => x.ZVISITEDAT), limit));
        }

        /// <summary>
        /// Gets the ids of the contacts visited last, newest first.
        /// </summary>
        public override async Task<IList<string>> GetRecentRecordsIdNonHidden(int limit = 10)
        {
            return (await GetRecentRecordsIdTimeNonHidden(limit)).Keys.ToList();
        }

        /// <summary>
        /// Gets the ids of the contacts visited last with the time of the visit (Unix seconds), newest first.
        /// </summary>
        public override async Task<IDictionary<string, long>> GetRecentRecordsIdTimeNonHidden(int limit = 10)
        {
            if (limit < 0)
            {
                return new Dictionary<string, long>();
            }

            var rows = await Read(dbContext => VisibleContacts(dbContext)
                .Where(x => x.ZVISITEDAT != null)
                .OrderByDescending(x => x.ZVISITEDAT)
                .Take(limit)
                .Select(x => new { x.ZRECORDID, x.ZVISITEDAT })
                .ToList()
                .Select(x => new KeyValuePair<string, long>(x.ZRECORDID, x.ZVISITEDAT ?? 0))
                .ToList(), new List<KeyValuePair<string, long>>());

            var recent = new Dictionary<string, long>();
            // If a record id appears twice, the first row is kept, which is the newer visit.
            // Calling Add on a duplicate would throw.
            foreach (var row in rows.Where(x => !recent.ContainsKey(x.Key)))
            {
                recent.Add(row.Key, row.Value);
            }

            return recent;
        }

        /// <summary>
        /// Gets the ids of the favourite contacts.
        /// </summary>
        public override async Task<IList<string>> GetFavoriteIds()
        {
            return await Read(dbContext => (IList<string>)VisibleContacts(dbContext)
                .Where(x => x.ZISFAVORITE == 1)
                .Select(x => x.ZRECORDID)
                .ToList(), new List<string>());
        }

        /// <summary>
        /// Gets the contacts changed on this device that wait for the sync, merged contacts left out.
        /// </summary>
        public override async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100)
        {
            // Below 1, not below 0: a limit of 0 returns early here.
            if (limit < 1)
            {
                return new List<T>();
            }

            // Loaded without a limit. Merged contacts are dropped in memory before Take, so limit
            // counts only non-merged contacts.
            var contacts = await Load(dbContext => dbContext.ZCONTACT.AsNoTracking()
                .Where(x => x.ZNEEDSYNC == 1)
                .OrderBy(x => x.ZLOCALMODIFIEDDATE));
            return Cast<T>(contacts.Where(x => !x.IsMergedContact()).Take(limit));
        }

        /// <summary>
        /// Finds the visible contacts whose name, company, title, email or phone contains <paramref name="term"/>.
        /// </summary>
        /// <param name="term">Text to look for; empty finds all.</param>
        /// <param name="subtypes">Contact types to keep ("Person", "Lead", "Company" or "Contact", "Lead", "Account"); empty keeps all.</param>
        /// <param name="whereClause">SQL over ZCONTACT, or empty.</param>
        /// <param name="bindVars">Values of @p0, @p1, ... in <paramref name="whereClause"/>.</param>
        public override async Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars)
        {
            // Lower-cased once. Names and emails are compared lower-cased; phone numbers are
            // compared as typed.
            var key = term?.Trim().ToLower();
            // Unknown type names are dropped. If none is known, types is empty and no type filter
            // applies.
            var types = (subtypes ?? new List<string>()).Select(ToZType).Where(x => x != null).ToList();

            return Cast<T>(await Load(dbContext =>
            {
                var query = ListQuery(dbContext, whereClause, bindVars, false, null);
                if (types.Count > 0)
                {
                    query = query.Where(x => types.Contains(x.ZTYPE));
                }

                if (string.IsNullOrEmpty(key))
                {
                    return query;
                }

                // Email and phone matches are collected first as contact record ids, then tested
                // with Contains against the contact query.
                var byEmail = dbContext.ZCONTACTEMAIL.AsNoTracking()
                    .Where(x => x.ZCONTACT != null && x.ZEMAIL != null && x.ZEMAIL.ToLower().Contains(key))
                    .Select(x => x.ZCONTACT)
                    .ToList();
                var byPhone = dbContext.ZCONTACTPHONE.AsNoTracking()
                    .Where(x => x.ZCONTACT != null && x.ZPHONENUMBER != null && x.ZPHONENUMBER.Contains(key))
                    .Select(x => x.ZCONTACT)
                    .ToList();
                // Distinct, so a contact matching on both an email and a phone is listed once.
                var byChild = byEmail.Concat(byPhone).Distinct().ToList();

                return query.Where(x =>
                    (x.ZNAME != null && x.ZNAME.ToLower().Contains(key)) ||
                    (x.ZFIRSTNAME != null && x.ZFIRSTNAME.ToLower().Contains(key)) ||
                    (x.ZLASTNAME != null && x.ZLASTNAME.ToLower().Contains(key)) ||
                    (x.ZCOMPANYNAME != null && x.ZCOMPANYNAME.ToLower().Contains(key)) ||
                    (x.ZJOBTITLE != null && x.ZJOBTITLE.ToLower().Contains(key)) ||
                    byChild.Contains(x.ZRECORDID));
            }));
        }

        /// <summary>
        /// Maps the record id of every stored contact to its name (account names for opportunities).
        /// </summary>
        public override async Task<Dictionary<string, string>> GetContactMap()
        {
            var rows = await Read(dbContext => dbContext.ZCONTACT.AsNoTracking()
                .Where(x => x.ZRECORDID != null && (x.ZISTOMBSTONED == null || x.ZISTOMBSTONED == 0))
                .Select(x => new { x.ZRECORDID, x.ZNAME })
                .ToList()
                .Select(x => new KeyValuePair<string, string>(x.ZRECORDID, x.ZNAME))
                .ToList(), new List<KeyValuePair<string, string>>());

            var map = new Dictionary<string, string>();
            foreach (var row in rows)
            {
                // The indexer is used instead of Add, so a duplicate record id keeps the last name
                // instead of throwing.
                map[row.Key] = row.Value;
            }

            return map;
        }

        /// <summary>
        /// Gets the visible contacts that came from one source.
        /// </summary>
        public override async Task<IList<T>> GetContactsBySourceIdNonHidden<T>(int sourceId)
        {
            return Cast<T>(await Load(dbContext => VisibleContacts(dbContext).Where(x => x.ZSOURCE == sourceId)));
        }

        /// <summary>
        /// Gets the contacts that have the email address (compared without case).
        /// </summary>
        public override async Task<IList<T>> GetContactsByEmail<T>(string email)
        {
            var key = email?.Trim().ToLower();
            if (string.IsNullOrEmpty(key))
            {
                return new List<T>();
            }

            return Cast<T>(await Load(dbContext =>
            {
                var ids = dbContext.ZCONTACTEMAIL.AsNoTracking()
                    .Where(x => x.ZCONTACT != null && ((x.ZEMAIL != null && x.ZEMAIL.ToLower() == key) || x.ZNORMALIZEDEMAIL == key))
                    .Select(x => x.ZCONTACT)
                    .Distinct()
                    .ToList();
                return dbContext.ZCONTACT.AsNoTracking().Where(x => ids.Contains(x.ZRECORDID));
            }));
        }

        /// <summary>
        /// Gets the contacts of the list (merged contacts in place of their originals) of the given types.
        /// </summary>
        /// <param name="contactTypes">Contact types ("Person", "Lead", "Company" or "Contact", "Lead", "Account").</param>
        /// <param name="withEmails">true to keep only contacts that have an email.</param>
        public override async Task<IList<T>> GetMergedContactsByTypes<T>(IList<string> contactTypes, bool withEmails)
        {
            var types = (contactTypes ?? new List<string>()).Select(ToZType).Where(x => x != null).ToList();

            return Cast<T>(await Load(dbContext => VisibleContacts(dbContext)
                .Where(x => types.Count == 0 || types.Contains(x.ZTYPE))
                .Where(x => !withEmails || x.ZHASEMAIL == 1)
                .OrderBy(x => x.ZSORTKEY)));
        }

        /// <summary>
        /// Gets the favourite contacts of the list.
        /// </summary>
        public override async Task<IList<T>> GetMergedFavoriteContacts<T>()
        {
            return Cast<T>(await Load(dbContext => VisibleContacts(dbContext)
                .Where(x => x.ZISFAVORITE == 1)
                .OrderBy(x => x.ZSORTKEY)));
        }

        /// <summary>
        /// Gets the persons of a company, as the list shows them (merged contacts in place of their originals).
        /// </summary>
        public override async Task<IList<T>> GetMergedContactsByCompanyRecordId<T>(string companyId)
        {
            if (string.IsNullOrWhiteSpace(companyId))
            {
                return new List<T>();
            }

            return Cast<T>(await Load(dbContext =>
            {
                var ids = dbContext.ZCONTACT.AsNoTracking()
                    .Where(x => x.ZCOMPANY == companyId && x.ZTYPE == TypePerson)
                    .Select(x => x.ZMERGEDCONTACT ?? x.ZRECORDID)
                    .Distinct()
                    .ToList();
                // Visibility is checked only on the final rows, so a hidden original still brings
                // in its visible merged contact.
                return VisibleContacts(dbContext).Where(x => ids.Contains(x.ZRECORDID)).OrderBy(x => x.ZSORTKEY);
            }));
        }

        /// <summary>
        /// Gets the original contacts of a merged contact with their child rows.
        /// </summary>
        public override async Task<IList<T>> GetOriginalContactsFullyLoaded<T>(string mergedContactId, bool findHidden)
        {
            if (string.IsNullOrWhiteSpace(mergedContactId))
            {
                return new List<T>();
            }

            return Cast<T>(await Load(dbContext => dbContext.ZCONTACT.AsNoTracking()
                .Where(x => x.ZMERGEDCONTACT == mergedContactId && x.ZRECORDID != mergedContactId)
                .Where(x => x.ZISTOMBSTONED == null || x.ZISTOMBSTONED == 0)
                .Where(x => findHidden || x.ZISHIDDEN == null || x.ZISHIDDEN == 0)));
        }

        /// <summary>
        /// Gets the contacts related to an account (its persons and the contacts whose account field names it),
        /// as the list shows them.
        /// </summary>
        public override async Task<IList<T>> GetAccountRelatedContacts<T>(string accountId)
        {
            if (string.IsNullOrWhiteSpace(accountId))
            {
                return new List<T>();
            }

            return Cast<T>(await Load(dbContext => AccountRelatedQuery(dbContext, accountId)));
        }

        /// <summary>
        /// Gets the list items of the contacts related to an account.
        /// </summary>
        public override async Task<IList<T>> GetAccountRelatedLiteContacts<T>(string accountId)
        {
            if (string.IsNullOrWhiteSpace(accountId))
            {
                return new List<T>();
            }

            return (await LoadLite(dbContext => AccountRelatedQuery(dbContext, accountId))).OfType<T>().ToList();
        }

        /// <summary>
        /// Not reached by any caller: contacts are indexed by the Cx repositories' query builder.
        /// </summary>
        public override Task<SearchIndexDetails> GetSearchIndexDetails()
        {
            throw new NotSupportedException("ServiceContactRepository.GetSearchIndexDetails: contacts are searched through CxQueryBuilder.");
        }

        #endregion

        #region Favourites, visits, sync

        /// <summary>
        /// Stores the visit of a contact (recent contacts) and raises a <see cref="RecordViewedEvent"/>.
        /// </summary>
        public override async Task UpdateVisitedAt(AbstractContact ac, DateTime utcDateTime)
        {
            if (ac == null || string.IsNullOrWhiteSpace(ac.GetRecordId()))
            {
                return;
            }

            // The in-memory time is set even when the store keeps a newer one.
            ac.SetVisitedAt(utcDateTime);
            await UpdateVisitedAt(new Dictionary<string, long> { { ac.GetRecordId(), DateUtils.DateTimeToUnixTimeSeconds(utcDateTime) ?? 0 } });
        }

        /// <summary>
        /// Stores visits (record id to Unix seconds), keeping the newer of the stored and the given time.
        /// </summary>
        public override async Task UpdateVisitedAt(IDictionary<string, long> contactsVisitedAt)
        {
            if (contactsVisitedAt == null || contactsVisitedAt.Count == 0)
            {
                return;
            }

            var ids = contactsVisitedAt.Keys.ToList();
            var viewed = new List<ZCONTACT>();
            await Write(dbContext =>
            {
                foreach (var row in dbContext.ZCONTACT.Where(x => ids.Contains(x.ZRECORDID)).ToList())
                {
                    var visitedAt = contactsVisitedAt[row.ZRECORDID];
                    // An equal or older time leaves the stored value and raises no event. Example:
                    // stored 1000 and given 900 changes nothing.
                    if (row.ZVISITEDAT == null || row.ZVISITEDAT < visitedAt)
                    {
                        row.ZVISITEDAT = visitedAt;
                        viewed.Add(row);
                    }
                }

                return viewed.Count > 0;
            }, invalidateCache: false);

            foreach (var row in viewed)
            {
                Notify(new RecordViewedEvent(row.ZRECORDID, ToAppType(row.ZTYPE)));
            }
        }

        /// <summary>
        /// Makes a contact a favourite or not and raises a <see cref="FavoriteEvent"/>.
        /// </summary>
        public override async Task UpdateFavorite<T>(T contact, bool isFavorite)
        {
            var id = contact?.GetRecordId();
            if (string.IsNullOrWhiteSpace(id))
            {
                return;
            }

            (contact as IContact)?.SetIsFavorite(isFavorite);
            await SetFavorite(new[] { id }, isFavorite);
        }

        /// <summary>
        /// Makes contacts favourites and raises a <see cref="FavoriteEvent"/>.
        /// </summary>
        public override async Task MakeFavorite(IList<string> contactIds)
        {
            if (contactIds == null || contactIds.Count == 0)
            {
                return;
            }

            await SetFavorite(contactIds.ToArray(), true);
        }

        /// <summary>
        /// Gets the server records (CUDL JSON) of the contacts that wait for the sync.
        /// </summary>
        public override async Task<JObject[]> GetSyncPendingItems()
        {
            // int.MaxValue, so every pending non-merged contact is sent.
            var contacts = await GetRecordsToSyncFullyLoaded<IContact>(int.MaxValue);
            return contacts.Select(x => x.ToJson()).Select(RepoUtils.RemoveEmptyDivision).ToArray();
        }

        /// <summary>
        /// Marks contacts as sent to the server.
        /// </summary>
        public override async Task MarkPendingSyncsDone(IList<string> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return;
            }

            var list = ids.ToList();
            await Write(dbContext =>
            {
                foreach (var row in dbContext.ZCONTACT.Where(x => list.Contains(x.ZRECORDID)).ToList())
                {
                    row.ZNEEDSYNC = 0;
                }

                // Saves even when no id matched.
                return true;
            }, invalidateCache: false);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Casts a model object to a contact with a record id, logging why when it can't.
        /// </summary>
        private AbstractContact AsContact<T>(T amo, string caller)
        {
            // A null amo fails this test as well and is logged with an empty type name.
            if (!(amo is AbstractContact contact))
            {
                var message = $"{caller}<{amo?.GetType()}>(): not a contact";
                Logger.Error(message, new InvalidCastException(message));
                return null;
            }

            if (string.IsNullOrWhiteSpace(contact.GetRecordId()))
            {
                var message = $"{caller}<{amo.GetType()}>(): record id is invalid";
                Logger.Error(message, new ArgumentException(message));
                return null;
            }

            return contact;
        }

        private static IList<T> Cast<T>(IEnumerable<AbstractContact> contacts)
        {
            return contacts.OfType<T>().ToList();
        }

        /// <summary>
        /// The contacts that are neither hidden nor tombstoned.
        /// </summary>
        private static IQueryable<ZCONTACT> VisibleContacts(IContentDbContext dbContext)
        {
            return dbContext.ZCONTACT.AsNoTracking()
                .Where(x => (x.ZISTOMBSTONED == null || x.ZISTOMBSTONED == 0) && (x.ZISHIDDEN == null || x.ZISHIDDEN == 0));
        }

        /// <summary>
        /// The list query: contacts not tombstoned, not the originals of a merged contact (and not hidden unless
        /// <paramref name="findHidden"/>), ordered by
        /// <paramref name="sortClause"/> or the sort key, narrowed by the SQL <paramref name="whereClause"/>.
        /// </summary>
        private static IQueryable<ZCONTACT> ListQuery(IContentDbContext dbContext, string whereClause, IList<string> bindVars, bool findHidden, string sortClause)
        {
            IQueryable<ZCONTACT> query;
            // With no clauses the whole query stays in SQL. With either clause, the raw SQL runs
            // and is materialized, and every later filter, Take and ordering runs in memory.
            if (string.IsNullOrWhiteSpace(whereClause) && string.IsNullOrWhiteSpace(sortClause))
            {
                query = dbContext.ZCONTACT.AsNoTracking().OrderBy(x => x.ZSORTKEY);
            }
            else
            {
                // whereClause and sortClause go into the SQL text as given; values reach it as
                // parameters only through bindVars.
                var sql = "SELECT * FROM ZCONTACT"
                          + (string.IsNullOrWhiteSpace(whereClause) ? string.Empty : $" WHERE {whereClause}")
                          + (string.IsNullOrWhiteSpace(sortClause) ? " ORDER BY ZSORTKEY" : $" ORDER BY {sortClause}");
                var parameters = (bindVars ?? new List<string>()).Cast<object>().ToArray();
                query = dbContext.ZCONTACT.SqlQuery(sql, parameters).AsNoTracking().ToList().AsQueryable();
            }

            // Drops originals whose ZMERGEDCONTACT names another row. A merged contact names
            // itself, so it stays.
            query = query.Where(x => (x.ZISTOMBSTONED == null || x.ZISTOMBSTONED == 0)
                && (string.IsNullOrEmpty(x.ZMERGEDCONTACT) || x.ZMERGEDCONTACT == x.ZRECORDID));
            return findHidden ? query : query.Where(x => x.ZISHIDDEN == null || x.ZISHIDDEN == 0);
        }

        /// <summary>
        /// The visible contacts related to an account: its persons and the contacts whose account relationship names it,
        /// each original replaced by its merged contact.
        /// </summary>
        private static IQueryable<ZCONTACT> AccountRelatedQuery(IContentDbContext dbContext, string accountId)
        {
            var accountKey = SharedConstants.FIELD_ACCOUNTID;
            // Contacts whose relationship under the account-id key names this account.
            var related = dbContext.ZCONTACTRELATIONSHIP.AsNoTracking()
                .Where(x => x.ZKEY == accountKey && x.ZIDENTIFIER == accountId)
                .Select(x => x.ZCONTACT)
                .ToList();
            var ids = dbContext.ZCONTACT.AsNoTracking()
                .Where(x => x.ZRECORDID != accountId && (x.ZCOMPANY == accountId || related.Contains(x.ZRECORDID)))
                .Select(x => x.ZMERGEDCONTACT ?? x.ZRECORDID)
                .Distinct()
                .ToList();
            return VisibleContacts(dbContext).Where(x => ids.Contains(x.ZRECORDID)).OrderBy(x => x.ZSORTKEY);
        }

        /// <summary>
        /// Maps app contact types ("Contact", "Account", "Lead") and ZTYPE values to ZTYPE values; null for others.
        /// </summary>
        private static string ToZType(string type)
        {
            switch (type)
            {
                case TypePerson:
                case TypeLead:
                case TypeCompany:
                    return type;
                case "Contact":
                case "Account":
                    return type.ToDbZType();
                default:
                    return null;
            }
        }

        private static string ToAppType(string zType)
        {
            // Values that are not a known ZTYPE are returned unchanged.
            return zType == TypePerson || zType == TypeLead || zType == TypeCompany ? zType.ToAppType() : zType;
        }

        /// <summary>
        /// Converts rows to contacts, skipping (and logging) rows of no known contact type.
        /// </summary>
        private List<AbstractContact> ToContacts(IEnumerable<ZCONTACT> rows)
        {
            var contacts = new List<AbstractContact>();
            foreach (var row in rows)
            {
                try
                {
                    // A row that converts to no AbstractContact is skipped without a log. A
                    // throwing conversion is logged and skipped, so one bad row does not empty the
                    // list.
                    if (VelririxContactConverter.ConvertDbToItem(row) is AbstractContact contact)
                    {
                        contacts.Add(contact);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error($"Contact {row.ZRECORDID} skipped: {e.Message}", e);
                }
            }

            return contacts;
        }

        /// <summary>
        /// Runs a query on a new context off the calling thread; logs and returns <paramref name="fallback"/> on failure.
        /// </summary>
        private async Task<TResult> Read<TResult>(Func<IContentDbContext, TResult> query, TResult fallback)
        {
            return await Task.Run(() =>
            {
                try
                {
                    using (var dbContext = DbContextGenerator())
                    {
                        if (dbContext == null)
                        {
                            // Thrown so that a null context is logged and gives the fallback like
                            // any other failure.
                            throw new NoDbConnectionException();
                        }

                        // query has to materialize its result here. An unrun IQueryable would be
                        // run after the context is disposed.
                        return query(dbContext);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error($"Caught {e.GetType()}: {e.Message}", e);
                    return fallback;
                }
            });
        }

        /// <summary>
        /// Runs a change under the contacts lock and saves it when <paramref name="change"/> returns true;
        /// the child-table cache is dropped after a save unless <paramref name="invalidateCache"/> is false.
        /// </summary>
        private async Task<bool> Write(Func<IContentDbContext, bool> change, bool invalidateCache = true)
        {
            var saved = await Task.Run(async () =>
            {
                try
                {
                    using (var dbContext = DbContextGenerator())
                    {
                        if (dbContext == null)
                        {
                            throw new NoDbConnectionException();
                        }

                        // Every write of this repository runs under the DbLockName lock, so the
                        // change and its save see one state.
                        using (await dbContext.Lock(DbLockName))
                        {
                            // On false nothing is saved; the tracked changes are discarded with
                            // the context.
                            if (!change(dbContext))
                            {
                                return false;
                            }

                            dbContext.SaveChanges();
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error($"Caught {e.GetType()}: {e.Message}", e);
                    return false;
                }
            });

            // The cache is dropped only after a successful save, once the lock is released.
            if (saved && invalidateCache)
            {
                InvalidateChildTableCache();
            }

            return saved;
        }

        private async Task<bool> Exists(string recordId)
        {
            return await Read(dbContext => dbContext.ZCONTACT.Any(x => x.ZRECORDID == recordId), false);
        }

        /// <summary>
        /// Loads the contacts of a query (at most <paramref name="limit"/>) with their child rows.
        /// </summary>
        private async Task<List<AbstractContact>> Load(Func<IContentDbContext, IQueryable<ZCONTACT>> query, int limit = int.MaxValue, bool withAddresses = true, bool withFields = true)
        {
            // Take runs before conversion, so rows skipped by ToContacts make the result shorter
            // than limit.
            var rows = await Read(dbContext => query(dbContext).Take(limit).ToList(), new List<ZCONTACT>());
            var contacts = ToContacts(rows);
            await LoadChildTables(contacts, withAddresses, withFields);
            return contacts;
        }

        private async Task<AbstractContact> GetContact(string recordId, bool findHidden, bool withAddresses, bool withFields)
        {
            if (string.IsNullOrWhiteSpace(recordId))
            {
                return null;
            }

            var contacts = await Load(dbContext => dbContext.ZCONTACT.AsNoTracking()
                .Where(x => x.ZRECORDID == recordId)
                .Where(x => findHidden || x.ZISHIDDEN == null || x.ZISHIDDEN == 0), 1, withAddresses, withFields);
            return contacts.FirstOrDefault();
        }

        /// <summary>
        /// Loads the list items of a query; a merged contact gets the list items of its originals.
        /// </summary>
        private async Task<List<IContactLite>> LoadLite(Func<IContentDbContext, IQueryable<ZCONTACT>> query, int limit = int.MaxValue)
        {
            return await Read(dbContext =>
            {
                var rows = query(dbContext).Take(limit).ToList();
                var mergedIds = rows.Where(VelririxContactConverter.IsMergedContact).Select(x => x.ZRECORDID).ToList();
                var originals = mergedIds.Count == 0
                    ? new List<ZCONTACT>()
                    : dbContext.ZCONTACT.AsNoTracking()
                        .Where(x => mergedIds.Contains(x.ZMERGEDCONTACT) && (x.ZISTOMBSTONED == null || x.ZISTOMBSTONED == 0))
                        .ToList();
                // Leaves out the merged contact's self-reference so that it is not listed among
                // its own originals.
                var originalsByMerged = originals.Where(x => !mergedIds.Contains(x.ZRECORDID)).ToLookup(x => x.ZMERGEDCONTACT);

                var items = new List<IContactLite>();
                foreach (var row in rows)
                {
                    var lite = ToLite(row);
                    if (lite == null)
                    {
                        continue;
                    }

                    if (lite is ContactLite contactLite && contactLite.IsMergedContact)
                    {
                        contactLite.OriginalLiteContacts = originalsByMerged[row.ZRECORDID].Select(ToLite).Where(x => x != null).ToList();
                    }

                    items.Add(lite);
                }

                return items;
            }, new List<IContactLite>());
        }

        private IContactLite ToLite(ZCONTACT row)
        {
            try
            {
                return VelririxContactConverter.ConvertDbToLiteItem(row);
            }
            catch (Exception e)
            {
                Logger.Error($"Contact {row.ZRECORDID} skipped: {e.Message}", e);
                return null;
            }
        }

        /// <summary>
        /// Fills the contacts' emails, phones, relationships and, when asked, addresses and fields from the cached
        /// child tables, then brings their fields in step with their columns.
        /// </summary>
        private async Task LoadChildTables(IList<AbstractContact> contacts, bool withAddresses, bool withFields)
        {
            // An empty list skips the cache initialization.
            if (contacts.Count == 0)
            {
                return;
            }

            try
            {
                await AssureChildTableCacheSetIsInitialized();
            }
            catch (Exception e)
            {
                Logger.Error($"Child tables not loaded: {e.Message}", e);
                // Rethrown, not swallowed as in Read, so the failure reaches whoever called Load.
                throw;
            }

            var ids = new HashSet<string>(contacts.Select(x => x.GetRecordId()));
            // With withAddresses false the lookup is empty and SetAddressList is not called, so
            // the addresses keep whatever the row conversion gave.
            var addresses = (ChildSet.Addresses ?? Enumerable.Empty<ZADDRESS>()).Where(x => withAddresses && ids.Contains(x.ZCONTACT)).ToLookup(x => x.ZCONTACT);
            var emails = (ChildSet.Emails ?? Enumerable.Empty<ZCONTACTEMAIL>()).Where(x => ids.Contains(x.ZCONTACT)).ToLookup(x => x.ZCONTACT);
            var phones = (ChildSet.Phones ?? Enumerable.Empty<ZCONTACTPHONE>()).Where(x => ids.Contains(x.ZCONTACT)).ToLookup(x => x.ZCONTACT);
            var fields = (ChildSet.Fields ?? Enumerable.Empty<ZCONTACTFIELD>()).Where(x => withFields && ids.Contains(x.ZCONTACT)).ToLookup(x => x.ZCONTACT);
            var relations = (ChildSet.Relations ?? Enumerable.Empty<ZCONTACTRELATIONSHIP>()).Where(x => ids.Contains(x.ZCONTACT)).ToLookup(x => x.ZCONTACT);

            foreach (var contact in contacts)
            {
                // When isStop is set, the remaining contacts are returned without their child
                // rows.
                if (isStop)
                {
                    break;
                }

                var id = contact.GetRecordId();
                contact.SetClientServicesProviders(ServiceProvider);
                if (withAddresses)
                {
                    contact.SetAddressList(addresses[id].Select(VelririxAddressConverter.ConvertDbToItem).ToList());
                }

                contact.SetEmailList(emails[id].Select(VelririxEmailConverter.ConvertDbToItem).ToList());
                contact.SetPhoneList(phones[id].Select(VelririxPhoneConverter.ConvertDbToItem).ToList());
                contact.SetRelationships(relations[id].Select(VelririxContactRelationshipConverter.ConvertDbToItem).ToList());
                // Field values are applied after the lists, and Synchronize runs last to bring the
                // fields in step with the columns.
                foreach (var field in fields[id].Select(VelririxContactFieldConverter.ConvertDbToItem))
                {
                    contact.SetProperty(field.GetKey(), field.GetValue());
                }

                Resolver.Synchronize(contact);
            }
        }

        /// <summary>
        /// Stores a contact row and replaces its child rows.
        /// </summary>
        /// <param name="contact">The contact.</param>
        /// <param name="insertOnly">true to store only a contact that is not stored yet.</param>
        /// <param name="updateOnly">true to store only a contact that is stored already.</param>
        /// <returns>Whether the contact was stored.</returns>
        private async Task<bool> SaveContact(AbstractContact contact, bool insertOnly = false, bool updateOnly = false)
        {
            var id = contact.GetRecordId();
            // Runs before the write, outside the lock, so the stored columns and fields agree.
            Resolver.Synchronize(contact);

            return await Write(dbContext =>
            {
                var row = dbContext.ZCONTACT.FirstOrDefault(x => x.ZRECORDID == id);
                // With both flags false the contact is inserted or updated, which is how MergeToDb
                // uses it.
                if ((row != null && insertOnly) || (row == null && updateOnly))
                {
                    return false;
                }

                if (row == null)
                {
                    row = VelririxContactConverter.ConvertItemToDb(contact);
                    dbContext.ZCONTACT.Add(row);
                }
                else
                {
                    VelririxContactConverter.UpdateItem(row, contact);
                    // Existing child rows are deleted and added again from the contact, so rows
                    // the contact no longer holds disappear.
                    RemoveChildRows(dbContext, id);
                }

                // Merged contacts are never marked Pending. A contact that does not need sync
                // keeps its stored status.
                if (contact.GetNeedsSync() == true && !contact.IsMergedContact())
                {
                    row.ZSYNCSTATUS = SyncStatusPending;
                }

                AddChildRows(dbContext, contact);
                return true;
            });
        }

        private static void RemoveChildRows(IContentDbContext dbContext, string id)
        {
            dbContext.ZADDRESS.RemoveRange(dbContext.ZADDRESS.Where(x => x.ZCONTACT == id));
            dbContext.ZCONTACTEMAIL.RemoveRange(dbContext.ZCONTACTEMAIL.Where(x => x.ZCONTACT == id));
            dbContext.ZCONTACTPHONE.RemoveRange(dbContext.ZCONTACTPHONE.Where(x => x.ZCONTACT == id));
            dbContext.ZCONTACTFIELD.RemoveRange(dbContext.ZCONTACTFIELD.Where(x => x.ZCONTACT == id));
            dbContext.ZCONTACTRELATIONSHIP.RemoveRange(dbContext.ZCONTACTRELATIONSHIP.Where(x => x.ZCONTACT == id));
        }

        /// <summary>
        /// Adds the child rows of a contact, each pointed at the contact's record id.
        /// </summary>
        private static void AddChildRows(IContentDbContext dbContext, AbstractContact contact)
        {
            var id = contact.GetRecordId();

            var addresses = contact.GetCopyOfAddressList().Select(VelririxAddressConverter.ConvertItemToDb).Where(x => x != null).ToList();
            // ZCONTACT is overwritten, so child rows always point at the contact's current record
            // id, as copies made by Replicate need.
            addresses.ForEach(x => x.ZCONTACT = id);
            dbContext.ZADDRESS.AddRange(addresses);

            var emails = contact.GetCopyOfEmailList().Select(VelririxEmailConverter.ConvertItemToDb).ToList();
            emails.ForEach(x => x.ZCONTACT = id);
            dbContext.ZCONTACTEMAIL.AddRange(emails);

            var phones = contact.GetCopyOfPhoneList().Select(VelririxPhoneConverter.ConvertItemToDb).Where(x => x != null).ToList();
            phones.ForEach(x => x.ZCONTACT = id);
            dbContext.ZCONTACTPHONE.AddRange(phones);

            var relations = contact.GetRelationships().Select(VelririxContactRelationshipConverter.ConvertItemToDb).Where(x => x != null).ToList();
            relations.ForEach(x => x.ZCONTACT = id);
            dbContext.ZCONTACTRELATIONSHIP.AddRange(relations);

            // Fields with blank keys are skipped. The others are stored with the contact id and a
            // null value when the property is null.
            dbContext.ZCONTACTFIELD.AddRange(contact.FieldCollection
                .Where(x => !string.IsNullOrWhiteSpace(x.Key))
                .Select(x => VelririxContactFieldConverter.ConvertItemToDb(new ModelField(id, 0, x.Key, x.Value?.GetValue()))));
        }

        private async Task SetFavorite(string[] ids, bool isFavorite)
        {
            var value = isFavorite ? 1 : 0;
            var changed = await Write(dbContext =>
            {
                foreach (var row in dbContext.ZCONTACT.Where(x => ids.Contains(x.ZRECORDID)).ToList())
                {
                    row.ZISFAVORITE = value;
                }

                // Returns true whatever matched, so the event names every id given.
                return true;
            }, invalidateCache: false);

            if (changed)
            {
                Notify(new FavoriteEvent(isFavorite, ids));
            }
        }

        private static DataModifiedEvent.ModifiedItem ModifiedItem(AbstractContact contact, DataModifiedEvent.ModificationType modification)
        {
            return new DataModifiedEvent.ModifiedItem
            {
                Id = contact.GetRecordId(),
                Type = ToAppType(contact.GetSalesforceType()),
                Modification = modification,
                SyncStatus = contact.GetRecordSyncStatus().ToString()
            };
        }

        private void NotifyModified(AbstractContact contact, DataModifiedEvent.ModificationType modification)
        {
            Notify(ModifiedItem(contact, modification));
        }

        private void Notify(params DataModifiedEvent.ModifiedItem[] items)
        {
            if (items.Length > 0)
            {
                Notify(new DataModifiedEvent(items));
            }
        }

        private void Notify(AppEventData e)
        {
            try
            {
                // Delivery failures are logged and never thrown, so a stored change is not
                // reported as failed.
                ServiceProvider?.GetParent()?.AppEvents?.NotifyEvent(e);
            }
            catch (Exception ex)
            {
                Logger.Error($"{e.Event} not sent: {ex.Message}", ex);
            }
        }

        #endregion
    }
}
