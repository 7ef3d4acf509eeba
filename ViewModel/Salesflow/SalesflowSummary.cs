/*
 * Stores the service interactions passed to its constructor in a readonly field that stays fixed
 * for the object's lifetime.
 */
using Shared;
using Shared.Metadata;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;


namespace ViewModel.Salesflow
{
    public class SalesflowSummary
    {
        private readonly IServiceInteractions _serviceInterface;

        public SalesflowSummary(IServiceInteractions serviceInterface)
        {
            _serviceInterface = serviceInterface;
        }
        
    }
}
