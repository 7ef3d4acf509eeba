/*
 * String constants naming the sync states a record can hold in its sync status.
 */
namespace Shared.Models.Abstract
{
  public class CxSyncStatus
  {
    public const string Success = "Success";
    public const string Pending = "Pending";
    public const string Error = "Error";
  }
}
