/*
 * Bindable header state for a contact detail view: three heading lines, initials, a favorite flag,
 * flags for person, lead and company, and a favorite command. Each setter stores the new value and
 * raises PropertyChanged with the property's name only when the value differs from the stored one.
 * Repeated assignments of an equal value therefore do not refresh bindings.
 */
using System.Windows.Input;

namespace ViewModel.Detail
{
	public class CxContactDetailHeaderVm : VmBase
	{
		private string _heading1;
		private string _heading2;
		private bool _isFavorite;
		private string _heading3;
		private string _initials;
		/// <summary>
		/// IsPerson, IsLead and IsCompany are set independently; nothing here keeps them mutually
		/// exclusive.
		/// </summary>
		private bool _isPerson;
		private bool _isLead;
		private bool _isCompany;
		private ICommand _cmdFav;

		public string Heading1
		{
			get { return this._heading1; }
			set
			{
				// String == compares contents, so assigning an equal string raises nothing.
				if (value == this._heading1)
				{
					return;
				}
				this._heading1 = value;
				this.OnPropertyChanged("Heading1");
			}
		}

		public string Heading2
		{
			get { return this._heading2; }
			set
			{
				if (value == this._heading2)
				{
					return;
				}
				this._heading2 = value;
				this.OnPropertyChanged("Heading2");
			}
		}

		public string Heading3
		{
			get { return this._heading3; }
			set
			{
				if (value == this._heading3)
				{
					return;
				}
				this._heading3 = value;
				this.OnPropertyChanged("Heading3");
			}
		}

		public bool IsFavorite
		{
			get { return this._isFavorite; }
			set
			{
				if (value == this._isFavorite)
				{
					return;
				}
				this._isFavorite = value;
				this.OnPropertyChanged("IsFavorite");
			}
		}

		public string Initials
		{
			get { return this._initials; }
			set
			{
				if (value == this._initials)
				{
					return;
				}
				this._initials = value;
				this.OnPropertyChanged("Initials");
			}
		}

		public bool IsPerson
		{
			get { return this._isPerson; }
			set
			{
				if (value == this._isPerson)
				{
					return;
				}
				this._isPerson = value;
				this.OnPropertyChanged("IsPerson");
			}
		}

		public bool IsLead
		{
			get { return this._isLead; }
			set
			{
				if (value == this._isLead)
				{
					return;
				}
				this._isLead = value;
				this.OnPropertyChanged("IsLead");
			}
		}

		public bool IsCompany
		{
			get { return this._isCompany; }
			set
			{
				if (value == this._isCompany)
				{
					return;
				}
				this._isCompany = value;
				this.OnPropertyChanged("IsCompany");
			}
		}

		public ICommand CmdFav
		{
			get { return this._cmdFav; }
			set
			{
				// The static Equals treats two nulls as equal and otherwise defers to the
				// command's own Equals.
				if (Equals(value, this._cmdFav))
				{
					return;
				}
				this._cmdFav = value;
				this.OnPropertyChanged("CmdFav");
			}
		}

	}
}
