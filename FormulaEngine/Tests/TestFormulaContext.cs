/*
 * In-memory formula context for tests. Values, per-field blank behaviours and field metadata sit
 * in three dictionaries, filled through SetProperty, SetFieldBehavior and SetMetadata before
 * evaluation. Resolve first walks the accessor chain through nested Dictionary<string, object>
 * values. If that finds nothing, it falls back to the blank behaviour registered for the first
 * accessor, and otherwise returns a null result. Metadata is keyed by a single accessor name, not
 * by the full path.
 */
using System.Collections.Generic;
using System.Linq;

namespace FormulaEngine.Tests
{
    using FormulaEngine.Engine;

    public class TestFormulaContext : Engine.IFormulaContext
    {
        private readonly Dictionary<string, object> _valueMap = new Dictionary<string, object>();
        private readonly Dictionary<string, Engine.BlankBehavior> _fieldMap = new Dictionary<string, Engine.BlankBehavior>();
        private readonly Dictionary<string, Engine.FieldMetadata> _metadataMap = new Dictionary<string, Engine.FieldMetadata>();

        private int _before = 9, _after = 9;

        public bool IsCalculated => false;

        public BlankBehavior BlankBehavior { get; set; }

        /// <summary>
        /// The setter clamps into 0..18: 25 becomes 18 and -1 becomes 0.
        /// </summary>
        public int NumberOfDigitsBeforeDecimal
        {
            get
            {
                return _before;
            }
            set
            {
                if (value <= 0)
                {
                    _before = 0;
                }
                else if (value >= 18)
                {
                    _before = 18;
                }
                else
                {
                    _before = value;
                }
            }
        }

        /// <summary>
        /// The setter clamps into 0..9, so the tests passing 0 or 1 keep that value while 12 would
        /// become 9.
        /// </summary>
        public int NumberOfDigitsAfterDecimal
        {
            get
            {
                return _after;
            }
            set
            {
                if (value <= 0)
                {
                    _after = 0;
                }
                else if (value >= 9)
                {
                    _after = 9;
                }
                else
                {
                    _after = value;
                }
            }
        }

        public Mode Mode { get; set; }

        public FormulaFieldType FieldType { get; set; }

        public bool IsValueChanged(string fieldName)
        {
            return false;
        }

        public Result GetPreviousValue(string fieldName)
        {
            return Engine.Result.FromValue(null);
        }

        public Engine.FieldMetadata GetMetadata(params Engine.AccessorComponent[] accessors)
        {
            // Only the last accessor's name is the key, and unregistered names give null; an empty
            // array makes Last throw.
            AccessorComponent field = accessors.Last();
            if (!_metadataMap.TryGetValue(field.Accessor, out var metadata))
            {
                return null;
            }

            return metadata;
        }

        public Result Resolve(params Engine.AccessorComponent[] accessors)
        {
            // A non-null value found along the path wins over any blank behaviour.
            if (ResolveRecursively(accessors, _valueMap, 0, out var value, out var metadata))
            {
                return Engine.Result.FromValue(value, metadata);
            }

            // The fallback is keyed by the first accessor only, so a behaviour set for "a" also
            // covers a missing "a", "b" path; behaviours other than the three below fall through
            // to the null result.
            string key = accessors[0].Accessor;
            if (_fieldMap.TryGetValue(key, out var behavior))
            {
                switch (behavior)
                {
                    case Engine.BlankBehavior.TreatAsBlank:
                        return Engine.Result.FromValue("");

                    case Engine.BlankBehavior.TreatAsZero:
                        return Engine.Result.FromValue(0);

                    case Engine.BlankBehavior.TreatAsFalse:
                        return Engine.Result.FromValue(false);
                }
            }

            // This replaces the metadata from the failed walk with the first accessor's metadata.
            _metadataMap.TryGetValue(key, out metadata);
            return Engine.Result.FromValue(null, metadata);
        }

        /// <summary>
        /// Goes one level deeper per accessor while accessors remain and the value is exactly a
        /// Dictionary&lt;string, object&gt;. With {"a": {"b": 5}} and path a, b it returns 5 with
        /// the metadata of "b". A non-dictionary value reached early, such as a = 3 for path a, b,
        /// counts as the match and the remaining accessors are ignored. A missing key or a stored
        /// null gives false.
        /// </summary>
        private bool ResolveRecursively(Engine.AccessorComponent[] accessors, Dictionary<string, object> dictionary, int index, out object value, out Engine.FieldMetadata metadata)
        {
            string key = accessors[index].Accessor;
            if (dictionary.TryGetValue(key, out var _value) && _value != null)
            {
                if (index < accessors.Length - 1 && _value.GetType() == typeof(Dictionary<string, object>))
                {
                    return ResolveRecursively(accessors, _value as Dictionary<string, object>, index + 1, out value, out metadata);
                }

                value = _value;
                _metadataMap.TryGetValue(key, out metadata);
                return true;
            }

            value = null;
            _metadataMap.TryGetValue(key, out metadata);
            return false;
        }

        public void SetProperty(string key, object value)
        {
            // Add throws ArgumentException on a duplicate key, so each property can be set once
            // per context; SetFieldBehavior behaves the same, while SetMetadata overwrites.
            _valueMap.Add(key, value);
        }

        public void SetFieldBehavior(string key, Engine.BlankBehavior value)
        {
            _fieldMap.Add(key, value);
        }

        public void SetMetadata(string fieldName, Engine.FieldMetadata metadata)
        {
            _metadataMap[fieldName] = metadata;
        }
    }
}
