/*
 * Exposes the previous and current salesflow contexts and runs an action, optionally under a given
 * context with a bool callback.
 */
using System;
using Shared.Salesflow;
using Shared.Salesflow.Action;

namespace ViewModel.Salesflow
{
    public interface ISalesflowProvider
    {
        SalesflowContext PreviousSalesflowContext { get; }
        SalesflowContext CurrentSalesflowContext { get; }
        void ExecuteAction(IVelririxAction action, SalesflowContext context = null, Action<bool> notify = null);
    }
}
