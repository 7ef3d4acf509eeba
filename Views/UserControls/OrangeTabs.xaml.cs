/*
 * Slides a highlight bar under a row of tab buttons to the tab whose index the data context
 * reports as SelectedIndex. The context is read and written through dynamic, so any object with an
 * int SelectedIndex fits, but changes are followed only when it implements INotifyPropertyChanged.
 * The slide re-runs on load, on resize and on each SelectedIndex change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Views.UserControls
{
    public partial class OrangeTabs : UserControl
    {
        public OrangeTabs()
        {
            this.InitializeComponent();
            Loaded += (sender, args) => AnimateHighlight();
            SizeChanged += (sender, args) => AnimateHighlight();
            // Subscribing to the new context and unsubscribing from the old one stops a replaced
            // context from still moving the highlight.
            DataContextChanged += (sender, args) =>
            {
                if(DataContext is System.ComponentModel.INotifyPropertyChanged sel)
                    sel.PropertyChanged += OnSelectedIndexChanged;
                if(args.OldValue is System.ComponentModel.INotifyPropertyChanged osel)
                    osel.PropertyChanged -= OnSelectedIndexChanged;
            };
        }

        private void OnSelectedIndexChanged(object o, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            if(eventArgs.PropertyName == "SelectedIndex") AnimateHighlight();
        }

        private void AnimateHighlight()
        {
            try
            {
                dynamic d = DataContext;
                // A null context or one without SelectedIndex throws here; the empty catch
                // swallows it and the highlight stays put.
                int sel = d.SelectedIndex;

                var anim = new DoubleAnimation {
                    From = hXform.X,
                    To = highlight.ActualWidth * sel,
                    Duration = TimeSpan.FromSeconds(.2)
                };
                hXform.BeginAnimation(TranslateTransform.XProperty, anim);
            }
            catch
            {
            }
        }

        private void TabSelect(object sender, RoutedEventArgs e)
        {
            dynamic d = DataContext;
            // Tag must hold a boxed int; this write raises PropertyChanged on a notifying context,
            // which in turn starts the slide.
            d.SelectedIndex = (int) (sender as Button).Tag;
        }
    }
}
