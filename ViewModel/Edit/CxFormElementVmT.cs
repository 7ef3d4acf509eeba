/*
 * Generic field view model that keeps two linked values: TUi, bound to the control, and TValue,
 * the stored value. Setting UiValue converts it into Value, and each real change of Value is
 * pushed to ValueSink.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace ViewModel.Edit
{
    public class CxFormElementVm<TUi, TValue> : CxFormElementVm
    {
        private TValue _value;
        /// <summary>
        /// Protected so Validate overrides can inspect the raw text.
        /// </summary>
        protected TUi _uiValue;

        public TUi UiValue
        {
            get => _uiValue;
            set
            {
                // Stores the raw value, converts it, then validates only while a sink is attached,
                // and notifies last.
                if (EqualityComparer<TUi>.Default.Equals(value, _uiValue))
                    return;
                SetUiValue(value);
                Value = UiToValue(_uiValue);
                if (ValueSink != null)
                    Validate();
                OnPropertyChanged(nameof(UiValue));
            }
        }

        public TValue Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<TValue>.Default.Equals(value, _value))
                    return;
                _value = value;
                OnPropertyChanged(nameof(Value));
                // Runs only on an actual change, so repeated equal values send nothing to the
                // sink.
                NotifySink();
            }
        }

        protected virtual void SetUiValue(TUi value)
        {
            _uiValue = value;
        }

        /// <summary>
        /// Both conversions return default here; subclasses override them.
        /// </summary>
        protected virtual TValue UiToValue(TUi uiValue)
        {
            return default;
        }

        protected virtual TUi ValueToUi(TValue value)
        {
            return default;
        }

        protected void NotifySink()
        {
            // if the form is not hooked to a sink
            // then simply return
            if (ValueSink == null || ValueSink.IsDisposed)
                return;

            // otherwise, we notify it that the value has changed
            ValueSink.OnNext(new KeyValuePair<string, object>(Id, _value));
        }

        /// <summary>
        /// A null seed leaves the current values unchanged, and a seed that is not TValue throws.
        /// Value is set first; the UiValue setter then converts back and notifies again only if the
        /// round trip changes the value.
        /// </summary>
        public override void Load(object seed)
        {
            if (seed == null)
                return;
            if (!(seed is TValue cSeed))
                throw new InvalidOperationException("Seed value is not of correct type");
            Value = cSeed;
            UiValue = ValueToUi(cSeed);
        }

        public CxFormElementVm(CxFormElementInfo info) : base(info)
        {
        }
    }
}
