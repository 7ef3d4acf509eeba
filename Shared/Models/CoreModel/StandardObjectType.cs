/*
 * Wraps one VelririxObjectType value behind IAnyObjectType. It exposes the value's string form as
 * the Salesforce type name, its MetaType through ModelConstants.ModelType, and an equality check.
 */
using System;

namespace Shared.Models.CoreModel
{
    public class StandardObjectType : IAnyObjectType
    {
        private readonly ModelConstants.VelririxObjectType _type;
        public StandardObjectType(ModelConstants.VelririxObjectType type)
        {
            _type = type;
        }

        public string GetSalesforceType()
        {
            return _type.ToString();
        }

        public string GetMetaType()
        {
            var mt = new ModelConstants.ModelType(_type);
            return mt.MetaType;
        }

        /// <summary>
        /// Uses Equals, so it is true only for the same value.
        /// </summary>
        public bool Equivalent(ModelConstants.VelririxObjectType type)
        {
            return _type.Equals(type);
        }
    }
}
