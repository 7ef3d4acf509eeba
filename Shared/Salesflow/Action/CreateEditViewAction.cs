/*
 * Salesflow action for create, view, edit and delete, with its settings read from the action JSON.
 * IsValid applies the base checks and requires a model type. It then builds a
 * ClientCustomizationHelper and decides by type. Evaluate runs the base rule check, which calls
 * IsValid and so sets that helper. For edit actions only, it then evaluates the object formula
 * against the matched context and checks whether the resulting object is editable. The static
 * IsCreatable and IsEditable split standard from custom model types.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using Shared.Salesflow.Formula;

namespace Shared.Salesflow.Action
{
	public class CreateEditViewAction : SalesflowAction
	{
		public CreateEditViewAction(JObject actionJson, bool isAuxiliary = false) : base(actionJson)
		{
			IsAuxiliary = isAuxiliary;
		}

		public override bool IsAuxiliary { get; }

		public override string ModelType => ActionJson.TryGetValue("modelType", out var value) ? value.ToString() : null;

		public string RecordTypeId => ActionJson.TryGetValue("recordTypeId", out var value) ? (string)value : null;

		public string SyncToSourceType => ActionJson.TryGetValue("syncToSourceType", out var value) ? (string)value : null;

		/// <summary>
		/// A missing key gives false; a present value is cast to bool.
		/// </summary>
		public bool ConnectToOriginalOrMasterObject => ActionJson.TryGetValue("connectToOriginalOrMasterObject", out var value) && (bool)value;

		/// <summary>
		/// This is converted again on every access, and it is null when 'interface' is absent.
		/// </summary>
		private JObject Interface => ActionJson["interface"]?.ToObject<JObject>();

		public string Title => Interface != null && Interface.TryGetValue("title", out var value) ? value.ToString() : null;

		/// <summary>
		/// This is true only when interface.extras is a JSON object whose 'event-content-type'
		/// equals 'sync-to-salesforce'. Any missing step gives false.
		/// </summary>
		public bool IsLocalItemSyncingToCrm
		{
			get
			{
				if (Interface == null)
				{
					return false;
				}

				if (Interface.TryGetValue("extras", out var extras) && extras.Type == JTokenType.Object)
				{
					var extrasJson = extras.ToObject<JObject>();
					if (extrasJson != null && extrasJson.TryGetValue("event-content-type", out var eventContentType))
					{
						return "sync-to-salesforce".Equals(eventContentType.ToString());
					}
				}

				return false;
			}
		}

		public string ObjectFormula
		{
			get
			{
				// 'object' must be a JSON object holding 'formula'. Otherwise the result is null,
				// which makes edit evaluation fail.
				if (ActionJson.TryGetValue("object", out var objectToken)
				    && objectToken.Type == JTokenType.Object
				    && JObject.FromObject(objectToken).TryGetValue("formula", out var formula))
				{
					return formula.ToString();
				}

				return null;
			}
		}

		private ClientCustomizationHelper ClientCustomization { get; set; }

		public override bool IsValid(IServiceInteractions serviceInteractions)
		{
			if (!base.IsValid(serviceInteractions))
			{
				return false;
			}

			if (ModelType == null)
			{
				return false;
			}

			// The helper is rebuilt on each validation, and IsEditable later reads this instance.
			ClientCustomization = new ClientCustomizationHelper(serviceInteractions);

			switch (Type)
			{
				case "create":
					return ClientCustomization.IsCreateable(ModelType, SyncToSourceType);
				case "edit":
					return ClientCustomization.IsEditable(ModelType);
				case "view":
					return true;
				case "delete":
					// Delete actions never pass validation here.
					return false;
				default:
					return false;
			}
		}

		public override bool Evaluate(SalesflowContext context, IServiceInteractions serviceInteractions)
		{
			if (!base.Evaluate(context, serviceInteractions))
			{
				return false;
			}

			// Only edit actions need the object check. Every other type passes once the base rule
			// matches.
			if (Type != "edit")
			{
				return true;
			}

			return IsEditable(serviceInteractions);
		}

		private bool IsEditable(IServiceInteractions serviceInteractions)
		{
			if (ObjectFormula == null)
			{
				return false;
			}

			// The base Evaluate sets this on a rule match. When the action has no rule, the field
			// keeps whatever it held before, and a null refuses the edit.
			if (MatchingContext == null)
			{
				return false;
			}

			var salesflowContext = SalesflowFormulaContext.From(MatchingContext, serviceInteractions);
			var result = FormulaEngine.Engine.VelririxFormula.From(ObjectFormula).Evaluate(salesflowContext);
			if (!result.IsValidAndNotNull())
			{
				return false;
			}

			// Full objects get the source-aware check. References are judged by their type name
			// alone.
			switch (result.Value)
			{
				case IVelririxObject velririxObject:
					return ClientCustomization.IsEditable(velririxObject);
				case ReferenceObject referenceObject:
					return ClientCustomization.IsEditable(referenceObject.GetReferenceObjectType());
				case AmoReference amoReference:
					return ClientCustomization.IsEditable(amoReference.Type);
				default:
					return false;
			}
		}

		/// <summary>
		/// Local Event creation is always refused. Custom types follow their configured
		/// IsCreateable flag, which is false when no config exists. Standard types defer to the
		/// customizations provider. For example, ("Event", isLocal true) gives false before any
		/// provider is asked.
		/// </summary>
		public static bool IsCreatable(string modelType, bool isLocal, ICustomizationsProvider customizations, IDbConfigProvider dbConfig)
		{
			if (isLocal && modelType == "Event")
			{
				return false;
			}

			if (!IsStandardObject(modelType))
			{
				return dbConfig.GetCustomObjectConfig(modelType)?.IsCreateable ?? false;
			}

			return customizations.CanCreateStandardObject(modelType, isLocal);
		}

		/// <summary>
		/// Custom types use their configured IsEditable flag, false when no config exists. Standard
		/// types ask the customizations provider with the local flag.
		/// </summary>
		private static bool IsEditable(string modelType, bool isLocal, ICustomizationsProvider customizations, IDbConfigProvider dbConfig)
		{
			if (!IsStandardObject(modelType))
			{
				return dbConfig.GetCustomObjectConfig(modelType)?.IsEditable ?? false;
			}

			return customizations.CanEditStandardObject(modelType, isLocal);
		}

		/// <summary>
		/// These are the nine standard model types. Any other name, including null, counts as
		/// custom.
		/// </summary>
		private static bool IsStandardObject(string modelType)
		{
			return modelType switch
			{
				"Contact" => true,
				"Lead" => true,
				"Account" => true,
				"Opportunity" => true,
				"Task" => true,
				"Log" => true,
				"EventLog" => true,
				"Event" => true,
				"Note" => true,
				_ => false
			};
		}

		/// <summary>
		/// Wraps the service interactions and resolves each provider again on every access.
		/// </summary>
		private class ClientCustomizationHelper
		{
			private readonly IServiceInteractions _serviceInteractions;

			private ICustomizationsProvider Customizations => _serviceInteractions.CustomizationsProvider;

			private IDbConfigProvider DbConfig => _serviceInteractions.DbConfigProvider;

			private ISourcesProvider SourcesProvider => _serviceInteractions.SourcesProvider;

			private IDeviceInfoProvider DeviceInfoProvider => _serviceInteractions.DeviceInfoProvider;

			public ClientCustomizationHelper(IServiceInteractions serviceInteractions)
			{
				_serviceInteractions = serviceInteractions;
			}

			public bool IsCreateable(string modelType, string syncToSource)
			{
				// Any sync target other than 'salesforce' or 'evlevex', including null, counts as
				// local.
				var isLocal = !"salesforce".Equals(syncToSource) && !"evlevex".Equals(syncToSource);

				// On this path custom types only need to be supported. The configured IsCreateable
				// flag is not consulted here.
				if (!IsStandardObject(modelType))
				{
					return DbConfig.IsSupportedCustomObjectType(modelType);
				}

				return CreateEditViewAction.IsCreatable(modelType, isLocal, Customizations, DbConfig);
			}

			public bool IsEditable(string modelType)
			{
				// This is a type-level check: any standard type or supported custom type passes,
				// and no source is looked at.
				return IsStandardObject(modelType) || DbConfig.IsSupportedCustomObjectType(modelType);
			}

			public bool IsEditable(IVelririxObject velririxObject)
			{
				Source source = null;
				switch (velririxObject)
				{
					case CxContact contact:
						// A merged contact with no original list is refused. It is also refused
						// when every original's source is unknown or is another device. For
						// example, originals all from another phone are refused, while one
						// Salesforce original lets the check continue.
						if (contact.IsMerged)
						{
							if (contact.OriginalContacts == null)
							{
								return false;
							}

							var isAnySourceDevice = contact.OriginalContacts.Select(cx => SourcesProvider.GetSourceById(cx.Source))
								.All(s => s == null || (s.IsDevice() && !DeviceInfoProvider.IsCurrentDevice(s)));

							if (isAnySourceDevice)
							{
								return false;
							}
						}

						source = SourcesProvider.GetSourceById(contact.Source);
						// Companies and persons whose source is a device other than this one can't
						// be edited.
						if ((contact.IsCompany || contact.IsPerson) && source != null && source.IsDevice() && !DeviceInfoProvider.IsCurrentDevice(source))
						{
							return false;
						}

						break;
					case CruxObject cruxObject:
						source = SourcesProvider.GetSourceById(cruxObject.Source);
						break;
					case Models.ActivityItem.VelririxActivityItem activityItem:
						source = SourcesProvider.GetSourceById(activityItem.GetSourceId());
						break;
				}

				// An unresolved source counts as local. Only Salesforce and EvleVex sources are
				// non-local.
				var isLocal = source == null || (!source.IsSalesforce() && !source.IsEvleVex());
				var modelType = velririxObject.ModelType;

				if (!IsStandardObject(modelType))
				{
					return DbConfig.IsSupportedCustomObjectType(modelType);
				}

				return CreateEditViewAction.IsEditable(modelType, isLocal, Customizations, DbConfig);
			}
		}
	}
}
