using System;

namespace ViewModel.Properties
{
    /// <summary>
    /// Indicates that the method is used to notify that a property value has changed,
    /// as part of <see cref="System.ComponentModel.INotifyPropertyChanged"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        /// <summary>
        /// Marks the method without naming its parameter.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        /// <summary>
        /// Marks the method and names the parameter that carries the property name.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            // The name is only stored here; nothing in this attribute checks that the marked
            // method has a parameter with that name.
            ParameterName = parameterName;
        }

        /// <summary>
        /// The name of the parameter that carries the property name.
        /// </summary>
        public string ParameterName { get; private set; }
    }
}
