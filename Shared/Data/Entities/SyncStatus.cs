namespace Shared.Data.Entities
{
    /// <summary>
    /// Sync status for a given type
    /// </summary>
	public class SyncStatus
    {

        private const long SerialVersionUid = 3745765756282387972L;

        /// <summary>
        /// Version identifier of the entity being synced
        /// </summary>
        private int _version;

        /// <summary>
        /// Type of the entity being synced
        /// </summary>
        private string _type;

        /// <summary>
        /// Default empty constructor
        /// </summary>
        public SyncStatus()
        {
        }

        /// <summary>
        /// Constructor for class
        /// </summary>
        /// <param name="version">Reference to the version identifier of related entity</param>
        /// <param name="type">Reference to the specific type of the entity</param>
        public SyncStatus(int version, string type)
        {
            // No validation is done, so any int and a null type are stored as given.
            _version = version;
            _type = type;
        }

        /// <summary>
        /// Retrieves the item related to this entity's type
        /// </summary>
        /// <returns>Type of this entity</returns>
        public string GetVelririxType()
        {
            // Returns null when the object came from the empty constructor and no type was set
            // afterwards.
            return _type;
        }

        /// <summary>
        /// Modifies the type of this entity
        /// </summary>
        /// <param name="type">New type of this entity</param>
        public void SetVelririxType(string type)
        {
            _type = type;
        }

        /// <summary>
        /// Retrieves the version identifier of this entity
        /// </summary>
        /// <returns>Version of this entity</returns>
        public int GetVersion()
        {
            // Returns zero when the object came from the empty constructor and no version was set
            // afterwards.
            return _version;
        }

        /// <summary>
        /// Modifies the version identifier of this entity
        /// </summary>
        /// <param name="version">New version of this entity</param>
        public void SetVersion(int version)
        {
            // No range check, so zero and negative values are kept as given.
            _version = version;
        }

    }
}
