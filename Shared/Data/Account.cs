namespace Shared.Data
{
	/// <summary>
	/// A bare-bones Account class made to hold a name and Id in a reusable way across services.
	/// </summary>
	public class Account : DataObject
	{
		public string Id => GetFieldValue("Id");
		public string Name => GetFieldValue("Name");

		/// <summary>
		/// Values go into the field store, so Id and Name read them back by key.
		/// </summary>
		public Account(string id, string name)
		{
			AddFieldValue("Id", id);
			AddFieldValue("Name", name);
		}
	}
}
