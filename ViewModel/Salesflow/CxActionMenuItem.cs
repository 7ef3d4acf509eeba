using System.Windows.Input;

namespace ViewModel.Salesflow
{
    /// <summary>
    /// An entry of the pin menu: a salesflow action the user can run from the screen.
    /// </summary>
    public class CxActionMenuItem
    {
        /// <summary>
        /// The action's label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// The action's icon, a resource of the window.
        /// </summary>
        public object Icon { get; set; }

        /// <summary>
        /// Runs the action.
        /// </summary>
        public ICommand CmdSelect { get; set; }
    }
}
