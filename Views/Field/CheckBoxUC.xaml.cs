/*
 * A check box user control whose read-only flag, checked state, check box and text styles, and
 * change command are dependency properties, so the hosting XAML can bind or style them. The
 * constructor ties the command to the load cycle: unloading clears the command, and loading pulls
 * it back from its binding. While the control is off the visual tree it holds no command, and it
 * regains one when it returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views.Field
{
    public partial class CheckBoxUC
    {
        /// <summary>
        /// Registered with a false default, as is IsCheckedProperty below.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyViewProperty = DependencyProperty.Register(
            nameof(IsReadOnlyView), typeof(bool), typeof(CheckBoxUC), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked), typeof(bool), typeof(CheckBoxUC), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Registered without metadata, so this style and TextBlockStyle default to null.
        /// </summary>
        public static readonly DependencyProperty CheckBoxStyleProperty = DependencyProperty.Register(
            nameof(CheckBoxStyle), typeof(Style), typeof(CheckBoxUC));

        public static readonly DependencyProperty TextBlockStyleProperty = DependencyProperty.Register(
            nameof(TextBlockStyle), typeof(Style), typeof(CheckBoxUC));

        public static readonly DependencyProperty CheckedChangedProperty = DependencyProperty.Register(
            nameof(CheckedChanged), typeof(ICommand), typeof(CheckBoxUC));

        public CheckBoxUC()
        {
            InitializeComponent();
            // SetCurrentValue sets the value without removing a binding on the property, so the
            // binding is still there for the Loaded handler to refresh.
            Unloaded += (sender, args) => { SetCurrentValue(CheckedChangedProperty, null); };
            // UpdateTarget reads the command back from the binding source, undoing the null set on
            // unload; with no binding, GetBindingExpression returns null and nothing is done.
            Loaded += (sender, args) => { GetBindingExpression(CheckedChangedProperty)?.UpdateTarget(); };
        }

        public bool IsReadOnlyView
        {
            get => (bool) GetValue(IsReadOnlyViewProperty);
            set => SetValue(IsReadOnlyViewProperty, value);
        }

        public bool IsChecked
        {
            get => (bool) GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public Style CheckBoxStyle
        {
            get => (Style) GetValue(CheckBoxStyleProperty);
            set => SetValue(CheckBoxStyleProperty, value);
        }

        public Style TextBlockStyle
        {
            get => (Style) GetValue(TextBlockStyleProperty);
            set => SetValue(TextBlockStyleProperty, value);
        }

        public ICommand CheckedChanged
        {
            get => (ICommand) GetValue(CheckedChangedProperty);
            set => SetValue(CheckedChangedProperty, value);
        }

        private void CheckBox_OnChecked(object sender, RoutedEventArgs e) { }

        private void CheckBox_OnUnchecked(object sender, RoutedEventArgs e) { }
    }
}
