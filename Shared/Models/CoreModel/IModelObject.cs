/*
 * Defines the full contract of a stored model record: its property collection and references, its
 * identity across sources (record id, Salesforce and SyriVex ids, source id), its sync state and
 * errors, and change tracking through property-change listeners. Records convert to and from
 * JObject through FromJson and ToJson.
 */
using Newtonsoft.Json.Linq;
using Shared.Metadata;
using Shared.Models.Model;
using System;
using System.Collections.Generic;
using static Shared.Models.CoreModel.Enums;

namespace Shared.Models.CoreModel
{
    public interface IModelObject : IModelPropertyCollection, IReferenceable
    {
        IAnyObjectType GetVelririxType();

        string GetCompanyId();

        void SetCompanyId(string value);

        bool IsDeviceOnly();

        bool IsHidden();

        bool IsNew();

        void SetNotNew();

        void FromJson(JObject recordJson);

        JObject ToJson();

        DateTime? GetLastModifiedDate();

        void SetLastModifiedDate(DateTime? date);

        /// <summary>
        /// NeedsSync and Tombstoned are nullable bools, so null is a third state distinct from
        /// false.
        /// </summary>
        bool? GetNeedsSync();

        void SetNeedsSync(bool? value);

        void SetRecordId(string recordId, bool isNew);

        /// <summary>
        /// SetRecordId comes in two forms, a plain record id or a Source plus remote id, and both
        /// take isNew.
        /// </summary>
        void SetRecordId(Source source, string remoteId, bool isNew);

        string GetRecordTypeId();

        void SetRecordTypeId(string recordTypeId);

        string GetSalesforceRecordId();

        string GetSyriVexRecordId();

        MetadataObject GetSalesforceMetadata();

        int? GetSourceId();

        void SetSourceId(int? sourceId);

        bool? IsTombstoned();

        void SetTombstoned(bool? tombstoned);

        int? GetVersion();

        bool AnyPropertiesChanged();

        void RegisterModelPropertyChangeListener(ModelPropertyChangeListener listener);

        /// <summary>
        /// UnRegister returns a bool, unlike Register, so a caller can tell whether anything was
        /// removed.
        /// </summary>
        bool UnRegisterModelPropertyChangeListener(ModelPropertyChangeListener listener);

        string GetSyncErrorCode();

        string GetSyncErrorMessage();

        List<string> GetSyncErrorFields();

        RecordSyncStatus GetRecordSyncStatus();

        void AddPushToSourceId(int sourceId);

        void AddSfIdToPushToSourceId();
    }
}
