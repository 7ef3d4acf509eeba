using System;

namespace ViewModel.Properties
{
	/// <summary>
	/// When applied to a target attribute, specifies a requirement for any type which is marked with
	/// the target attribute to implement or inherit specific type or types.
	/// </summary>
	/// <example><code>
	/// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
	/// public class ComponentAttribute : Attribute { }
	///
	/// [Component] // ComponentAttribute requires implementing IComponent interface
	/// public class MyComponent : IComponent { }
	/// </code></example>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	[BaseTypeRequired(typeof(Attribute))]
	public sealed class BaseTypeRequiredAttribute : Attribute
	{
		/// <summary>
		/// The type is kept as given; a null argument is not rejected here, despite the NotNull
		/// mark.
		/// </summary>
		public BaseTypeRequiredAttribute([NotNull] Type baseType) => BaseType = baseType;

		/// <summary>
		/// The private setter leaves the value fixed once the attribute is constructed.
		/// </summary>
		[NotNull]
		public Type BaseType { get; private set; }
	}

	/// <summary>
	/// Indicates that the value of the marked type (or its derivatives) cannot be compared using '==' or '!=' operators and <c>Equals()</c>
	/// should be used instead. However, using '==' or '!=' for comparison with <c>null</c> is always permitted.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public sealed class CannotApplyEqualityOperatorAttribute : Attribute { }

	/// <summary>
	/// Indicates the usage of resource string (XAML or C#) during localization.
	/// Could be used in conjunction with the Localizable feature of ReSharper,
	/// to ensure that only elements annotated with this attribute are collected and warned by the localization inspections.
	/// </summary>
	/// <example><code>
	/// public class MyStrings
	/// {
	///   [LocalizationRequiredAttribute]
	///   public Boolean NeedsLocalization { get; set; }
	///   public Boolean NoLocalization { get; set; } // Does not require localization
	/// }
	/// </code></example>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class LocalizationRequiredAttribute : Attribute
	{
		/// <summary>
		/// Without an argument, the attribute means localization is required.
		/// </summary>
		public LocalizationRequiredAttribute() : this(true) { }
		public LocalizationRequiredAttribute(Boolean required) => Required = required;

		public Boolean Required { get; private set; }
	}

	/// <summary>
	/// This is a marker only. It carries no data, so its meaning lies with whatever tool reads it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class InvokerParameterNameAttribute : Attribute { }
}
