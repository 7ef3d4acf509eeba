/*
 * Keeps a flat observable list of contact rows interleaved with one header per letter group, and
 * maintains it incrementally. Two dictionaries cache each header's position in Items and the row
 * count under each group. Add and Remove shift these caches by hand in the common case and rebuild
 * both from Items whenever a header appears or disappears. UpdateGroup moves a row whose group may
 * have changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ViewModel.Models.Contact
{
    public class ContactListVm
    {
        /// <summary>
        /// Checked by Add only; rows that fail it are dropped without notice.
        /// </summary>
        private readonly Predicate<ContactListItem> _isSupportedType;

        public ObservableCollection<IListViewItem> Items { get; } = new ObservableCollection<IListViewItem>();
        
        private Dictionary<string, int> _groupHeadersIndex = new Dictionary<string, int>();
        private Dictionary<string, int> _groupItemsCount = new Dictionary<string, int>();

        public ContactListVm(Predicate<ContactListItem> isSupportedType)
        {
            _isSupportedType = isSupportedType ?? throw new InvalidEnumArgumentException("isSupportedType can't be null");
        }

        public void Init(IEnumerable<ContactListItem> contacts)
        {
            _groupHeadersIndex.Clear();
            _groupItemsCount.Clear();
            // GroupBy keeps groups in first-appearance order and rows in input order, so contacts
            // must arrive already sorted for the headers and rows to come out in order.
            var group = contacts.GroupBy(c => c.GroupName);
            foreach (var subgroup in group)
            {
                Items.Add(new ContactGroupHeader(subgroup.Key));
                foreach (var item in subgroup)
                {
                    Items.Add(item);
                }
            }
            CreateGroupHeaderIndex();
        }

        public void Add(ContactListItem contact)
        {
            if (_isSupportedType(contact) == false) return;

            var groupName = contact.GroupName;
            if (_groupHeadersIndex.ContainsKey(groupName))
            {
                var groupHeaderIndex = _groupHeadersIndex[groupName];
                // Scans only this group's rows, from just after its header to its last row, and
                // stops at the first row whose LeftTitle sorts after the new one. Example: header
                // at 5, rows "Al", "Bo", "Di" at 6 to 8, new "Cy" stops at 8; if no row sorts
                // later, i ends at 9, just past the group.
                var i = groupHeaderIndex + 1;
                var j = groupHeaderIndex + _groupItemsCount[groupName];
                for(; i <= j; i++)
                {
                    if (!(Items[i] is ContactListItem item)) continue;
                    if (string.Compare(contact.LeftTitle, item.LeftTitle, StringComparison.InvariantCultureIgnoreCase) < 0) break;
                }
                InsertAt(contact, i);
                _groupItemsCount[groupName]++;
                foreach (var item in _groupHeadersIndex.Where(c => c.Value > groupHeaderIndex).ToList())
                {
                    _groupHeadersIndex[item.Key]++;
                }
            }
            else
            {
                var index = InsertGroupHeader(groupName);
                InsertAt(contact, index + 1);
                // A new header shifts everything after it, so both caches are rebuilt from Items
                // rather than adjusted.
                CreateGroupHeaderIndex();
            }
        }

        public void Remove(ContactListItem contact)
        {
            if (!Items.Contains(contact)) return;
            Items.Remove(contact);

            // Uses the row's current GroupName, so its group must not have changed since it was
            // added; UpdateGroup covers that case.
            _groupItemsCount[contact.GroupName]--;

            if (_groupItemsCount[contact.GroupName] > 0)
            {
                var groupHeaderIndex = _groupHeadersIndex[contact.GroupName];
                foreach (var item in _groupHeadersIndex.Where(c => c.Value > groupHeaderIndex).ToList())
                {
                    _groupHeadersIndex[item.Key]--;
                }
            }
            else
            {
                // The group's last row is gone, so its empty header is dropped and both caches are
                // rebuilt.
                RemoveExtraGroupHeaders();
            }
        }

        private void InsertAt(IListViewItem contact, int index)
        {
            Items.Insert(index, contact);
        }

        private int InsertGroupHeader(string groupName)
        {
            // Takes the first cached header, in dictionary enumeration order, whose name sorts
            // after the new one and inserts before it; when there is none, the header goes at the
            // end.
            var prevHeader = _groupHeadersIndex.FirstOrDefault(c => string.Compare(groupName, c.Key, StringComparison.InvariantCultureIgnoreCase) < 0);
            var index = prevHeader.Key == null ? Items.Count : prevHeader.Value;
            _groupHeadersIndex.Add(groupName, index);
            Items.Insert(index, new ContactGroupHeader(groupName));
            return index;
        }

        private void CreateGroupHeaderIndex()
        {
            _groupHeadersIndex.Clear();
            // ToDictionary throws ArgumentException if two headers share a name, so each group may
            // have at most one header.
            _groupHeadersIndex = Items.Select((c, i) => new { c, i }).Where(c => c.c is ContactGroupHeader)
                .Select(c => new { GroupName = ((ContactGroupHeader) c.c).GroupName, c.i })
                .ToDictionary(c => c.GroupName, c => c.i);

            _groupItemsCount.Clear();
            _groupItemsCount = Items.Where(c => c is ContactListItem).Select(c => new { contactListItem = (ContactListItem) c })
                .GroupBy(c => c.contactListItem.GroupName)
                .Select(c => new { c.Key, Items = c.ToList() })
                .ToDictionary(c => c.Key, c => c.Items.Count);
        }

        private void RemoveExtraGroupHeaders()
        {
            var contactGroups = Items.Where(c => c is ContactListItem).Select(c => new { contactListItem = (ContactListItem)c })
                .GroupBy(c => c.contactListItem.GroupName).Select(c => new {c.Key, Items = c.ToList()})
                .ToDictionary(c => c.Key);

             var headerGroups = Items.Where(c => c is ContactGroupHeader).Select(c => new { contactGroupHeader = (ContactGroupHeader)c })
                .ToDictionary(c => c.contactGroupHeader.GroupName, c => c.contactGroupHeader);

            foreach (var groupName in headerGroups.Keys)
            {
                if (contactGroups.ContainsKey(groupName)) continue;
                Items.Remove(headerGroups[groupName]);
            }
            CreateGroupHeaderIndex();
        }

        public void UpdateGroup(ContactListItem item)
        {
            if (!Items.Contains(item)) return;
            // Removes the row without touching the caches; RemoveExtraGroupHeaders rebuilds them
            // from Items, then Add files the row under its current GroupName, subject to the type
            // filter.
            Items.Remove(item);
            RemoveExtraGroupHeaders();
            Add(item);
        }
    }
}
