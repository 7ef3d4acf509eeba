using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    /// <summary>
    /// An abstract base class for listeners that are notified of model property, reference and array field changes
    /// </summary>
    public abstract class ModelPropertyChangeListener
    {
        protected ModelPropertyChangeListener()
        {

        }

        /// <summary>
        /// This is the only member a subclass must supply.
        /// </summary>
        public abstract void OnArrayFieldsChange<T>(string key, ChangeResult.ChangeType changeType, T obj)
            where T : IRecordInChildTable;

        /// <summary>
        /// Non-virtual, so it always allows the change. A subclass can only hide it, and that
        /// version is not seen through a base reference.
        /// </summary>
        public bool OnBeforePropertyChange(string key, object value)
        {
            return true;
        }
        public void OnPropertyChanged(string key)
        {
        }
        public bool OnBeforeReferenceChange(string key, IReferenceable value)
        {
            return true;
        }
        public void OnReferenceChanged(string key)
        {
        }
    }
}
