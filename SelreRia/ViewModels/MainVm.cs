/*
 * Shell window view model: ContentVm holds the view model of the screen currently shown, the title
 * bar starts hidden, and the two window commands act on Application.Current.MainWindow. All four
 * setters skip equal values, so only real changes raise notifications.
 */
using System.Windows;
using System.Windows.Input;

namespace SelreRia.ViewModels
{
    public class MainVm : VmBase
    {
        private ICommand _cmdMinimize;
        private ICommand _cmdClose;
        private VmBase _contentVm;
        private bool _showTitleBar;

        public ICommand CmdMinimize
        {
            get => _cmdMinimize;
            set
            {
                if (Equals(value, _cmdMinimize)) return;
                _cmdMinimize = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdClose
        {
            get => _cmdClose;
            set
            {
                if (Equals(value, _cmdClose)) return;
                _cmdClose = value;
                OnPropertyChanged();
            }
        }

        public bool ShowTitleBar
        {
            get => _showTitleBar;
            set
            {
                // Plain bool comparison; unchanged values are not re-announced.
                if (value == _showTitleBar) return;
                _showTitleBar = value;
                OnPropertyChanged();
            }
        }

        public VmBase ContentVm
        {
            get => _contentVm;
            set
            {
                // Assigning the same instance again raises no notification.
                if (Equals(value, _contentVm)) return;
                _contentVm = value;
                OnPropertyChanged();
            }
        }

        public MainVm()
        {
            ShowTitleBar = false;
            CmdClose = new AppCmd(() =>
            {
                // Hides the window rather than closing it, so the same window can be shown again.
                Application.Current.MainWindow.Hide();
            });

            CmdMinimize = new AppCmd(() =>
            {
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
            });
        }
    }
}
