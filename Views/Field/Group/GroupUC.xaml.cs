/*
 * Keeps an editable group of phone or email item fields and publishes it through the FieldList
 * dependency property. An incoming FieldList is copied into SourceFieldList, which the view binds
 * to, and CmdAdd appends new items there. When an item's value or label is edited, a fresh copy is
 * published as FieldList, which runs the copy-and-subscribe step again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;

namespace Views.Field.Group
{
	using ViewModel.Models.MetaData;

	/// <summary>
	/// Interaction logic for GroupUC.xaml
	/// </summary>
	public partial class GroupUC : UserControl
	{
		public static readonly DependencyProperty FieldListProperty = DependencyProperty.Register(
			nameof(FieldList), typeof( IList< Field> ), typeof( GroupUC ), new FrameworkPropertyMetadata( default( IList< Field > ), OnFieldListProperty ) );

		private static void OnFieldListProperty( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( d as GroupUC )?.SubscribeChange();
		}

		/// <summary>
		/// Rebuilds SourceFieldList from FieldList, leaving it empty when FieldList is null. This
		/// runs again after every republish with the same Field objects, so removing the handler
		/// before adding it keeps each field subscribed exactly once.
		/// </summary>
		private void SubscribeChange()
		{
			SourceFieldList.Clear();

			foreach( var field in FieldList ?? Enumerable.Empty< Field >() )
			{
				field.PropertyChanged -= PropertyChanged;
				field.PropertyChanged += PropertyChanged;
				SourceFieldList.Add( field );
			}
		}

		public GroupUC()
		{
			CmdAdd = new RelayCommand( Add );
			SourceFieldList = new ObservableCollection< Field >();

			InitializeComponent();
		}

		public ICommand CmdAdd { get; set; }

		public ObservableCollection< Field > SourceFieldList { get; set; }

		public IList< Field > FieldList
		{
			get => (IList < Field >)GetValue( FieldListProperty );
			set => SetValue( FieldListProperty, value );
		}

		public bool? IsPhoneGroup { get; set; }

		public IList< string > PickListLabels
		{
			get => (IList< string >) GetValue( PickListLabelsProperty );
			set => SetValue(PickListLabelsProperty, value);
		}

		public static readonly DependencyProperty PickListLabelsProperty = DependencyProperty.Register(
			nameof(PickListLabels), typeof( List< string > ), typeof( GroupUC ) );

		private void Add( object obj )
		{
			// A phone item is the default, and only an explicit false makes an email item.
			// IsPhoneGroup must be set before the command runs, because reading Value on null
			// throws.
			var fieldType = EnumFieldType.PhGroupItem;
			var name = "PhGroupItem";

			if( IsPhoneGroup.Value == false )
			{
				fieldType = EnumFieldType.EmailGroupItem;
				name = "EmailGroupItem";
			}

			// The first pick-list label becomes the default label, or an empty string when there
			// are no labels. The field gets its own copy of the label list.
			var field = new Field( fieldType, name )
			{
				LabelText = PickListLabels?.Count > 0 ? PickListLabels[ 0 ] : string.Empty,
				PickListLabels = PickListLabels?.ToList()
			};

			field.PropertyChanged += PropertyChanged;

			// The new item appears in the view at once but reaches FieldList only after its value
			// or label changes.
			SourceFieldList.Add( field );
		}

		private void PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if( !( sender is Field field ) )
			{
				return;
			}

			if( field.FieldType == EnumFieldType.PhGroupItem ||
				field.FieldType == EnumFieldType.EmailGroupItem )
			{
				// Changes to any other property return early, so only value and label edits
				// republish.
				switch( e.PropertyName )
				{
					case nameof( Field.FieldValue ):
					case nameof( Field.LabelText ):
						break;

					default:
						return;
				}

				SetSource();
			}
		}

		private void SetSource()
		{
			// ToList creates a new list instance, so the dependency property sees a changed value
			// and its callback re-syncs SourceFieldList.
			FieldList = SourceFieldList.ToList();
		}
	}
}
