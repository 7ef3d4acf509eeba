/*
 * Adapts a CruxObject to IReferenceable. The constructor copies the object's id, remote id,
 * metadata type and display text once, and builds a single ReferenceObject from the display text,
 * type and id.
 */
using Shared.Models.Abstract;

namespace Shared.Models.Model
{
    public class CxLegacyReferenceable : IReferenceable
    {
        private readonly ReferenceObject _refObj;
        private readonly string _recordId, _remoteId, _type, _display;

        /// <summary>
        /// Values are captured here, so later edits to the record show through Record but not
        /// through the getters or AsReferenceObject.
        /// </summary>
        public CxLegacyReferenceable(CruxObject amo)
        {
            Record = amo;
            _recordId = amo.Id;
            _remoteId = amo.RemoteId;
            _type = amo.GetAppMetadataType();
            _display = amo.Display;
            _refObj = new ReferenceObject(_display, _type, _recordId);
        }

        /// <summary>The record that this reference stands for.</summary>
        public CruxObject Record { get; }

        public ReferenceObject AsReferenceObject()
        {
            return _refObj;
        }

        public string GetRecordId()
        {
            return _recordId;
        }

        public string GetRemoteId()
        {
            return _remoteId;
        }

        public string GetSalesforceType()
        {
            return _type;
        }

        public string GetDisplayName()
        {
            return _display;
        }
    }
}
