/*
 * Describes a minimal keyed object: a get-only Id and ModelType, plus getting and setting values
 * by key.
 */
namespace Shared.Models
{
    public interface IVelririxObject
    {
        string Id { get; }

        string ModelType { get; }

        object GetValue(string key);

        object GetValue(string key, string dataType);

        void SetValue(string key, object value);
    }
}
