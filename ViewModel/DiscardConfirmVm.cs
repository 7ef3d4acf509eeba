/*
 * Drives a confirmation prompt whose single action command hides the prompt and reports the user's
 * choice to the callback given at construction.
 */
using System;

namespace ViewModel
{
   public class DiscardConfirmVm : SimpleConfirmVm, IEditor
   {
      private string _title;
      private string _dangerLabel;
      private string _cancelLabel;

      public string Title { get => _title; set { _title = value; OnPropertyChanged(); } }
      public string DangerLabel { get => _dangerLabel; set { _dangerLabel = value; OnPropertyChanged(); } }
      public string CancelLabel { get => _cancelLabel; set { _cancelLabel = value; OnPropertyChanged(); } }

      public DiscardConfirmVm(Action<bool> callback)
      {
         // A bool parameter is passed through as the choice; anything else, including null, counts
         // as false. The prompt is hidden even when no callback was given.
         CmdAction = new RelayCommand(e =>
         {
            ShowConfirmation = false;
            if (callback == null) return;

            if (e is bool b)
            {
               callback(b);
            }
            else
            {
               callback(false);
            }
         });
      }
   }
}
