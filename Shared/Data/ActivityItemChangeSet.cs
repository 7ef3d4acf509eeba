/*
 * Pairs a SyncSource with a batch of changed activity items, either as an untyped ArrayList or, in
 * ParcelActivityItemChangeSet, as a JSON array; both are plain holders whose constructors just
 * store the given references.
 */
using System.Collections;

namespace Shared.Data
{
	public class ActivityItemChangeSet
	{
		public ArrayList ActivityItemList { get; set; }
		public SyncSource SyncSource { get; set; }

		public ActivityItemChangeSet(SyncSource syncSource, ArrayList activityItemList)
		{
			ActivityItemList = activityItemList;
			SyncSource = syncSource;
		}
	}

	public class ParcelActivityItemChangeSet
	{
		public Newtonsoft.Json.Linq.JArray ParcelActivityItemJArray { get; set; }
		public SyncSource SyncSource { get; set; }

		public ParcelActivityItemChangeSet(SyncSource syncSource, Newtonsoft.Json.Linq.JArray parcelActivityItemJArray)
		{
			ParcelActivityItemJArray = parcelActivityItemJArray;
			SyncSource = syncSource;
		}
	}
}
