/*
 * Copies group styles given from outside through AppendGroupStyle into the inner ItemsContainer.
 * Two paths feed it: the change callback copies a newly assigned collection, and the Loaded
 * handler copies items added to the existing collection in place, skipping any already present.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views.UserControls
{
    public partial class ScrollableListWithCounter : UserControl
    {
        public static readonly DependencyProperty AppendGroupStyleProperty =
                DependencyProperty.Register("AppendGroupStyle", typeof(GroupStyleCollection), typeof(ScrollableListWithCounter),
                                            new PropertyMetadata(null, OnGroupStyleAdded));

        public ScrollableListWithCounter()
        {
            InitializeComponent();
            // Gives each instance its own collection; this assignment also fires OnGroupStyleAdded
            // with the empty collection, which adds nothing.
            SetValue(AppendGroupStyleProperty, new GroupStyleCollection());
            Loaded += (s, e) =>
            {
                // The Contains check keeps styles already copied by the change callback from being
                // added twice.
                foreach (var item in AppendGroupStyle)
                {
                    if (!ItemsContainer.GroupStyle.Contains(item))
                        ItemsContainer.GroupStyle.Add(item);
                }
            };
        }

        public GroupStyleCollection AppendGroupStyle
        {
            get => (GroupStyleCollection) GetValue(AppendGroupStyleProperty);
            set => SetValue(AppendGroupStyleProperty, value);
        }

        /// <summary>
        /// Adds every item of the new collection but removes none belonging to the previous one.
        /// </summary>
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
