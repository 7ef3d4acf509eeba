/*
 * Backs a yes/no prompt about crash reporting. Each command stores the answer under the
 * SEND_CRASH_REPORTS application setting as an invariant-culture string, then invokes the
 * constructor's callback, so the caller learns the prompt is done whichever button was pressed.
 */
using System.Windows.Input;
using SelreRia.Utilities;

namespace SelreRia.ViewModels
{
    public class CrashReportAllowVm : VmBase
    {
        private ICommand _cmdYes;
        private ICommand _cmdNo;

        public CrashReportAllowVm(System.Action callback)
        {
            CmdYes = new AppCmd(() =>
            {
                ServiceContext.Instance.AppDataSource.ApplicationData.SetValue("SEND_CRASH_REPORTS", StringUtils.GetInvariantString(true));
                callback();
            });
            CmdNo = new AppCmd(() =>
            {
                ServiceContext.Instance.AppDataSource.ApplicationData.SetValue("SEND_CRASH_REPORTS", StringUtils.GetInvariantString(false));
                callback();
            });
        }

        public ICommand CmdYes { get => _cmdYes; set { if (Equals(value, _cmdYes)) return; _cmdYes = value; OnPropertyChanged(nameof(CmdYes)); } }
        public ICommand CmdNo { get => _cmdNo; set { if (Equals(value, _cmdNo)) return; _cmdNo = value; OnPropertyChanged(nameof(CmdNo)); } }
    }
}
