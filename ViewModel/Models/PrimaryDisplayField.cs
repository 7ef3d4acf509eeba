/*
 * Supplies the display text for one primary field of an activity item, exposed as a bindable
 * FieldValue. Simple values are shown through ToString right away. References and DateTimes first
 * show an empty string and are resolved on a background task, and the result is written back to
 * FieldValue on the UI dispatcher and announced through PropertyChanged. Refresh clears the cached
 * text, so the next read goes back to the field provider.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Shared;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.ActivityItem;
using Application = System.Windows.Application;
using ViewModel.Api;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.Interface;
using Task = System.Threading.Tasks.Task;
#pragma warning disable 4014

namespace ViewModel.Models
{
    public class PrimaryDisplayField : INotifyPropertyChanged 
    {
        private string _fieldType;

        private readonly IFieldValueProvider _parentReference;
        /// <summary>
        /// Cached display text; null means the next FieldValue read asks the provider again.
        /// </summary>
        private string _fieldValue;

        public PrimaryDisplayField(IServiceInteractions serviceInteractions, IFieldValueProvider parentReference, string fieldName)
        {
            FieldName = fieldName;
            _parentReference = parentReference;
            // Must come after _parentReference is assigned, because GetFieldType inspects that
            // field.
            _fieldType = GetFieldType(serviceInteractions.MetadataProvider, fieldName);
        }

        public string FieldName { get; set; }

        public string FieldValue
        {
            get => _fieldValue ?? this[FieldName, _fieldType];
            set
            {
                _fieldValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only the primary field name starts background resolution; for any other name a reference
        /// or DateTime is returned through its plain ToString.
        /// </summary>
        public string this[string fieldName, string fieldType]
        {
            get
            {
                var rawValue = _parentReference.GetValue(fieldName, fieldType);

                if (IsNotSimpleTypeObject(rawValue) && string.Equals(fieldName, FieldName))
                {
                    Task.Run(async () =>
                    {
                        var fieldValue = await GetValueToDisplay(rawValue);

                        // Setting FieldValue on the dispatcher caches the text and raises
                        // PropertyChanged, so bindings re-read the cached value instead of
                        // starting another lookup.
                        Application.Current.Dispatcher?.InvokeAsync(() => FieldValue = fieldValue);
                    });
                    // Empty placeholder until the resolved text arrives.
                    return "";
                }

                return rawValue?.ToString();
            }
           
        }

        private bool IsNotSimpleTypeObject(object rawValue)
        {
            return rawValue is ReferenceObject || rawValue is DateTime;
        }

        private async Task<string> GetValueToDisplay(object rawValue)
        {              
            var result = rawValue?.ToString();
            if (rawValue is ReferenceObject reference)
            {
                reference.SetClientServiceCallbacks(DataApi.Instance.ClientServiceProvider);
                // Resolution uses the DataApi singleton's client service provider rather than one
                // passed in.
                result = (await reference.GetReference(true)).GetDisplayName();
            }
            if (rawValue is DateTime dateTimeRawValue)
            {
                // DateTimes show only the date, in the current culture's short format.
                result = dateTimeRawValue.ToShortDateString();
            }

            return result ?? "";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void Refresh()
        {
            FieldValue = null;
        }

        /// <summary>
        /// The field type comes from the activity item's own metadata and falls back to "string"
        /// when the metadata or the field is missing. A provider that is not an IActivityItem
        /// throws NotSupportedException, which makes the constructor fail.
        /// </summary>
        private string GetFieldType(IMetadataProvider metadataProvider, string fieldName)
        {
            if (_parentReference is IActivityItem activityItem)
            {

                string objectType = activityItem.GetVelririxActivityItem().GetActivityItemType();
                var metadata = metadataProvider.GetObjectMetadata(objectType);

                if (metadata != null && metadata.Fields.TryGetValue(fieldName, out var fieldInfo))
                {
                    return fieldInfo.DataType;
                }

                return "string";
            }

            throw new NotSupportedException();
        }
    }
}
