using System.Collections.Generic;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;

namespace ViewModel.Salesflow
{
    /// <summary>
    /// Prompt receives the context, candidate actions, model type and mode in one call.
    /// </summary>
    public interface ISalesflowPromptHolder
    {
        /// <summary>
        /// Sets the salesflow context.
        /// </summary>
        /// <param name="actionContext">Action Context.</param>
        /// <param name="actions">Actions.</param>
        /// <param name="modelType">Model type.</param>
        /// <param name="mode">Mode.</param>
        void Prompt(SalesflowContext actionContext, IEnumerable<SalesflowAction> actions, string modelType, Mode mode);

        /// <summary>
        /// Takes no arguments, so implementations must keep track of which prompt to close.
        /// </summary>
        void Dismiss();
    }
}
