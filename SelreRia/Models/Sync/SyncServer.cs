/*
 * Wraps the sync HTTP endpoints in typed calls for three exchanges: a trickle read (request, poll,
 * confirm), a Cudl read (request, poll, confirm) and a Cudl write (post data, fetch result). Each
 * method sends through WrapCall on the Api client, throws on a non-success status and deserializes
 * the JSON body into the nested reply classes. RequiresReSyncException passes straight through to
 * the caller. Every other exception is logged, sent to crash tracking and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;

namespace SelreRia.Models.Sync
{
    public class SyncServer : VelririxServer
    {
        /// <summary>
        /// Common reply fields inherited by the status classes; the snake_case JSON keys map
        /// through JsonProperty.
        /// </summary>
        public class SyncRequestData
        {
            [JsonProperty(PropertyName = "request_id")]
            public string RequestId { get; set; }

            [JsonProperty(PropertyName = "request_status")]
            public string Status { get; set; }

            [JsonProperty(PropertyName = "error_code")]
            public int ErrorCode { get; set; }
        }

        public async Task<SyncRequestData> RequestTrickleRead (KeyValuePair<string, long>[] revisions)
        {
            try
            {
                // Builds {"Revisions":{key:value}}; for example [("contacts",12)] becomes
                // {"Revisions":{"contacts":12}}. Duplicate keys make ToDictionary throw
                // ArgumentException, and a null array throws ArgumentNullException; the general
                // catch handles both.
                var revs = JsonConvert.SerializeObject (new { Revisions = revisions.ToDictionary (x => x.Key, y => y.Value) });

                var response = await WrapCall(async () =>
                {
                    // StringContent without a media type sends the body as text/plain in UTF-8.
                    return await GetClient(WebFactory.Target.Api)
                        .PostAsync("/v1/trickle_sync/request_sync", new StringContent(revs));
                });

                // A non-2xx status throws HttpRequestException here, which the general catch logs,
                // tracks and rethrows.
                response.EnsureSuccessStatusCode();
                string data = await response.Content.ReadAsStringAsync ();
                
                return JsonConvert.DeserializeObject<SyncRequestData> (data);
            }
            catch (RequiresReSyncException)
            {
                // Rethrown ahead of the general catch, so a resync signal is neither logged as an
                // error nor reported to crash tracking.
                throw;
            }
            catch (Exception e)
            {
                _logger.Error($"Caught {e.GetType()}, Message=[{e.Message}]", e);

                Crashes.TrackError(e);

                throw;
            }
        }

        /// <summary>
        /// Poll reply for a trickle read: Objects maps each key to its version, raw records and the
        /// lists of merged and unlinked contacts.
        /// </summary>
        public class TrickleReadSyncStatus : SyncRequestData
        {
            public class TrickledData
            {
                public class MergedContact
                {
                    [JsonProperty(PropertyName = "record_id")]
                    public string RecordId { get; set; }

                    [JsonProperty(PropertyName = "original_record_ids")]
                    public string[] OriginalRecordIdCollection { get; set; }
                }

                public class UnlinkedContact
                {
                    /// <summary>
                    /// Unlike the other keys this one is capitalised; Json.NET still falls back to
                    /// case-insensitive matching when reading.
                    /// </summary>
                    [JsonProperty(PropertyName = "Id")]
                    public int Id { get; set; }

                    [JsonProperty(PropertyName = "merged_record_id")]
                    public string MergedRecordId { get; set; }

                    [JsonProperty(PropertyName = "original_record_id")]
                    public string OriginalRecordId { get; set; }

                    [JsonProperty(PropertyName = "revision")]
                    public int Revision { get; set; }

                    [JsonProperty(PropertyName = "user_id")]
                    public string UserId { get; set; }
                }

                [JsonProperty(PropertyName = "version")]
                public long Version { get; set; }

                /// <summary>
                /// Records stay as untyped JObjects, and the caller interprets them.
                /// </summary>
                [JsonProperty(PropertyName = "data")]
                public JObject[] Data { get; set; }

                [JsonProperty(PropertyName = "merged_contacts")]
                public MergedContact[] MergedContacts { get; set; }

                [JsonProperty(PropertyName = "unlinked_contacts")]
                public UnlinkedContact[] UnlinkedContacts { get; set; }
            }

            [JsonProperty(PropertyName = "objects")]
            public Dictionary<string, TrickledData> Objects { get; set; }
        }

        public async Task<TrickleReadSyncStatus> GetTrickleReadStatus (string requestId)
        {
            try
            {
                var response = await WrapCall(async () =>
                {
                    return await GetClient(WebFactory.Target.Api)
                        .GetAsync("/v1/trickle_sync/sync?request_id=" + requestId);
                });

                response.EnsureSuccessStatusCode();
                string data = await response.Content.ReadAsStringAsync();

                // A reply with no objects key leaves Objects null, so callers must check it before
                // iterating.
                return JsonConvert.DeserializeObject<TrickleReadSyncStatus>(data);
            }
            catch(RequiresReSyncException)
            {
                throw;
            }
            catch(Exception e)
            {
                _logger.Error($"Caught {e.GetType()}, Message=[{e.Message}]", e);

                Crashes.TrackError(e);

                throw;
            }
        }

        public async Task<TrickleReadSyncStatus> ConfirmTrickleRead (string requestId)
        {
            try
            {
                var response = await WrapCall(async () =>
                {
                    return await GetClient(WebFactory.Target.Api)
                        .GetAsync("/v1/trickle_sync/confirm_sync?request_id=" + requestId);
                });
                response.EnsureSuccessStatusCode();

                string data = await response.Content.ReadAsStringAsync ();
                // The body is read but not parsed. The result carries only the request id, with
                // Objects left null.
                return new TrickleReadSyncStatus () { RequestId = requestId };
            }
            catch(RequiresReSyncException)
            {
                throw;
            }
            catch(Exception e)
            {
                _logger.Error($"Caught {e.GetType()}, Message=[{e.Message}]", e);
                
                Crashes.TrackError(e);

                throw;
            }
        }

        public class CudlReadSyncStatus : SyncRequestData
        {
            /// <summary>
            /// Upper and lower values from the bounds object; both are 0 if the key is absent.
            /// </summary>
            public class Bounds
            {
                [JsonProperty(PropertyName = "upper")]
                public long Upper { get; set; }

                [JsonProperty(PropertyName = "lower")]
                public long Lower { get; set; }
            }

            [JsonProperty(PropertyName = "objects")]
            public JArray Objects { get; set; }

            [JsonProperty(PropertyName = "top_version")]
            public int TopVersion { get; set; }

            [JsonProperty(PropertyName = "bounds")]
            public Bounds SyncBounds { get; set; }
        }

        /// <summary>
        /// Both arguments are strings and go into the query unchanged; for example ("12", "true")
        /// requests from_version=12&amp;latest=true.
        /// </summary>
        public async Task<SyncRequestData> RequestCudlRead (string fromVersion, string latest)
        {
            try
            {
                var response = await WrapCall(async () =>
                {
                    return await GetClient(WebFactory.Target.Api)
                        .GetAsync("/v1/cudl/request_read?from_version=" + fromVersion 
                            + "&latest=" + latest);
                });

                response.EnsureSuccessStatusCode();
                string data = await response.Content.ReadAsStringAsync ();
                return JsonConvert.DeserializeObject<SyncRequestData> (data);
            }
            catch(RequiresReSyncException)
            {
                throw;
            }
            catch(Exception e)
            {
                _logger.Error($"Caught {e.GetType()}, Message=[{e.Message}]", e);

                Crashes.TrackError(e);

                throw;
            }
        }
        
        public async Task<CudlReadSyncStatus> GetCudlReadStatus (string requestId)
        {
            try
            {
                var response = await WrapCall(async () =>
                {
                    return await GetClient(WebFactory.Target.Api)
                        .GetAsync("/v1/cudl/read?request_id=" + requestId);
                });

                response.EnsureSuccessStatusCode();
                string data = await response.Content.ReadAsStringAsync ();

                return JsonConvert.DeserializeObject<CudlReadSyncStatus> (data);
            }
            catch(RequiresReSyncException)
            {
                // Logs the resync at Info level, then rethrows it untouched.
                _logger.Info("Resync Required");
                throw;
            }
            catch(Exception e)
            {
                _logger.Error($"Caught {e.GetType()}, Message=[{e.Message}]", e);
                
                Crashes.TrackError(e);
                
                throw;
            }
        }

        public async Task<CudlReadSyncStatus> ConfirmCudlRead (string requestId)
        {
            try
            {
                var response = await WrapCall(async () =>
                {
                    return await GetClient(WebFactory.Target.Api)
                        .GetAsync("/v1/cudl/confirm_read?request_id=" + requestId);
                });
                response.EnsureSuccessStatusCode();

                string data = await response.Content.ReadAsStringAsync ();
                // As in ConfirmTrickleRead, the reply body is ignored and only RequestId is set.
                return new CudlReadSyncStatus () { RequestId = requestId };
            }
            catch(RequiresReSyncException)
            {
                throw;
            }
            catch(Exception e)
            {
                // The message holds only the exception type; the exception itself goes to the
                // logger as a separate argument.
                _logger.Error($"Caught {e.GetType()}", e);
                
                Crashes.TrackError(e);

                throw;
            }
        }

        /// <summary>
        /// Posts the caller's JObject to /v1/cudl/write and returns the common request data from
        /// the reply.
        /// </summary>
        public async Task<SyncRequestData> RequestCudlWrite (JObject cudlData)
        {
            try
            {
                var response = await WrapCall(async () =>
                {
                    return await GetClient(WebFactory.Target.Api).PostAsync("/v1/cudl/write",
                        new StringContent(cudlData.ToString()));
                });

                response.EnsureSuccessStatusCode();

                string data = await response.Content.ReadAsStringAsync ();
                return JsonConvert.DeserializeObject<SyncRequestData> (data);
            }
            catch(RequiresReSyncException e)
            {
                _logger.Info("Resync Required. " + e.Message);
                throw;
            }
            catch(Exception e)
            {
                _logger.Error($"Caught {e.GetType()}", e);
                
                Crashes.TrackError(e);

                throw;
            }
        }

        /// <summary>
        /// Write reply: Objects is a single JSON object, not an array as in the Cudl read reply.
        /// </summary>
        public class CudlWriteSyncStatus : SyncRequestData
        {
            [JsonProperty(PropertyName = "objects")]
            public JObject Objects { get; set; }            
        }

        public async Task<CudlWriteSyncStatus> GetCudlWriteStatus (string requestId)
        {
            try
            {
                var response = await WrapCall(async () =>
                {
                    // Calls confirm_write and, unlike the read confirm methods, parses the reply
                    // into a CudlWriteSyncStatus.
                    return await GetClient(WebFactory.Target.Api)
                        .GetAsync("/v1/cudl/confirm_write?request_id=" + requestId);
                });

                response.EnsureSuccessStatusCode();
                string data = await response.Content.ReadAsStringAsync ();

                return JsonConvert.DeserializeObject<CudlWriteSyncStatus> (data);
            }
            catch(RequiresReSyncException)
            {
                throw;
            }
            catch(Exception e)
            {
                _logger.Error($"Caught {e.GetType()}", e);
                
                Crashes.TrackError(e);

                throw;
            }
        }
    }
}
