/*
 * Publishes app events to subscribers through a single Rx Subject.
 */
using System.Reactive.Subjects;
using Shared;

namespace SelreRia.Models
{
    public class EventBus : IAppEvents
    {
        private Subject<AppEventData> _events = new Subject<AppEventData>();


        public System.IDisposable Subscribe(System.IObserver<AppEventData> subscriber)
        {
            return _events.Subscribe(subscriber);
        }

        public void NotifyEvent(AppEventData e)
        {
            // After Shutdown, the subject is null and events are dropped without error.
            _events?.OnNext(e);
        }

        public void Shutdown()
        {
            if (_events != null)
            {
                _events.Dispose();
                // Clearing the field makes later NotifyEvent calls skip publishing instead of
                // reaching a disposed subject.
                _events = null;
            }
        }
    }
}
