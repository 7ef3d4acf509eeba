/*
 * Drives a search text box whose placeholder shows only while the text is empty and the box is
 * unfocused, and whose search button swaps with a cancel button once any text is present. Cancel
 * empties the text, and the change handler then restores the empty state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views.UserControls
{
    public partial class SearchBox : UserControl
    {
        public SearchBox()
        {
            InitializeComponent();
            txtSearch.GotFocus += (sender, args) => placeholder.Visibility = Visibility.Hidden;
            txtSearch.LostFocus += (sender, args) =>
            {
                // Only an empty box gets its placeholder back, so typed text is never overlaid.
                if (string.IsNullOrEmpty(txtSearch.Text)) placeholder.Visibility = Visibility.Visible;
            };
            txtSearch.TextChanged += (sender, args) =>
            {
                if (string.IsNullOrEmpty(txtSearch.Text))
                {
                    btnSearch.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Collapsed;
                    // While the box has focus the placeholder stays hidden; LostFocus shows it
                    // later.
                    if (!txtSearch.IsFocused)
                    {
                        placeholder.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    btnSearch.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Visible;
                }
            };
            // Sets the starting placeholder state, since no focus or text event has fired yet.
            Loaded += (sender, args) => placeholder.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
        }
    }
}
