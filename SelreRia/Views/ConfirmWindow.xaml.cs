using System.Windows;

namespace SelreRia.Views
{
    /// <summary>
    /// Asks the user to confirm what the tray menu is about to do (log out, exit): ShowDialog answers true when
    /// the user confirms.
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        /// <summary>
        /// Creates the question.
        /// </summary>
        /// <param name="message">What the user is asked.</param>
        /// <param name="title">The window's title and the confirm button's text.</param>
        public ConfirmWindow(string message, string title)
        {
            InitializeComponent();
            Title = title;
            messageText.Text = message;
            // The title doubles as the confirm button's text. For example, "Log out" appears as
            // both the title and the button.
            confirmButton.Content = title;
        }

        private void OnConfirm(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog, and ShowDialog returns true. Closing the
            // window any other way returns false.
            DialogResult = true;
        }
    }
}
