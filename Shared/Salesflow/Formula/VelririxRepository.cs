/*
 * Holds the named values that formulas read through the global Velririx accessor. A few reserved
 * keys are answered from the salesflow context chain, the action object or the context's auxiliary
 * values. Every other key maps to one value per action variable, computed when the repository is
 * built. The constructor evaluates each variable rule once against the given context, so later
 * changes to the context do not alter those stored values.
 */
using FormulaEngine.Engine;
using Shared.Constants;
using Shared.Models;
using Shared.Models.Concrete;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;
using System;
using System.Collections.Generic;

namespace Shared.Salesflow.Formula
{
    public class VelririxRepository
    {
        private const string RootMatchedSalesflowObject = "RootMatchedSalesflowObject";
        private const string LatestSalesflowObject = "LatestSalesflowObject";
        private const string MainActionObject = "MainActionObject";
        public const string ViewedCalendarDate = "ViewedCalendarDate";
        private const string ViewedCalendarDateTime = "ViewedCalendarDateTime";
        private readonly Dictionary<string, object> _formulaVariables = new Dictionary<string, object>();
        /// <summary>
        /// Rules keyed by variable name, taken from the action; null when there is no action.
        /// </summary>
        private readonly Dictionary<string, Rule.SalesflowRule> _actionVariables;
        private readonly SalesflowAction _salesflowAction;
        private readonly SalesflowContext _salesflowContext;

        public VelririxRepository(SalesflowAction salesflowAction, SalesflowContext salesflowContext)
        {
            _salesflowAction = salesflowAction;
            _salesflowContext = salesflowContext;
            _actionVariables = salesflowAction?.Variables;
            SetupFormulaVariables();
        }
        /// <summary>
        /// The VelririxObject that has initiated the Salesflow Action ( i.e. the Trigger VelririxObject )
        /// </summary>
        public IVelririxObject ActionObject { get; set; }
        /// <summary>
        /// Null when the repository was built without an action.
        /// </summary>
        public string ActionObjectModelType => _salesflowAction?.ModelType;

        /// <summary>
        /// Retrieves a certain value from the repository by <paramref name="key"/>
        /// </summary>
        /// <param name="key"></param>
        /// <returns>An object of value for <paramref name="key"/> or null if it is unavailable</returns>
        public object GetValue(string key)
        {
            // Reserved keys are matched first, so an action variable with one of these names can
            // never be read through this method.
            switch (key)
            {
                case RootMatchedSalesflowObject:
                    return GetRootMatchedSalesflowObject(_salesflowContext);
                case LatestSalesflowObject:
                    return GetLatestSalesflowObject();
                case MainActionObject:
                    return ActionObject;

                case ViewedCalendarDate:
                    return GetViewedCalenderDate();

                case ViewedCalendarDateTime:
                    return GetViewedCalenderDateTime();

                default:
                    // An unknown key gives null, the same as a variable whose rule failed.
                    return _formulaVariables.TryGetValue(key, out var value) ? value : null;
            }
        }
        /// <summary>
        /// Returns the object from the nearest context in the PreviousContext chain that has a
        /// model object, or null when none has one.
        /// </summary>
        private IVelririxObject GetRootMatchedSalesflowObject(SalesflowContext salesflowContext)
        {
            if (salesflowContext == null)
                return null;

            if (salesflowContext.SalesflowModelObject == null)
                return GetRootMatchedSalesflowObject(salesflowContext.PreviousContext);

            return salesflowContext.SalesflowModelObject.VelririxObject;
        }

        private void SetupFormulaVariables()
        {
            if (_actionVariables == null)
            {
                return;
            }

            foreach (var variable in _actionVariables)
            {
                // Each rule is evaluated once, here. A failed rule, or a successful one whose
                // resulting context has no model object, stores null under the variable's name.
                var (context, success) = variable.Value.Evaluate(_salesflowContext);
                _formulaVariables[variable.Key] = success ? context?.SalesflowModelObject?.VelririxObject : null;
            }
        }
        /// <summary>
        /// Anything other than a DateTime, including a missing value, gives null; a DateTime is
        /// returned with its time of day set to midnight.
        /// </summary>
        private DateTime? GetViewedCalenderDate()
        {
            var viewedDate = _salesflowContext.GetAuxiliaryValues(ViewedCalendarDate);
            if (!(viewedDate is DateTime))
            {
                return null;
            }

            var dt = (DateTime)viewedDate;
            return dt.Date;
        }
        private DateTime? GetViewedCalenderDateTime()
        {
            return null;
        }

        /// <summary>
        /// Walks the same chain as GetRootMatchedSalesflowObject, iteratively, and returns the
        /// first model object found.
        /// </summary>
        private object GetLatestSalesflowObject()
        {
            var current = _salesflowContext;
            while (current != null)
            {
                if (current.SalesflowModelObject != null)
                {
                    return current.SalesflowModelObject.VelririxObject;
                }

                current = current.PreviousContext;
            }

            return null;
        }
    }
}
