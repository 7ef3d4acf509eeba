/*
 * Pairs a model object with a SourceObjectKey string.
 */
using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    public class RelationshipItem
    {
        public IModelObject ModelObject;
        public string SourceObjectKey;
    }
}
