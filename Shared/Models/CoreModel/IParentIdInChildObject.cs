/*
 * Lets a child-table record get and set the id of its parent.
 */
namespace Shared.Models.CoreModel
{
    public interface IParentIdInChildObject
    {
        string GetParentId();

        void SetParentId(string parentId);
    }
}
