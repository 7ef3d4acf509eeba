/*
 * Tracks edits to an activity item's custom fields and shows or hides the WhatId field as the
 * WhoId reference changes. OnViewCreated records the current value of every changed field and
 * reference field in _preFilledValues, and IsDirty later compares against that record, so
 * OnViewCreated must run first or every changed key counts as dirty. SetReferenceFieldValueAsync
 * removes WhatId from the shared field list for a "Lead" and puts it back at its old index for a
 * "Contact". It then fills an empty WhatId from the person's company through the caller's callback
 * and records that value so it is not reported as an edit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Shared.Constants;
using Shared.Models.ActivityItem;
using Shared.Models.Model;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.MetaData;

namespace ViewModel.ActivityItems
{
    public class ActivityCreateEditHelper
    {
        private readonly IActivityItem _iActivityItem;
        /// <summary>
        /// Holds the removed WhatId field while it is hidden; null while it is shown.
        /// </summary>
        Field _whatIdField;
        /// <summary>
        /// Position the hidden field had in allField, used to put it back in the same place.
        /// </summary>
        int _whatIdFieldIndex;
        /// <summary>
        /// Values keyed by field name that IsDirty treats as unchanged.
        /// </summary>
        readonly Dictionary<string, object> _preFilledValues = new Dictionary<string, object>();

        public ActivityCreateEditHelper(IActivityItem iActivityItem)
        {
            _iActivityItem = iActivityItem;
        }

        /// <summary>
        /// This happens after all the fields have been set on the activity item.
        /// </summary>
        public void OnCreateFields()
        {
            // Drops the hidden field without putting it back, so a later Contact selection looks
            // WhatId up in the list instead.
            _whatIdField = null;
        }

        public void OnViewCreated()
        {
            // A direct cast, so an item of any other type throws InvalidCastException.
            var velririxCustomFieldsActivityItem = (VelririxCustomFieldsActivityItem) _iActivityItem.GetVelririxActivityItem();
            var fieldPropertyChanges = velririxCustomFieldsActivityItem.GetFieldPropertyChanges();
            var referenceFieldPropertyChanges = velririxCustomFieldsActivityItem.GetReferenceFieldPropertyChanges();

            foreach (var fieldKey in fieldPropertyChanges)
            {
                _preFilledValues[fieldKey] = velririxCustomFieldsActivityItem.GetFieldValue(fieldKey);
            }

            foreach (var fieldKey in referenceFieldPropertyChanges)
            {
                // Runs after the plain fields, so a key in both lists keeps its reference value.
                _preFilledValues[fieldKey] = velririxCustomFieldsActivityItem.GetReferenceFieldValue(fieldKey);
            }
        }

        /// <summary>
        /// Returns true at the first changed key that is missing from _preFilledValues or whose
        /// current value fails object.Equals against it. For example, a stored "Call" against a
        /// current "Call" continues, but a current "Email" returns true; if no key differs, the
        /// result is false.
        /// </summary>
        public bool IsDirty()
        {
            var velririxCustomFieldsActivityItem = (VelririxCustomFieldsActivityItem) _iActivityItem.GetVelririxActivityItem();
            var fieldPropertyChanges = velririxCustomFieldsActivityItem.GetFieldPropertyChanges();
            var referenceFieldPropertyChanges = velririxCustomFieldsActivityItem.GetReferenceFieldPropertyChanges();

            foreach (var fieldKey in fieldPropertyChanges)
            {
                if (_preFilledValues.TryGetValue(fieldKey, out var value))
                {
                    if (Equals(velririxCustomFieldsActivityItem.GetFieldValue(fieldKey), value))
                        continue;

                    return true;
                }

                return true;
            }

            foreach (var fieldKey in referenceFieldPropertyChanges)
            {
                if (_preFilledValues.TryGetValue(fieldKey, out var value))
                {
                    if (Equals(velririxCustomFieldsActivityItem.GetReferenceFieldValue(fieldKey), value))
                        continue;

                    return true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing unless the field exists and the reference is a Person. Otherwise it awaits
        /// the person's company and writes it as a reference object.
        /// </summary>
        async Task SetWhatId(Field whatIdField, IReferenceable referenceValue, Func<Field, Shared.Models.ReferenceObject, Task> updateReferenceFieldValue)
        {
            if (whatIdField == null)
                return;

            if (!(referenceValue is Person person))
                return;

            var company = await person.GetCompany();

            var referenceObject = company.AsReferenceObject();

            await updateReferenceFieldValue(whatIdField, referenceObject);

            // Recorded after the callback completes, so the automatic value does not make IsDirty
            // report an edit.
            _preFilledValues[whatIdField.Name] = referenceObject;
        }

        public async Task SetReferenceFieldValueAsync(Field field, ObservableCollection<Field> allField, Func<Field, Shared.Models.ReferenceObject, Task> updateReferenceFieldValue)
        {
            var velririxActivityItem = _iActivityItem.GetVelririxActivityItem();

            // Only a WhoId change on a task, log or common event affects WhatId.
            if (field.Name == SharedConstants.FIELD_DATA_WHOID_VELRIRIX)
            {
                if (velririxActivityItem is VelririxTask || velririxActivityItem is VelririxLog || velririxActivityItem is VelririxCommonEvent)
                {
                    if (field.ReferenceValue.GetSalesforceType() == "Lead")
                    {
                        // Prevents a second Lead selection from removing again and overwriting the
                        // stored index.
                        if (_whatIdField == null)
                        {
                            _whatIdField = allField.FirstOrDefault(f => f.Name == SharedConstants.FIELD_DATA_WHATID_VELRIRIX);
                            // If no WhatId field exists, IndexOf gives -1, nothing is removed and
                            // _whatIdField stays null.
                            _whatIdFieldIndex = allField.IndexOf(_whatIdField);
                            allField.Remove(_whatIdField);
                        }
                    }
                    else if (field.ReferenceValue.GetSalesforceType() == "Contact")
                    {
                        Field whatIdOrigin = null;

                        if (_whatIdField != null)
                        {
                            allField.Insert(_whatIdFieldIndex, _whatIdField);
                            whatIdOrigin = _whatIdField;
                            _whatIdField = null;
                        }

                        if (whatIdOrigin == null)
                        {
                            whatIdOrigin = allField.FirstOrDefault(f => f.Name == SharedConstants.FIELD_DATA_WHATID_VELRIRIX);
                        }

                        // Fills WhatId only when it is empty, so a value the user chose is kept.
                        if (whatIdOrigin != null && whatIdOrigin.ReferenceValue == null)
                        {
                            await SetWhatId(whatIdOrigin, field.ReferenceValue, updateReferenceFieldValue);
                        }
                    }
                }
            }
        }

        public void AddSfIdToPushToSourceId()
        {
            _iActivityItem.GetVelririxActivityItem().AddSfIdToPushToSourceId();
        }

        public void RemoveSfIdFromPushToSourceId()
        {
            _iActivityItem.GetVelririxActivityItem().RemoveSfIdFromPushToSourceId();
        }
    }
}
