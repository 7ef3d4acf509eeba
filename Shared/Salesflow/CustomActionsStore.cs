/*
 * Keeps the pin-menu and sales-flow action lists in step with an actions JSON object. Update skips
 * the rebuild when the incoming JSON's MD5 digest matches that of the last applied object.
 * Otherwise it clears both lists and rebuilds them from the "pin_menu" and "sales_flow" arrays
 * through SalesflowAction.BuildFromJson. A null or empty object clears whatever was loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Shared.Salesflow.Action;

namespace Shared.Salesflow
{
    public class CustomActionsStore
    {
        /// <summary>
        /// Last applied JSON. Null means nothing is loaded, and it also makes the next non-empty
        /// Update rebuild without hashing.
        /// </summary>
        private JObject _currentActions;
        /// <summary>
        /// These are readonly references, so callers holding the lists see each rebuild happen in
        /// place.
        /// </summary>
        public readonly List<SalesflowAction> PinMenuActions = new List<SalesflowAction>();
        public readonly List<SalesflowAction> SalesFlowActions = new List<SalesflowAction>();

        public void Update(JObject newActions)
        {
            if (newActions == null || !newActions.HasValues)
            {
                if (_currentActions != null)
                {
                    _currentActions = null;
                    Clear();
                }

                return;
            }

            if (!IsModified(_currentActions, newActions))
            {
                return;
            }

            _currentActions = newActions;
            Clear();

            // A missing key yields null here, which UpdateActions ignores, leaving that list
            // empty.
            UpdateActions(PinMenuActions, newActions["pin_menu"]);
            UpdateActions(SalesFlowActions, newActions["sales_flow"]);
        }

        private static void UpdateActions(List<SalesflowAction> actionsList, JToken actionsJson)
        {
            if (actionsJson == null || actionsJson.Type != JTokenType.Array)
            {
                return;
            }

            var actions = actionsJson.ToObject<JArray>();
            if (actions == null || actions.Count == 0)
            {
                return;
            }

            // Elements that convert to null or to empty objects are dropped before building.
            actionsList.AddRange(
                actions
                    .Select(action => action.ToObject<JObject>()) // to a dictionary
                    .Where(actionObject => actionObject != null && actionObject.HasValues)
                    .Select(actionObject => SalesflowAction.BuildFromJson(actionObject))
            );
        }

        /// <summary>
        /// Two objects that differ only in key order serialize to different text, so they count as
        /// modified.
        /// </summary>
        private static bool IsModified(JObject currentActions, JObject newActions)
        {
            if (currentActions == null)
            {
                return true;
            }

            using (var md5 = MD5.Create())
            {
                var initHash = GetHash(currentActions, md5);
                var partialHash = GetHash(newActions, md5);
                return initHash != partialHash;
            }
        }

        private static string GetHash(JObject currentActions, HashAlgorithm hash)
        {
            // Hashes the object's JSON text as UTF-8 and returns the digest as lowercase hex
            // without dashes.
            return BitConverter.ToString(hash.ComputeHash(Encoding.UTF8.GetBytes(currentActions.ToString()))).Replace("-", "").ToLowerInvariant();
        }

        public void Clear()
        {
            PinMenuActions.Clear();
            SalesFlowActions.Clear();
        }
    }
}
