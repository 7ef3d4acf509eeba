/*
 * Profile record on AbstractModelObject whose only typed value is Name, stored in the base
 * property store; its display name is the constant "Profile".
 */
using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    public class Profile : AbstractModelObject
    {
        public Profile() : base(new StandardObjectType(ModelConstants.VelririxObjectType.Profile))
        {
        }

        public override string GetDisplayName()
        {
            return "Profile";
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
