namespace Shared
{
    using System;

    /// <summary>
    /// Names the resource key that holds the localized text of an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class LocalizeKeyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizeKeyAttribute"/> class.
        /// </summary>
        /// <param name="key">resource key of the localized text.</param>
        public LocalizeKeyAttribute(string key)
        {
            // Only one key per enum member is allowed: AllowMultiple is false, and the attribute
            // applies only to fields.
            Key = key;
        }

        /// <summary>
        /// Gets the resource key of the localized text.
        /// </summary>
        public string Key { get; }
    }
}
