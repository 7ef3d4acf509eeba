/*
 * Code-behind for a section view. It exposes a heading string and a list of metadata Field objects
 * as dependency properties, both defaulting to null, for its XAML to bind against; it has no logic
 * beyond loading its markup.
 */
using System.Collections.Generic;
using System.Windows;

namespace Views.Field
{
    public partial class SectionViewUC
    {
        public SectionViewUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The global:: prefix is needed because, inside namespace Views.Field, a bare Field
        /// resolves to that namespace rather than to the metadata class.
        /// </summary>
        public static readonly DependencyProperty FieldGroupListProperty =
            DependencyProperty.Register("FieldGroupList", typeof(IList<global::ViewModel.Models.MetaData.Field>), typeof(SectionViewUC), new PropertyMetadata(null));

        public IList<global::ViewModel.Models.MetaData.Field> FieldGroupList
        {
            get { return (IList<global::ViewModel.Models.MetaData.Field>)GetValue(FieldGroupListProperty); }
            set { SetValue(FieldGroupListProperty, value); }
        }

        public static readonly DependencyProperty SectionHeadingProperty =
            DependencyProperty.Register("SectionHeading", typeof(string), typeof(SectionViewUC), new PropertyMetadata(null));

        public string SectionHeading
        {
            get { return (string)GetValue(SectionHeadingProperty); }
            set { SetValue(SectionHeadingProperty, value); }
        }
    }
}
