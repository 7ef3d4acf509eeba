/*
 * Base for list view models that can listen to application events. Observe(true) subscribes to
 * ServiceInterface.AppEvents and passes each DataModifiedEvent to the virtual DataModified; other
 * event types are ignored. Observe(false) or Dispose drops the subscription.
 */
using System;
using System.Reactive;
using Shared;
using ViewModel;
using Shared.Salesflow.Context;
using Shared.Salesflow;

namespace ViewModel
{
    public class RootListView : SalesflowAwareVm, IDataObserver, IDisposable
    {
        private IDisposable _dataObserver;

        public string DivisionContext { get; set; }

        public RootListView(IServiceInteractions serviceInterface, IViewModelStack viewModelStack, 
                            SalesflowContext previousContext)
            : base(serviceInterface, viewModelStack, previousContext)
        {
            // DivisionContext stays null when no service interface was supplied.
            DivisionContext = ServiceInterface?.UserInfoProvider.UserInfo.Division;
        }

        public void Observe(bool observe)
        {
            // Any earlier subscription is disposed first, so repeated Observe(true) calls keep a
            // single active subscription.
            _dataObserver?.Dispose();

            if (observe)
            {
                _dataObserver = ServiceInterface.AppEvents.Subscribe(Observer.Create<AppEventData>(e =>
                {
                    if (e is DataModifiedEvent dme)
                    {
                        DataModified(dme);
                    }
                }));
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it to react to data changes.
        /// </summary>
        public virtual void DataModified(DataModifiedEvent modifiedEvent)
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dataObserver?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
