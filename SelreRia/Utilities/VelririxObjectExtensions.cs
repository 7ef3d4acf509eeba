using System;
using Shared.Models;
using Shared.Models.CoreModel;
using Shared.Models.Model;

namespace SelreRia.Utilities
{
    /// <summary>
    /// What MockDataCreator does to the records it makes, whichever model they are: the contact family's model objects
    /// (IModelObject) or an OpportunityLite (its Id, Source and data).
    /// </summary>
    internal static class VelririxObjectExtensions
    {
        /// <summary>
        /// Sets the record's id.
        /// </summary>
        public static void SetRecordId(this IVelririxObject record, string recordId, bool isNew)
        {
            // Only these two kinds are handled. Any other type throws NotSupportedException with
            // its type name, and a null record throws with a null message.
            switch (record)
            {
                case IModelObject model:
                    model.SetRecordId(recordId, isNew);
                    break;
                case OpportunityLite opportunity:
                    // An opportunity takes the id as it is; isNew plays no part for it.
                    opportunity.Id = recordId;
                    break;
                default:
                    // The null-conditional keeps a null record from turning into a
                    // NullReferenceException here.
                    throw new NotSupportedException(record?.GetType().Name);
            }
        }

        /// <summary>
        /// Sets the source the record belongs to.
        /// </summary>
        public static void SetSourceId(this IVelririxObject record, int sourceId)
        {
            switch (record)
            {
                case IModelObject model:
                    model.SetSourceId(sourceId);
                    break;
                case OpportunityLite opportunity:
                    opportunity.Source = sourceId;
                    break;
                default:
                    throw new NotSupportedException(record?.GetType().Name);
            }
        }

        /// <summary>
        /// Sets a field of the record.
        /// </summary>
        public static void SetProperty(this IVelririxObject record, string key, object value)
        {
            // Unlike the id and source setters, this has no case that throws. Everything that
            // isn't an IModelObject goes through SetValue.
            if (record is IModelObject model)
            {
                model.SetProperty(key, value);
            }
            else
            {
                record.SetValue(key, value);
            }
        }

        /// <summary>
        /// Reads a field of the record.
        /// </summary>
        public static object GetProperty(this IVelririxObject record, string key)
        {
            // The same split as SetProperty, so a value written through one is read from the same
            // place.
            return record is IModelObject model ? model.GetProperty(key) : record.GetValue(key);
        }
    }
}
