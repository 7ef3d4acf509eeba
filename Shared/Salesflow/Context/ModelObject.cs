/*
 * Wraps an object so its identifier and model type are read through from it, and prints both in
 * bracketed form.
 */
using Shared.Models;

namespace Shared.Salesflow.Context
{
    public class ModelObject
    {
        public IVelririxObject VelririxObject { get; }
        public string Id => VelririxObject.Id;
        public string ModelType => VelririxObject.ModelType;

        public ModelObject(IVelririxObject velririxObject)
        {
            VelririxObject = velririxObject;
        }

        public override string ToString()
        {
            return $"[ {ModelType} : {Id} ]";
        }
    }
}
