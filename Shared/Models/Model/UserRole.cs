/*
 * Role record built on the Role object type, exposing Name through the base property store and
 * returning "UserRole" as its display name.
 */
using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    public class UserRole : AbstractModelObject
    {
        public UserRole() : base(new StandardObjectType(ModelConstants.VelririxObjectType.Role))
        {
        }

        public override string GetDisplayName()
        {
            return "UserRole";
        }

        public string GetName()
        {
            return GetProperty("Name", "string")?.ToString();
        }

        public void SetName(string name)
        {
            SetProperty("Name", name);
        }
    }
}
