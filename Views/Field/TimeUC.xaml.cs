/*
 * Declares the bindable inputs of a time field: a read-only switch, a text block style and a
 * nullable time value. None of them has a change callback or coercion, so each only stores a value
 * for the XAML to use. IsReadOnlyView defaults to false and TimeValue defaults to null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Views.Field
{
    public partial class TimeUC
    {
        public TimeUC()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty IsReadOnlyViewProperty = DependencyProperty.Register(
            nameof(IsReadOnlyView),
            typeof(bool),
            typeof(TimeUC),
            new PropertyMetadata(false)
        );

        public bool IsReadOnlyView
        {
            get => (bool) GetValue(IsReadOnlyViewProperty);
            set => SetValue(IsReadOnlyViewProperty, value);
        }
        
        public static readonly DependencyProperty TextBlockStyleProperty = DependencyProperty.Register(
    nameof(TextBlockStyle),
    typeof(Style),
    typeof(TimeUC)
);

        public Style TextBlockStyle
        {
            get => (Style) GetValue(TextBlockStyleProperty);
            set => SetValue(TextBlockStyleProperty, value);
        }

        
        /// <summary>
        /// Unlike TimeBox.Time, this property does not bind two-way by default, so a binding that
        /// must write back needs Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty TimeValueProperty = DependencyProperty.Register(
            nameof(TimeValue),
            typeof(DateTime?),
            typeof(TimeUC),
            new PropertyMetadata(null)
        );


        public DateTime? TimeValue
        {
            get => (DateTime?) GetValue(TimeValueProperty);
            set => SetValue(TimeValueProperty, value);
        }
    }
}
