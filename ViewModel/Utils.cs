using System;
using System.Windows;
using Shared;
using Shared.DbConfig;

namespace ViewModel
{
	public static class Utils
	{
		/// <summary>
		/// Parsing ignores case. Null, empty or unparsable text gives defaultValue. Numeric text
		/// such as "5" also parses, even when no member has that value.
		/// </summary>
		public static T ToEnum<T>(this string strFieldType, T defaultValue) where T : struct
		{
			if (string.IsNullOrEmpty(strFieldType))
			{
				return defaultValue;
			}

			return !Enum.TryParse(strFieldType, true, out T fieldType) ? defaultValue : fieldType;
		}

		public static string GetLocalizedString(string strEng)
		{
			// A key missing from the application resources comes back unchanged as its own label.
			if (!Application.Current.Resources.Contains(strEng)) return strEng;
			return Application.Current.Resources[strEng].ToString();
		}
		
		/// <summary>
		/// Returns a localized metadata type label. Uses label from custom object config for
		/// custom objects and local resource string for standard objects otherwise.
		/// </summary>
		/// <param name="metadataType">A metadata type.</param>
		/// <param name="serviceInterface">A service interface with which to get the custom object config.</param>
		/// <returns>A localized metadata type label.</returns>
		public static string MetadataTypeToLabel(string metadataType, IServiceInteractions serviceInterface)
		{
			// Blank input is returned as it is, without any lookup.
			if (string.IsNullOrWhiteSpace(metadataType) || serviceInterface == null)
			{
				return metadataType;
			}

			switch (metadataType)
			{
				case "Contact":
					// If one of these four resource keys is missing, the result is null, not the
					// type name.
					var contactLabel = Application.Current.Resources["Oppty_Contact"];
					return contactLabel?.ToString();
				case "Account":
					var accountLabel = Application.Current.Resources["StrContactCompany"];
					return accountLabel?.ToString();
				case "Lead":
					var leadLabel = Application.Current.Resources["Lead"];
					return leadLabel?.ToString();
				case "Opportunity":
					var opptyLabel = Application.Current.Resources["Oppty_Opportunity"];
					return opptyLabel?.ToString();
				default:
					var customObjectConfig = serviceInterface.DbConfigProvider.GetCustomObjectConfig(metadataType);
					// An unknown custom object type falls back to the raw metadata type.
					return customObjectConfig == null ? metadataType : customObjectConfig.Label;
			}
		}
	}
}
