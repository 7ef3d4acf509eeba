/*
 * A phone-number entry row whose text box accepts digits only and shows validation errors supplied
 * from outside. Setting InputError to a message marks the box's Text binding invalid and can
 * scroll the row into view. Setting it to null clears the error. Pick-list labels and the text box
 * style arrive as dependency properties for the XAML to bind.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;
using ViewModel.Validation;
using Views.DataTemplates;
using Validation = System.Windows.Controls.Validation;

namespace Views.Field.Group
{
	/// <summary>
	/// Interaction logic for PhGroupItem.xaml
	/// </summary>
	public partial class PhGroupItem
	{
		public static readonly DependencyProperty PickListLabelsProperty = DependencyProperty.Register(
			nameof(PickListLabels), typeof( List< string > ), typeof( PhGroupItem ) );

		public static readonly DependencyProperty TextBoxStyleProperty =
			DependencyProperty.Register(
				nameof(TextBoxStyle), typeof( Style ), typeof( PhGroupItem ) );

		/// <summary>
		/// Registered under the InputError name; its change callback drives the text box's error
		/// state.
		/// </summary>
		public static readonly DependencyProperty InputValidationMessageProperty =
			DependencyProperty.Register(
				nameof(InputError), typeof( ValidationMessage ), typeof( PhGroupItem ),
				new FrameworkPropertyMetadata( null, OnInputErrorChanged ) );

		public static readonly DependencyProperty PhGroupItemsProperty =
			DependencyProperty.Register(
				nameof(PhGroupItems), typeof( List< string > ), typeof( PhGroupItem ) );

		public ICommand SelectionChanged { get; set; }

		public PhGroupItem()
		{
			SelectionChanged = new RelayCommand( OnSelectionChanged );
			InitializeComponent();
		}

		private void OnSelectionChanged( object param )
		{
		}

		public IList< string > PickListLabels
		{
			get => ( IList< string > ) GetValue( PickListLabelsProperty );
			set => SetValue( PickListLabelsProperty, value );
		}

		public Style TextBoxStyle
		{
			get => ( Style ) GetValue( TextBoxStyleProperty );
			set => SetValue( TextBoxStyleProperty, value );
		}

		private static void OnInputErrorChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			if( !( d is PhGroupItem phGroupItem ) )
			{
				return;
			}

			// The error is attached directly to the Text binding expression rather than produced
			// by a binding rule, so it appears through the normal WPF error display. This relies
			// on PhoneTextBox.Text being data-bound, because MarkInvalid needs a binding
			// expression.
			if( e.NewValue is ValidationMessage message )
			{
				var error = new ValidationError( new PseudoValidator(), phGroupItem.PhoneTextBox.GetBindingExpression( TextBox.TextProperty ) );

				error.ErrorContent = message.ErrorMessage;
				Validation.MarkInvalid( phGroupItem.PhoneTextBox.GetBindingExpression( TextBox.TextProperty ), error );

				if( !message.ShouldScrollToView )
				{
					return;
				}

				// Scrolling the parent brings the whole containing element into view. Without a
				// FrameworkElement parent, the item scrolls only itself into view.
				if ( phGroupItem.Parent is FrameworkElement parent )
				{
					parent.BringIntoView();
				}
				else
                {
					phGroupItem.BringIntoView();
				}
			}
			else
			{
				// A null value, or any value that is not a ValidationMessage, clears the error
				// that MarkInvalid set earlier.
				Validation.ClearInvalid( phGroupItem.PhoneTextBox.GetBindingExpression( TextBox.TextProperty ) );
			}
		}

		public ValidationMessage InputError
		{
			get => ( ValidationMessage ) GetValue( InputValidationMessageProperty );
			set => SetValue( InputValidationMessageProperty, value );
		}

		public IList< string > PhGroupItems
		{
			get => ( IList< string > ) GetValue( PhGroupItemsProperty );
			set => SetValue( PhGroupItemsProperty, value );
		}

		private void TextBox_OnPreviewTextInput( object sender, TextCompositionEventArgs e )
		{
			// Matches any run of non-digit characters. Marking the event handled keeps that text
			// out of the box, so typing "7" goes through while "-" or "a" is dropped.
			var regex = new Regex( "[^0-9]+" );

			e.Handled = regex.IsMatch( e.Text );
		}
	}
}
