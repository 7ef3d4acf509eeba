/*
 * Wraps a record of a configurable object type on top of AbstractModelObject. The constructor ties
 * the record to its type's metadata and server type. Name goes through the base property store,
 * while section, sort and visit values live only in this object's own fields.
 */
using System;
using System.Collections.Generic;
using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    public class CustomObject : AbstractModelObject
    {
        private readonly IAnyObjectType _ObjectType;
        private Dictionary<string, object> _references = new Dictionary<string, object>();
        private string _sectionName;
        private int _sortNumber;
        private string _sortString;
        private DateTime _visitedAt;

        /// <summary>
        /// Order matters: the type is stored, metadata is looked up for its meta type (left null
        /// when no MetadataProvider is set), the "type" metadata entry is set to the type's server
        /// name, and the record type id is cleared to null.
        /// </summary>
        public CustomObject(IAnyObjectType objectType) : base(objectType)
        {
            _ObjectType = objectType;
            SalesforceMetadata = MetadataProvider?.GetObjectMetadata(objectType.GetMetaType());
            SetMetadata("type", GetVelririxType().GetSalesforceType());
            SetRecordTypeId(null);
        }

        /// <summary>
        /// The display name is the Name property.
        /// </summary>
        public override string GetDisplayName()
        {
            return GetName();
        }

        public string GetName()
        {
            return GetProperty("Name").ToString();
        }

        public void SetName(string value)
        {
            SetProperty("Name", value);
        }

        public string GetSectionName()
        {
            return _sectionName;
        }

        public void SetSectionName(string value)
        {
            _sectionName = value;
        }

        public int GetSortNumber()
        {
            return _sortNumber;
        }

        public void SetSortNumber(int value)
        {
            _sortNumber = value;
        }

        public string GetSortString()
        {
            return _sortString;
        }

        public void SetSortString(string value)
        {
            _sortString = value;
        }

        public DateTime GetVisitedAt()
        {
            return _visitedAt;
        }

        public void SetVisitedAt(DateTime value)
        {
            _visitedAt = value;
        }
    }
}
