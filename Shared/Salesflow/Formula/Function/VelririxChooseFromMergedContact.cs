/*
 * Picks one contact, either the given contact or, when that contact is merged, one of its original
 * contacts, optionally limited to a source type and ordered by sort formulas.
 * ValidateAndExecuteFunction evaluates the entity, source type and sort orders with the visitor,
 * but keeps each sort field as raw formula text, and Execute unpacks that list by position.
 * Execute uses the RootMatchedSalesflowObject repository value when no object was given, filters
 * the originals by source type, and calls Sort to order them by evaluating each sort formula
 * against every contact. The first contact after sorting is the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Antlr4.Runtime;
using FormulaEngine.Engine;
using FormulaEngine.Parser.Generated;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using Shared.Salesflow.Context;

namespace Shared.Salesflow.Formula.Function
{
    public class VelririxChooseFromMergedContact : SalesflowAwareFunction
    {
        /// <summary>
        /// Only the exact string OrderDesc reverses a comparison in SortModel; any other order
        /// text, including OrderAsc, sorts ascending.
        /// </summary>
        private const string OrderAsc = "ascending";
        private const string OrderDesc = "descending";

        /// <summary>
        /// Builds the positional result list that Execute expects: entity and source type first,
        /// then alternating sort field and sort order entries.
        /// </summary>
        protected override Result ValidateAndExecuteFunction(VelririxExpressionVisitor visitor,
            VelririxGrammarParser.ParameterizedFunctionContext context)
        {
            var exprContexts = context.expr();
            var numOfArgs = exprContexts.Length;

            var results = new List<Result>();
            //VelririxChooseContact(contact | modelName, SourceType, "sort_param_1", "asc_desc_1", "sort_param_2", "asc_desc_2", ...)
            switch (numOfArgs)
            {
                // With one argument it is taken as the source type, and Execute later falls back
                // to the repository object.
                case 1:
                    // Only sourceType is provided
                    results.Add(visitor.Visit(exprContexts[0])); //sourcetype
                    break;
                case 2:
                    // Entity and sourceType are provided
                    results.Add(visitor.Visit(exprContexts[0])); //context
                    results.Add(visitor.Visit(exprContexts[1])); //sourceType
                    break;
                case 3:
                    // Entity, sourceType and sortField are provided
                    results.Add(visitor.Visit(exprContexts[0])); //context
                    results.Add(visitor.Visit(exprContexts[1])); //sourceType

                    // The sort field is kept as unevaluated text so Sort can evaluate it once per
                    // contact; with a single sort field, Execute applies ascending order.
                    var sortField1 = exprContexts[2].GetText();
                    results.Add(Result.FromValue(sortField1)); // "sort_param_1"
                    break;
                // Four, six, eight and more arguments are accepted. Zero arguments, or an odd
                // count of five or more, end here with the message returned as a value. For
                // example, six arguments give entity, type and two field/order pairs.
                default:
                    // Entity, sourceType and Multiple sortFields are provided
                    // Even number of parameters are required after Entity and Type arg
                    if (numOfArgs > 2 && numOfArgs % 2 == 0)
                    {
                        results.Add(visitor.Visit(exprContexts[0])); // Entity
                        results.Add(visitor.Visit(exprContexts[1])); // SourceType
                        var i = 2;
                        // The index advances twice per pass, so each pass consumes a field and
                        // then an order; the even-count check keeps the second read in range.
                        while (i < exprContexts.Length)
                        {
                            var sortField = exprContexts[i++].GetText();
                            results.Add(Result.FromValue(sortField)); // "sort_param_3" ....

                            results.Add(visitor.Visit(exprContexts[i++])); // sort order, "ascending" / "descending"
                        }
                    }
                    else
                    {
                        return Result.FromValue("Invalid arguments to function : " + FunctionName);
                    }

                    break;
            }

            // Results that are invalid or null are collected and the loop returns the first of
            // them, so a failing argument becomes the function's result. Only when none fail does
            // execution continue with the list.
            var invalidResult = results.Where(result => !result.IsValidAndNotNull()).ToList();
            foreach (var result in invalidResult)
            {
                return result;
            }

            return Execute(visitor, context, results);
        }

        public VelririxChooseFromMergedContact() : base(nameof(VelririxChooseFromMergedContact), -1)
        {
        }

        /// <summary>
        /// Unpacks results by position, checks the source type, resolves the contact, and returns
        /// either the contact itself or one of its original contacts.
        /// </summary>
        protected override Result Execute(SalesflowFormulaContext formulaContext, List<Result> results)
        {
            CruxObject objectInContext = null;
            var syncToSourceType = "";
            var sortFormulas = new List<Tuple<string, string>>();
            var resultCount = results.Count;
            switch (resultCount)
            {
                case 1:
                    syncToSourceType = results[0].Value as string;
                    break;
                case 2:
                    objectInContext = results[0].Value as CxContact;
                    syncToSourceType = results[1].Value as string;
                    break;
                case 3:
                    objectInContext = results[0].Value as CruxObject;
                    syncToSourceType = results[1].Value as string;

                    var defaultSortField = results[2].Value as string;
                    sortFormulas.Add(new Tuple<string, string>(defaultSortField, OrderAsc));
                    break;
                default:
                    objectInContext = results[0].Value as CruxObject;
                    syncToSourceType = results[1].Value as string;

                    // Reads pairs starting at index 2; because the results were built as
                    // field/order pairs, the count after the first two is even.
                    var j = 2;
                    while (j < resultCount)
                    {
                        var sortField = results[j++].Value as string;
                        var orderDefinition = results[j++].Value as string;
                        sortFormulas.Add(new Tuple<string, string>(sortField, orderDefinition));
                    }

                    break;
            }

            // An empty source type passes here and later means no source filtering; a null one,
            // for example from a non-string value, fails here.
            if (!IsValidSource(syncToSourceType))
            {
                return Result.FromError("Invalid Param : SyncToSourceType is not valid");
            }

            // When no object was passed, the matched root object stored in the repository is used
            // instead, if it is a CruxObject.
            if (objectInContext == null)
            {
                if (formulaContext.VelririxRepository.GetValue("RootMatchedSalesflowObject") is CruxObject obj)
                {
                    objectInContext = obj;
                }
            }

            if (!(objectInContext is CxContact contact))
            {
                return Result.FromError("Invalid Param : Object is not a contact");
            }

            var sourceProvider = formulaContext.ServiceInteractions.SourcesProvider;
            // A non-merged contact is returned when no source type was requested or its own source
            // has that type; otherwise the value is null rather than an error.
            if (!contact.IsMerged)
            {
                return Result.FromValue(
                    string.IsNullOrWhiteSpace(syncToSourceType) || sourceProvider
                        .GetSourceById(contact.Source)?
                        .SourceType == syncToSourceType ? contact : null);
            }

            var originalContacts = contact.OriginalContacts;
            if (!originalContacts.Any())
            {
                return Result.FromError("Contact is a merged contact but doesn't have any original contacts.");
            }

            // Originals whose source lookup returns null never match a non-empty source type and
            // are dropped.
            var filteredContacts = new List<CxContact>();
            if (string.IsNullOrWhiteSpace(syncToSourceType))
            {
                filteredContacts.AddRange(originalContacts);
            }
            else
            {
                filteredContacts.AddRange(originalContacts
                    .Select(originalContact =>
                        new
                        {
                            originalContact, source = sourceProvider.GetSourceById(originalContact.Source)
                        })
                    .Where(a => a.source?.SourceType == syncToSourceType)
                    .Select(a => a.originalContact));
            }

            // Sort rewrites filteredContacts in place and returns that same list; with no sort
            // formulas the order is unchanged, so the first matching original is chosen.
            var sorted = Sort(formulaContext, filteredContacts, sortFormulas);

            // The list is also empty when no original contact has the requested source type.
            if (!sorted.Any())
            {
                return Result.FromError("Sorting returned no contacts");
            }

            return Result.FromValue(sorted.First());
        }

        /// <summary>
        /// Applies the sort keys from last to first, each as a full stable OrderBy, so the final
        /// order is by the first key, with ties broken by the later keys. For example, keys (A
        /// ascending, B descending) sort by B descending first and then by A ascending, which keeps
        /// the B order among equal A values.
        /// </summary>
        private List<CxContact> Sort(SalesflowFormulaContext formulaContext, List<CxContact> filteredContacts,
            List<Tuple<string, string>> sortParams)
        {
            var serviceInteractions = formulaContext.ServiceInteractions;
            var sortModels = new List<SortModel>();

            foreach (var (sortFormula, sortOrder) in Enumerable.Reverse(sortParams))
            {
                sortModels.Clear();
                // Each contact is wrapped in a fresh Viewed-mode context with no previous context,
                // and the sort formula is parsed and evaluated against it. Invalid or null results
                // become null sort values.
                sortModels.AddRange(filteredContacts
                    .Select(contact => new
                    {
                        contact,
                        salesflowContext = new SalesflowContext(previousContext: null, salesflowMode: Context.Mode.Viewed,
                            salesflowModelObject: new ModelObject(contact))
                    })
                    .Select(a =>
                        new
                        {
                            a.contact,
                            a.salesflowContext,
                            salesflowFormulaContext = SalesflowFormulaContext.From(a.salesflowContext,
                                serviceInteractions, null, null)
                        })
                    .Select(a =>
                        new
                        {
                            a.contact,
                            a.salesflowContext,
                            a.salesflowFormulaContext,
                            result = VelririxFormula.From(sortFormula).Evaluate(a.salesflowFormulaContext)
                        })
                    .Select(a => new SortModel(a.contact, a.result.IsValidAndNotNull() ? a.result.Value : null, sortOrder)));
                // OrderBy is stable, so contacts that compare equal keep the order left by the
                // previous pass.
                var stableSorted = sortModels.OrderBy(s => s).ToList();
                filteredContacts.Clear();
                filteredContacts.AddRange(stableSorted.Select(s => s.Contact));
            }

            return filteredContacts;
        }

        /// <summary>
        /// Accepts exactly the listed source types or the empty string; null matches no case and
        /// returns false.
        /// </summary>
        private static bool IsValidSource(string syncToSourceType)
        {
            bool result;
            switch (syncToSourceType)
            {
                case "salesforce":
                case "evlevex":
                case "syrivex":
                case "device":
                case "":
                    result = true;
                    break;
                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Holds a contact with its evaluated sort value and its order, so OrderBy can compare
        /// entries through CompareTo.
        /// </summary>
        private class SortModel : IComparable<SortModel>
        {
            public readonly CxContact Contact;
            private readonly object _value;
            private readonly string _order;

            public SortModel(CxContact contact, object value, string order)
            {
                Contact = contact;
                _value = value;
                _order = order;
            }

            public int CompareTo(SortModel other)
            {
                // Null values sort after every non-null value in either order, and two nulls
                // compare equal.
                if (_value == null)
                {
                    return other._value == null ? 0 : 1;
                }

                if (other._value == null)
                {
                    return -1;
                }

                // Values of the same supported type are compared directly, with descending order
                // swapping the operands. When other holds a different type, or the type is not
                // listed, the method returns -1, so this entry sorts first. Strings use ordinal
                // comparison, so for example "Zed" comes before "abe".
                switch (_value)
                {
                    case string value:
                        if (other._value is string otherValue)
                        {
                            return _order == OrderDesc
                                ? string.Compare(otherValue, value, StringComparison.Ordinal)
                                : string.Compare(value, otherValue, StringComparison.Ordinal);
                        }

                        return -1;
                    case int value:
                        if (other._value is int otherInt)
                        {
                            return _order == OrderDesc ? otherInt.CompareTo(value) : value.CompareTo(otherInt);
                        }

                        return -1;
                    case long value:
                        if (other._value is long otherLong)
                        {
                            return _order == OrderDesc ? otherLong.CompareTo(value) : value.CompareTo(otherLong);
                        }

                        return -1;
                    case double value:
                        if (other._value is double otherDouble)
                        {
                            return _order == OrderDesc ? otherDouble.CompareTo(value) : value.CompareTo(otherDouble);
                        }

                        return -1;
                    case decimal value:
                        if (other._value is decimal otherDecimal)
                        {
                            return _order == OrderDesc ? otherDecimal.CompareTo(value) : value.CompareTo(otherDecimal);
                        }

                        return -1;
                    case bool value:
                        if (other._value is bool otherBool)
                        {
                            return _order == OrderDesc ? otherBool.CompareTo(value) : value.CompareTo(otherBool);
                        }

                        return -1;

                    case DateTime value:
                        if (other._value is DateTime otherDateTime)
                        {
                            return _order == OrderDesc ? otherDateTime.CompareTo(value) : value.CompareTo(otherDateTime);
                        }

                        return -1;
                }

                return -1;
            }
        }
    }
}
