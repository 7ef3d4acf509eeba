/*
 * Collapses a TextBlock whenever its Text is null or empty and shows it otherwise, reacting to
 * every Text change through a property descriptor subscription.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Views.Behaviour
{
    public class CollapsedEmptyTextBoxBehavior : Behavior<TextBlock>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock))
                .AddValueChanged(AssociatedObject, TextChanged);

            // Applies the rule once at attach so the initial text is reflected without waiting for
            // a change.
            TextChanged(AssociatedObject, EventArgs.Empty);
        }

        private void TextChanged(object sender, EventArgs e)
        {
            AssociatedObject.Visibility = string.IsNullOrEmpty(AssociatedObject.Text)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        protected override void OnDetaching()
        {
            // Unsubscribes so the descriptor no longer calls TextChanged for this TextBlock after
            // detaching.
            DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock))
                .RemoveValueChanged(AssociatedObject, TextChanged);
            base.OnDetaching();
        }
    }
}
