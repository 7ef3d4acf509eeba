/*
 * Wraps every evaluated value or error in one immutable object, built only through the static
 * FromValue and FromError factories. A missing value is never stored as a C# null. The factories
 * swap it for an instance of the nested Null class, which IsNull and Message recognise. FromValue
 * infers FieldMetadata from booleans, strings and decimals. The error factories leave both value
 * and metadata empty, so IsValid is the check to make before reading Value.
 */
using FormulaEngine.Engine.Error;
using System;

namespace FormulaEngine.Engine
{
    /// <summary>
    /// Represents the result of the returned by lexer parsers, functions and visitors.
    /// The result of visit represents either a value or error message.
    /// </summary>
    public class Result
    {
        public readonly FormulaError Error;
        public readonly object Value;
        internal readonly FieldMetadata Metadata;

        /// <summary>
        /// Private so callers must use the factories, which set either a value or an error but not
        /// both.
        /// </summary>
        private Result(object value, FieldMetadata metadata = null, FormulaError error = null)
        {
            this.Value = value;
            this.Metadata = metadata;
            this.Error = error;
        }

        /// <summary>
        /// Returns the error text for an error result. For a value result it returns "Null" when it
        /// holds the Null marker and an empty string otherwise.
        /// </summary>
        public string Message()
        {
            if (Error == null)
            {
                if (Value is Null) return "Null";
                return "";
            }
            return Error.Message;
        }

        internal bool IsValid()
        {
            return this.Error == null;
        }

        public bool IsNull()
        {
            return Value.GetType() == typeof(Null);
        }

        public bool IsValidAndNotNull()
        {
            return IsValid() && !IsNull();
        }

        public bool IsNotNull()
        {
            return !IsNull();
        }

        /// <summary>
        /// Creates a result from the given value.
        /// </summary>
        public static Result FromValue(object value)
        {
            // A C# null becomes a Null marker with no metadata, so IsNull is true and Message
            // returns "Null".
            if (value == null) return new Result(new Null());
            // Booleans, strings and decimals get a metadata object with their field type; for
            // example, FromValue(5m) yields Type Number. Any other value, such as an int, double
            // or DateTime, is stored with no metadata.
            return value switch
            {
                true or false => Result.FromValue(value, FormulaFieldType.Boolean),
                string => Result.FromValue(value, FormulaFieldType.Text),
                decimal => Result.FromValue(value, FormulaFieldType.Number),
                _ => new Result(value),
            };
        }

        /// <summary>
        /// Creates a result from the given value.
        /// </summary>
        public static Result FromValue(object value, FormulaFieldType fieldType)
        {
            // A null value is replaced by a Null marker here too, but the given field type is
            // kept, so a typed blank still carries metadata.
            return new Result(value ?? new Null(null), new FieldMetadata { Type = fieldType });
        }

        public static Result FromValue(object value, FieldMetadata metadata)
        {
            return new Result(value ?? new Null(null), metadata);
        }

        /// <summary>
        /// Creates a result from the given error.
        /// </summary>
        public static Result FromError(FormulaError error)
        {
            return new Result(null, null, error);
        }

        /// <summary>
        /// Creates a result from the given error message.
        /// </summary>
        public static Result FromError(string error)
        {
            return new Result(null, null, new FormulaError(error));
        }

        /// <summary>
        /// Marker for an absent value. It may still hold an underlying value, exposed through typed
        /// accessors that yield null when the type does not match.
        /// </summary>
        internal class Null
        {
            internal object Value;

            internal bool? BooleanValue => Value is bool boolean ? boolean : (bool?)null;
            internal decimal? DecimalValue => Value is decimal number ? number : (decimal?)null;
            internal string TextValue => Value as string;

            /// <summary>
            /// Diagnostic text showing the raw value and each typed view; for example, a held true
            /// prints Bool True with empty Text and Number.
            /// </summary>
            public string GetValue()
            {
                return string.Format("Value : {0} [Text : {1}, Bool: {2}, Number: {3}]", Value, TextValue, BooleanValue, DecimalValue);
            }

            internal Null(object value = null)
            {
                Value = value;
            }

            /// <summary>
            /// Empty text, so a Null placed into string formatting or concatenation shows as blank.
            /// </summary>
            public override string ToString()
            {
                return string.Empty;
            }
        }
    }
}
