/*
 * Records what changed on a record: changed property keys, changed reference keys and, per array
 * field, which child rows were added, updated or deleted, with ToChangedArrayField sorting new
 * properties into those buckets by comparing them against the old fields.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    public class ChangeResult
    {
        public class ChangedArrayField
        {
            public List<IRecordInChildTable> Updated = new List<IRecordInChildTable>();
            public List<IRecordInChildTable> Deleted = new List<IRecordInChildTable>();
            public List<IRecordInChildTable> Added = new List<IRecordInChildTable>();

            public bool HasChanges()
            {
                return Updated.Any() || Deleted.Any() || Added.Any();
            }
        }
        public List<string> PropertyKeys = new List<string>();
        public List<string> ReferenceKeys = new List<string>();
        public Dictionary<string, ChangedArrayField> ArrayChanges = new Dictionary<string, ChangedArrayField>();
        /// <summary>
        /// An ArrayChanges entry counts as a change by its presence alone, even when its
        /// ChangedArrayField.HasChanges is false.
        /// </summary>
        public bool HasChanges()
        {
            return PropertyKeys.Any() || ReferenceKeys.Any() || ArrayChanges.Keys.Any();
        }

        public enum ChangeType
        {
            Invalid, Update, Delete, Insert, Unknown
        };

        /// <summary>
        /// Only properties whose key is in changedKeys are classified: an empty property is Deleted
        /// if its key existed in the old fields and dropped otherwise, a non-empty one is Added
        /// when new and Updated when it existed; a null allOldFields means nothing existed, so
        /// every non-empty changed property is Added.
        /// </summary>
        public static ChangedArrayField ToChangedArrayField(List<ModelField> allOldFields, Collection<ModelProperty> allNewProperties, List<string> changedKeys)
        {
            ChangedArrayField changes = new ChangedArrayField();
            foreach (ModelProperty newProperty in allNewProperties)
            {
                string key = newProperty.GetKey();
                if (!changedKeys.Contains(key))
                {
                    continue;
                }
                bool exisiting = allOldFields != null && Exists(allOldFields, key);
                if (newProperty.IsEmpty())
                {
                    if (exisiting)
                    {
                        changes.Deleted.Add(newProperty);
                    }
                    continue;
                }
                if (!exisiting)
                {
                    changes.Added.Add(newProperty);
                    continue;
                }
                changes.Updated.Add(newProperty);
            }
            return changes;
        }

        /// <summary>
        /// Matches keys with ordinal, case-sensitive string equality.
        /// </summary>
        private static bool Exists(List<ModelField> fields, string key)
        {
            foreach (ModelField field in fields)
            {
                if (key.Equals(field.GetKey()))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
