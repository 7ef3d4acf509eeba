/*
 * A combo-box field value keeps the chosen string and its option list; its abstract base makes
 * every subclass override ToString.
 */
using System.Collections.ObjectModel;

namespace ViewModel.Models.FieldValues
{
  public class CbFieldValue : FieldValue
  {
    public string SelectedValue { get; set; }

    public ObservableCollection<string> FieldData { get; set; }

    public override string ToString() => "Combo Box Field Value";

  }

  public abstract class FieldValue 
  {
    public abstract override string ToString();
  }

}
