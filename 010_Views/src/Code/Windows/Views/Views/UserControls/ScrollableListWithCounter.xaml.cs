using System.Windows;
using System.Windows.Controls;

namespace Views.UserControls
{
    public partial class ScrollableListWithCounter : UserControl
    {
        public static readonly DependencyProperty AppendGroupStyleProperty =
                DependencyProperty.Register("AppendGroupStyle", typeof(GroupStyleCollection), typeof(ScrollableListWithCounter),
                                            new PropertyMetadata(new GroupStyleCollection(), OnGroupStyleAdded));

        public ScrollableListWithCounter()
        {
            InitializeComponent();
        }

        public GroupStyleCollection AppendGroupStyle
        {
            get => (GroupStyleCollection) GetValue(AppendGroupStyleProperty);
            set => SetValue(AppendGroupStyleProperty, value);
        }

        public static void OnGroupStyleAdded(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            foreach(var item in e.NewValue as GroupStyleCollection)
            {
                (d as ScrollableListWithCounter).ItemsContainer.GroupStyle.Add(item);
            }
        }
    }

    public class GroupStyleCollection : System.Collections.Generic.List<GroupStyle>
    {
    }
}
