/*
 * Base for formula functions that need salesflow state. Execute sends evaluation to a
 * SalesflowFormulaContext overload when the visitor carries one. Two static helpers search the
 * chain of salesflow contexts, following PreviousContext, for an object of the requested model
 * types. The first helper matches only objects whose own model type is requested; the second can
 * also return related references held by activity, contact and note objects. Both stop at the
 * first match and return null when the chain runs out.
 */
using FormulaEngine.Engine;
using FormulaEngine.Engine.Function;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Formula;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;
using Shared.Salesflow.Rule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Shared.Salesflow.Formula.Function
{
    public abstract class SalesflowAwareFunction : VelririxFunction
    {
        protected const string VelririxDisplayName = "VelririxDisplayName";
        protected const string VelririxDateTime = "VelririxDateTime";
        protected const string VelririxSalesflowValueForModelTypes = "VelririxSalesflowValueForModelTypes";
        protected const string VelririxSalesflowValueForReferenceField = "VelririxSalesflowValueForReferenceField";
        protected const string VelririxChooseFromMergedContact = "VelririxChooseFromMergedContact";
        protected SalesflowAwareFunction(string functionName, int argumentCount = 0) : base(functionName, argumentCount)
        {
        }
        /// <summary>
        /// Dispatches to the SalesflowFormulaContext overload only when the visitor's formula
        /// context is one; any other context falls back to the base implementation with the same
        /// results.
        /// </summary>
        protected override Result Execute(VelririxExpressionVisitor visitor, List<Result> results)
        {
            if (!(visitor.FormulaContext is SalesflowFormulaContext context))
            {
                return base.Execute(visitor, results);
            }

            return Execute(context, results);
        }
        /// <summary>
        /// Derived functions override this to compute their result; if it is not overridden, it
        /// yields an error Result naming the function instead of a value.
        /// </summary>
        protected virtual Result Execute(SalesflowFormulaContext formulaContext, List<Result> results)
        {
            return Result.FromError("Execute not implemented in function : " + FunctionName);
        }
        /// <summary>
        /// Follows PreviousContext links from the given context, skipping contexts that have no
        /// model object, and returns the first object whose ModelType is in modelTypes, or null
        /// once the chain ends. Example: with modelTypes [Account] and a chain Contact, then a
        /// context with no object, then Account, the first context is skipped by type, the second
        /// by having no object, and the Account object from the third is returned.
        /// </summary>
        protected static IVelririxObject GetVelririxObjectMatchingModelTypes(SalesflowContext context, List<string> modelTypes)
        {
            if (context == null)
            {
                return null;
            }
            if (context.SalesflowModelObject == null)
            {
                return GetVelririxObjectMatchingModelTypes(context.PreviousContext, modelTypes);
            }

            var velririxObject = context.SalesflowModelObject.VelririxObject;
            var modelType = velririxObject.ModelType;
            return !modelTypes.Contains(modelType) ? GetVelririxObjectMatchingModelTypes(context.PreviousContext, modelTypes) : velririxObject;
        }
        /// <summary>
        /// Works like the method above, except that activity, contact and note objects can answer
        /// with a related reference instead of themselves, so asking for Account while a Contact is
        /// current yields that contact's account reference. An empty modelTypes list returns null
        /// at once.
        /// </summary>
        protected static object GetFirstOriginalItemOfType(SalesflowContext context, List<string> modelTypes)
        {
            if (context == null || !modelTypes.Any())
            {
                return null;
            }

            var salesflowObject = context.SalesflowModelObject;
            if (salesflowObject == null)
            {
                return GetFirstOriginalItemOfType(context.PreviousContext, modelTypes);
            }

            var velririxObject = salesflowObject.VelririxObject;
            var modelType = salesflowObject.ModelType;
            switch (modelType)
            {
                case "Log":
                case "Task":
                case "Event":
                case "EventLog":
                    // The who reference is tried whenever Contact or Lead is requested, and the
                    // what reference only when neither is, so a list holding both Contact and
                    // Account never reads the what field. A reference of a non-requested type
                    // falls through to the previous context.
                    if (modelTypes.Contains("Contact") || modelTypes.Contains("Lead"))
                    {
                        if (velririxObject.GetValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX) is ReferenceObject whoReference
                            && modelTypes.Contains(whoReference.GetReferenceObjectType()))
                        {
                            return whoReference;
                        }
                    }
                    else if (modelTypes.Contains("Account") || modelTypes.Contains("Opportunity"))
                    {
                        if (velririxObject.GetValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX) is ReferenceObject whatReference
                            && modelTypes.Contains(whatReference.GetReferenceObjectType()))
                        {
                            return whatReference;
                        }
                    }
                    break;

                case "Contact":
                    if (modelTypes.Contains("Contact"))
                        return velririxObject;
                    if (modelTypes.Contains("Account"))
                    {
                        var accountValue = velririxObject.GetValue(SharedConstants.FIELD_ACCOUNTID_VELRIRIX);

                        // The account field may hold an AmoReference, raw JSON or a
                        // ReferenceObject, tested in that order; JSON is turned into a
                        // ReferenceObject. Any other value, including null, ends in the recursion
                        // below.
                        switch (accountValue)
                        {
                            case AmoReference amoReference:
                                return amoReference;
                            case JObject jobject:
                                return ReferenceObject.FromJson(jobject);
                            case ReferenceObject accountReference:
                                return accountReference;
                        }
                    }
                    break;

                case "Note":
                    var parentValue = velririxObject.GetValue(SharedConstants.FIELD_PARENTID_VELRIRIX);
                    if (parentValue is ReferenceObject parentReference && modelTypes.Contains(parentReference.GetReferenceObjectType()))
                    {
                        // Returns the parent reference itself, not a resolved object.
                        return parentValue;
                    }
                    break;

                default:
                    // Every other model type matches only by its own type name.
                    return modelTypes.Contains(modelType)
                        ? salesflowObject.VelririxObject
                        : GetFirstOriginalItemOfType(context.PreviousContext, modelTypes);
            }
            return GetFirstOriginalItemOfType(context.PreviousContext, modelTypes);
        }
    }
}
