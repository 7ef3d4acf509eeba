/*
 * Defines a partial user control whose two dependency properties, a list of Field items and an
 * Icon of any type, can be set or bound from outside; the constructor only runs
 * InitializeComponent.
 */
using System.Collections.Generic;
using System.Windows;

namespace Views.Field
{
    using ViewModel.Models.MetaData;

    public partial class FieldGroupUc
    {
        public FieldGroupUc()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The default is null, so FieldList returns null until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty FieldListProperty =
           DependencyProperty.Register(nameof(FieldList), typeof(IList<Field>), typeof(FieldGroupUc), new PropertyMetadata(null));

        public IList<Field> FieldList
        {
            get => (IList<Field>)GetValue(FieldListProperty);
            set => SetValue(FieldListProperty, value);
        }

        /// <summary>
        /// Typed as object, so any value can be assigned.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(FieldGroupUc), new PropertyMetadata(null));

        public object Icon
        {
	        get => GetValue(IconProperty);
	        set => SetValue(IconProperty, value);
        }
    }
}
