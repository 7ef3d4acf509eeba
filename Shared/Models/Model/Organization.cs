/*
 * Organization record on AbstractModelObject with a fixed display name. Whether it is the current
 * organization is a flag kept in a local field, not in the base property store.
 */
using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    public class Organization : AbstractModelObject
    {
        private bool CurrentOrganization;

        public Organization() : base(new StandardObjectType(ModelConstants.VelririxObjectType.Organization))
        {
        }

        public bool IsCurrentOrganization()
        {
            return CurrentOrganization;
        }

        public void SetIsCurrentOrganization(bool value)
        {
            CurrentOrganization = value;
        }

        public override string GetDisplayName()
        {
            return "Organization";
        }
    }
}
