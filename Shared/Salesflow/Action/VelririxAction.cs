/*
 * Action built in code rather than from JSON. The nested Builder collects the label, type, model
 * type, target object, formula values and custom properties. Build copies these into a new action
 * with a fresh GUID id. Validity depends on type: create needs a model type, view, edit and delete
 * need an object, and punchout needs the PunchOutActionUrl custom value. Any other non-null type
 * passes. These actions always show UI and are never auxiliary.
 */
using System;
using System.Collections.Generic;
using Shared.Utils;
using Shared.Models;

namespace Shared.Salesflow.Action
{
	public sealed class VelririxAction : IVelririxAction
	{
		public class Builder
		{
			private string _label;
			private string _modelType;
			private IVelririxObject _velririxObject;
			private string _type;

			/// <summary>
			/// Set the row label
			/// </summary>
			public Builder SetLabel(string label)
			{
				_label = label;
				return this;
			}

			/// <summary>
			/// Set the action type
			/// </summary>
			public Builder SetActionType(string type)
			{
				_type = type;
				return this;
			}

			/// <summary>
			/// Set the model type (only relevant for 'create')
			/// </summary>
			public Builder SetModelType(string modelType)
			{
				_modelType = modelType;
				return this;
			}

			/// <summary>
			/// Set the object (only relevant for 'view', 'edit' and 'delete')
			/// </summary>
			public Builder SetObject(IVelririxObject velririxObject)
			{
				_velririxObject = velririxObject;
				return this;
			}

			/* ___ Formula values ___ */
			private readonly Dictionary<string, string> _formulaValues = new Dictionary<string, string>();

			public Builder SetFormulaValues(Dictionary<string, string> formulaValues)
			{
				if (formulaValues != null)
				{
					_formulaValues.AddRange(formulaValues);
				}

				return this;
			}

			/* ___ Other data ___ */
			private readonly Dictionary<string, object> _customProperties = new Dictionary<string, object>();

			public Builder SetCustomProperties(Dictionary<string, object> customProperties)
			{
				if (customProperties != null)
				{
					_customProperties.AddRange(customProperties);
				}

				return this;
			}

			/// <summary>
			/// Any existing value for the key is replaced rather than failing on a duplicate.
			/// </summary>
			public Builder SetCustomProperty(string key, string value)
			{
				if (_customProperties.ContainsKey(key))
				{
					_customProperties.Remove(key);
				}

				_customProperties.Add(key, value);

				return this;
			}

			/// <summary>
			/// Build the action object from the current settings
			/// </summary>
			public IVelririxAction Build()
			{
				// The action takes the builder's own dictionaries, not copies. Later Set calls on
				// the same builder therefore also change actions it has already built. Each Build
				// gives a new id.
				var action = new VelririxAction
				{
					Id = Guid.NewGuid().ToString(),
					Label = _label,
					Type = _type,
					ModelType = _modelType,
					VelririxObject = _velririxObject,
					FormulaValues = _formulaValues,
					CustomValues = _customProperties
				};
				return action;
			}
		}

		public Dictionary<string, string> FormulaValues { get; private set; } = new Dictionary<string, string>();

		public Dictionary<string, object> CustomValues { get; private set; } = new Dictionary<string, object>();

		/// <summary>
		/// The constructor is private, so instances come only from Builder.
		/// </summary>
		private VelririxAction()
		{
		}

		/// <summary>
		/// Custom-value key that a punchout action must carry to be valid.
		/// </summary>
		public const string PunchOutActionUrl = "PunchOutActionUrl";

		public IVelririxObject VelririxObject { get; private set; }

		public bool IsValid(IServiceInteractions serviceInteractions)
		{
			if (Type == null) return false;
			switch (Type)
			{
				case "create":
					return ModelType != null;
				case "view":
				case "edit":
				case "delete":
					return VelririxObject != null;
				case "punchout":
					return CustomValues.TryGetValue(PunchOutActionUrl, out _);
				default:
					return true;
			}
		}

		public bool ShouldShowUi()
		{
			return true;
		}

		public string Id { get; private set; }
		public string Label { get; private set; }
		public string Type { get; private set; }
		/// <summary>
		/// LabelColor has no setter and isn't assigned anywhere, so it is always null.
		/// </summary>
		public string LabelColor { get; }
		public bool IsAuxiliary => false;

		public string ModelType { get; private set; }

		public const string IsShareWithSalesforce = "IsShareWithSalesforce";
	}
}
