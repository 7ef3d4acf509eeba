/*
 * Base for salesflow actions defined by a JSON object. Most properties are read from that JSON on
 * every access, and BuildFromJson picks the subclass from its 'type'. Evaluate first checks
 * IsValid. If a 'rule' object is present, it evaluates the rule against the context and keeps the
 * matching context, which subclasses and auxiliary actions reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FormulaEngine.Engine;
using Newtonsoft.Json.Linq;
using Shared.Models;
using Shared.Salesflow.Formula;
using Shared.Salesflow.Rule;

namespace Shared.Salesflow.Action
{
	public abstract class SalesflowAction : IVelririxAction
	{
		protected SalesflowAction(JObject actionJson) => ActionJson = actionJson;

		public Dictionary<string, object> CustomValues { get; } = new Dictionary<string, object>();

		protected readonly JObject ActionJson;
		/// <summary>
		/// Evaluate sets this on a rule match and clears it on a miss. It is copied into auxiliary
		/// actions when they are built.
		/// </summary>
		public SalesflowContext MatchingContext;

		public string IconName => ActionJson.TryGetValue("iconName", out var value) ? value.ToString() : null;

		/// <summary>
		/// The dictionary is built anew on every read. Each object-valued entry under
		/// 'formulaVariables' becomes a rule keyed by its name, and other entries are skipped. A
		/// missing or non-object section gives an empty dictionary.
		/// </summary>
		public Dictionary<string, SalesflowRule> Variables
		{
			get
			{
				if (ActionJson.TryGetValue("formulaVariables", out var token) && token.Type == JTokenType.Object)
				{
					var jsonObject = token as JObject;
					if (jsonObject != null)
					{
						var result = new Dictionary<string, SalesflowRule>(token.Count());
						foreach (var tokenPair in jsonObject)
						{
							var key = tokenPair.Key;
							var value = tokenPair.Value;
							if (value != null && value.Type == JTokenType.Object)
							{
								result[key] = SalesflowRule.From(value.ToObject<JObject>());
							}
						}

						return result;
					}
				}

				return new Dictionary<string, SalesflowRule>(0);
			}
		}

		/// <summary>
		/// Each read builds fresh action instances marked as auxiliary and gives them this action's
		/// current MatchingContext. Reading it before Evaluate passes on whatever context was there
		/// before. Non-object entries are skipped.
		/// </summary>
		public List<SalesflowAction> AuxiliaryActions
		{
			get
			{
				var result = new List<SalesflowAction>();
				if (!ActionJson.TryGetValue("auxiliaryActions", out var token) || token.Type != JTokenType.Array)
				{
					return result;
				}

				var actionsArray = JArray.FromObject(token);
				result.AddRange(actionsArray
					.Where(actionJson => actionJson.Type == JTokenType.Object)
					.Select(actionJson =>
					{
						var action = BuildFromJson(JObject.FromObject(actionJson), true);
						action.MatchingContext = MatchingContext;
						return action;
					})
				);
				return result;
			}
		}

		public string Id => ActionJson.TryGetValue("id", out var value) ? value.ToString() : null;
		public virtual bool IsAuxiliary => false;
		public string Type => ActionJson.TryGetValue("type", out var value) ? value.ToString() : null;
		public virtual string ModelType => null;
		public string Label => ActionJson.TryGetValue("label", out var value) ? value.ToString() : null;
		public string LabelColor => ActionJson.TryGetValue("labelColor", out var value) ? value.ToString() : null;

		/// <summary>
		/// Maps each entry's key to its formula. Assistant actions take the key from 'key', and
		/// other actions from 'fieldKey'. Entries missing either value are skipped, and a repeated
		/// key keeps the last formula.
		/// </summary>
		public Dictionary<string, string> FormulaValues
		{
			get
			{
				if (ActionJson.TryGetValue("values", out var values) && values.Type == JTokenType.Array)
				{
					var result = new Dictionary<string, string>(values.Count());
					foreach (JToken actionJson in values)
					{
						if (actionJson.Type == JTokenType.Object)
						{
							if (((JObject)actionJson).TryGetValue((Type == "assistant" ? "key" : "fieldKey"), out var key)
							    && ((JObject)actionJson).TryGetValue("formula", out var formula))
							{
								result[key.ToString()] = formula.ToString();
							}
						}
					}

					return result;
				}

				return new Dictionary<string, string>();
			}
		}

		public virtual bool IsValid(IServiceInteractions serviceInteractions)
		{
			return Id != null && Type != null && Label != null;
		}

		public bool ShouldShowUi()
		{
			// Auxiliary actions never show UI. Otherwise interface.mode 'none' hides it, and any
			// other or missing mode shows it.
			if (IsAuxiliary)
			{
				return false;
			}

			if (ActionJson.TryGetValue("interface", out var interfaceToken) && interfaceToken.Type == JTokenType.Object)
			{
				var jsonObject = interfaceToken as JObject;
				if (jsonObject != null && jsonObject.TryGetValue("mode", out var mode))
				{
					switch (mode.ToString())
					{
						case "normal":
							return true;
						case "none":
							return false;
					}
				}
			}

			return true;
		}

		public void SetCustomProperties(Dictionary<string, object> customProperties)
		{
			// A null or empty input leaves the existing values untouched. Matching keys are
			// overwritten.
			if (customProperties == null || customProperties.Count <= 0)
			{
				return;
			}

			foreach (var keyValuePair in customProperties)
			{
				CustomValues[keyValuePair.Key] = keyValuePair.Value;
			}
		}

		public void SetCustomProperty(string key, string value)
		{
			CustomValues[key] = value;
		}

		public virtual bool Evaluate(SalesflowContext context, IServiceInteractions serviceInteractions)
		{
			// IsValid is virtual, so subclasses run their own validation here before any rule is
			// checked.
			if (!IsValid(serviceInteractions))
			{
				return false;
			}

			if (ActionJson.TryGetValue("rule", out var ruleToken) && ruleToken.Type == JTokenType.Object)
			{
				var (matchingContext, matched) = SalesflowRule.From(ruleToken.ToObject<JObject>(), serviceInteractions)
					.Evaluate(context);
				// A miss clears any context left from an earlier evaluation.
				MatchingContext = matched ? matchingContext : null;
				return matched;
			}

			// Without a rule, any valid action matches.
			return true;
		}

		public static SalesflowAction BuildFromJson(JObject actionJson, bool isAuxiliary = false)
		{
			// A missing, empty or unrecognised type yields an UnknownAction. Only create, view,
			// edit and delete actions keep the auxiliary flag.
			if (actionJson.TryGetValue("type", out var value)
				&& !String.IsNullOrEmpty(value.ToString()))
			{
				switch (value.ToString())
				{
					case "assistant":
						return new AssistantAction(actionJson);
					case "create":
					case "view":
					case "edit":
					case "delete":
						return new CreateEditViewAction(actionJson, isAuxiliary);
				}
			}

			return new UnknownAction(actionJson);
		}
	}
}
