using System;

namespace ViewModel.Edit
{
    public class CxCrmToggleElementVm : CxFormElementVm
    {
        private bool _sendToCrm;
        private bool _canToggle;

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
