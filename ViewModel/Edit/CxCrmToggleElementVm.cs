/*
 * Represents a yes/no form element that chooses whether the record is sent to the CRM. It is built
 * from fixed element info instead of layout metadata. A user change leaves through the OnToggled
 * callback, while Load sets the starting state without calling it.
 */
using System;
using Shared.Metadata;

namespace ViewModel.Edit
{
    public class CxCrmToggleElementVm : CxFormElementVm
    {
        private bool _sendToCrm;
        private bool _canToggle;

        /// <summary>
        /// Creates the switch that chooses whether the record is sent to the CRM.
        /// </summary>
        /// <param name="onToggled">Called with the new choice.</param>
        /// <param name="companyName">The CRM's name, shown in the label.</param>
        public CxCrmToggleElementVm(Action<bool> onToggled, string companyName)
            : base(new CxFormElementInfo
            {
                Id = "SendToCrm",
                Field = new FieldInfo { Name = "SendToCrm", DataType = "crmtoggle", Nillable = true },
                Layout = new LayoutElement { Label = companyName }
            })
        {
            OnToggled = onToggled;
            Label = companyName;
        }

        /// <summary>
        /// Writes the field directly, not through the setter, so loading a saved state raises no
        /// change notice and doesn't call OnToggled. Seeds that aren't bool are ignored and leave
        /// the current state.
        /// </summary>
        public override void Load(object seed)
        {
            if (seed is bool b)
            {
                _sendToCrm = b;
            }
        }

        public Action<bool> OnToggled { get; }
        
        public bool SendToCrm
        {
            get => _sendToCrm;
            set
            {
                if (value == _sendToCrm) return;
                _sendToCrm = value;
                OnPropertyChanged(nameof(SendToCrm));
                // Reached only on a real change and after the notice, so the callback given to the
                // constructor must not be null.
                OnToggled(_sendToCrm);
            }
        }

        public bool CanToggle
        {
            get => _canToggle;
            set
            {
                if (value == _canToggle) return;
                _canToggle = value;
                OnPropertyChanged(nameof(CanToggle));
            }
        }
    }
}
