// Stand-in for System.Windows.Interactivity's EventTrigger (Blend SDK), which NuGet doesn't serve here. Like the
// original, it listens by reflection to the event of its object named EventName and invokes its actions with the
// event's arguments; on an element that isn't loaded yet it starts listening when the element is loaded.
using System.Reflection;
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A trigger that fires when its object raises the event <see cref="EventName"/>.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        /// <summary>The <see cref="EventName"/> dependency property.</summary>
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            nameof(EventName), typeof(string), typeof(EventTrigger), new FrameworkPropertyMetadata("Loaded", OnEventNameChanged));

        private static readonly MethodInfo OnEventMethod = typeof(EventTrigger).GetMethod(
            nameof(OnEventImpl), BindingFlags.Instance | BindingFlags.NonPublic);

        private object _source;
        private EventInfo _eventInfo;
        private Delegate _handler;
        private bool _isWaitingForLoad;

        /// <summary>
        /// Creates a trigger for the Loaded event.
        /// </summary>
        public EventTrigger()
            : base(typeof(DependencyObject))
        {
        }

        /// <summary>
        /// Creates a trigger for the event <paramref name="eventName"/>.
        /// </summary>
        public EventTrigger(string eventName)
            : this()
        {
            EventName = eventName;
        }

        /// <summary>The name of the event it listens to; Loaded unless set.</summary>
        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        /// <summary>
        /// Called when the event is raised; invokes the actions with <paramref name="eventArgs"/>.
        /// </summary>
        protected virtual void OnEvent(EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }

        /// <inheritdoc />
        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject is FrameworkElement element && !element.IsLoaded)
            {
                element.Loaded += OnAssociatedObjectLoaded;
                _isWaitingForLoad = true;
            }
            else
            {
                RegisterEvent(AssociatedObject);
            }
        }

        /// <inheritdoc />
        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (_isWaitingForLoad)
            {
                ((FrameworkElement)AssociatedObject).Loaded -= OnAssociatedObjectLoaded;
                _isWaitingForLoad = false;
            }

            UnregisterEvent();
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTrigger)d;
            var source = trigger._source;
            if (source != null)
            {
                trigger.UnregisterEvent();
                trigger.RegisterEvent(source);
            }
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Loaded -= OnAssociatedObjectLoaded;
            _isWaitingForLoad = false;
            RegisterEvent(sender);
            if (EventName == "Loaded")
            {
                OnEvent(e);
            }
        }

        private void RegisterEvent(object source)
        {
            var eventName = EventName;
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            var eventInfo = source.GetType().GetEvent(eventName);
            if (eventInfo == null)
            {
                throw new ArgumentException($"{source.GetType().Name} has no event {eventName}.");
            }

            var parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters();
            if (parameters.Length != 2 || !typeof(EventArgs).IsAssignableFrom(parameters[1].ParameterType))
            {
                throw new ArgumentException($"The event {eventName} of {source.GetType().Name} doesn't take a sender and event arguments.");
            }

            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, OnEventMethod);
            eventInfo.AddEventHandler(source, _handler);
            _eventInfo = eventInfo;
            _source = source;
        }

        private void UnregisterEvent()
        {
            if (_source == null)
            {
                return;
            }

            _eventInfo.RemoveEventHandler(_source, _handler);
            _source = null;
            _eventInfo = null;
            _handler = null;
        }

        private void OnEventImpl(object sender, EventArgs eventArgs)
        {
            OnEvent(eventArgs);
        }
    }
}
