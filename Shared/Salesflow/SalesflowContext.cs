/*
 * Holds one step in a linked history of user activity. Each context stores its mode, its model
 * types and optional extra values, and points to the context before it. Rules walk this chain from
 * newest to oldest through PreviousContext. Extra values are copied into the context's own
 * dictionary and looked up through the chain, so a newer context's value hides an older one with
 * the same key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Support;

namespace Shared.Salesflow
{
    public class SalesflowContext
    {
        /// <summary>
        /// Null at the start of the history, where rules stop walking.
        /// </summary>
        public readonly SalesflowContext PreviousContext;
        public readonly Context.Mode SalesflowMode;
        public readonly Context.ModelObject SalesflowModelObject;
        public readonly List<string> ModelObjects;

        private readonly Dictionary<string, object> AuxiliaryValues = new Dictionary<string, object>();

        /// <summary>
        /// salesflowModelObject must not be null, because its ModelType is read here to form the
        /// single-entry ModelObjects list.
        /// </summary>
        public SalesflowContext
        (
            SalesflowContext previousContext,
            Context.Mode salesflowMode,
            Context.ModelObject salesflowModelObject,
            Dictionary<string, object> auxiliaryValues = null
        )
        {
            PreviousContext = previousContext;
            SalesflowMode = salesflowMode;
            SalesflowModelObject = salesflowModelObject;
            ModelObjects = new List<string>
            {
                SalesflowModelObject.ModelType
            };
            AppendAuxiliaryValues(auxiliaryValues);
            ValidateContext();
        }

        /// <summary>
        /// Stores the given list itself rather than a copy, and leaves SalesflowModelObject null.
        /// </summary>
        public SalesflowContext
        (
            SalesflowContext previousContext,
            Context.Mode salesflowMode,
            List<string> modelObjects,
            Dictionary<string, object> auxiliaryValues = null
        )
        {
            PreviousContext = previousContext;
            SalesflowMode = salesflowMode;
            SalesflowModelObject = null;
            ModelObjects = modelObjects;
            AppendAuxiliaryValues(auxiliaryValues);
            ValidateContext();
        }

        private void AppendAuxiliaryValues(Dictionary<string, object> auxiliaryValues)
        {
            if (auxiliaryValues == null || !auxiliaryValues.Any())
            {
                return;
            }

            // Entries are copied, so keys added to the caller's dictionary later don't appear
            // here.
            foreach (var pair in auxiliaryValues)
            {
                AuxiliaryValues[pair.Key] = pair.Value;
            }
        }

        public object GetAuxiliaryValues(string key)
        {
            // Example: a key missing here but set two steps back returns that older value. A key
            // missing everywhere returns null.
            return AuxiliaryValues.ContainsKey(key) ? AuxiliaryValues[key] : PreviousContext?.GetAuxiliaryValues(key);
        }

        private void ValidateContext()
        {
            switch (SalesflowMode)
            {
                case Context.Mode.List:
                    if (!ModelObjects.Any())
                    {
                    }
                    break;
                case Context.Mode.Viewed:
                case Context.Mode.Created:
                case Context.Mode.Edited:
                    if (SalesflowModelObject == null)
                    {
                    }
                    break;
                case Context.Mode.Occurred:
                    break;
                default:
                    break;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("{ ").Append(SalesflowMode).Append(" -> [");
            ModelObjects.ForEach(s =>
            {
                sb.Append(s).Append(" ");
            });
            sb.Append("] }");
            // Prints this context, then each earlier one on its own line, recursing through
            // PreviousContext.
            return PreviousContext == null ? sb.ToString() : sb.AppendLine().Append(PreviousContext).ToString();
        }
    }
}
