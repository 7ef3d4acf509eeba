/*
 * Login screen view model: a label read once from application resources, and a command that
 * replaces the main content with a SalesforceLoginVm.
 */
using System.Windows;
using System.Windows.Input;

namespace SelreRia.ViewModels
{
    public class LoginVm : VmBase
    {
        private ICommand _cmdLogin;
        public ICommand CmdLogin
        {
            get => _cmdLogin;
            set
            {
                // Equal assignments are ignored, so no redundant change notification is raised.
                if (Equals(value, _cmdLogin)) return;
                _cmdLogin = value;
                OnPropertyChanged();
            }
        }

        public string LoginText { get; set; }

        public LoginVm()
        {
            LoginText = Application.Current.Resources["SvcTxtLogin"].ToString();
            CmdLogin = new AppCmd(() =>
            {
                ServiceContext.Instance.AppViewModel.ContentVm = new SalesforceLoginVm(false);
            });
        }
    }
}
