/*
 * Supplies object metadata taken from the current user's metadata. It customizes the result of
 * GetDeepCopy with a StdMetaDataCreator, not the stored entry itself.
 */
using System.Collections.Generic;
using Shared.Metadata;

namespace SelreRia.Models {
    public class MetadataProvider : Shared.IMetadataProvider {
        private readonly ServiceContext _service;
        private readonly StdMetaDataCreator _stdMetaDataCreator;

        public MetadataProvider(ServiceContext service) {
            // A null service falls back to the shared ServiceContext instance.
            _service            = service ?? ServiceContext.Instance;
            _stdMetaDataCreator = new StdMetaDataCreator();
        }

        public Dictionary<string, int> DivisionMap => _service?.User?.Metadata?.DivisionMap;

        public MetadataObject GetObjectMetadata(string objectName) {
            var metadata = _service.User?.Metadata;
            var requestedObjName = objectName;
            // objectName must not be null. "Log" is looked up as "Task" metadata, but the
            // customizer still receives the requested name "Log".
            if (objectName.Equals("Log")) {
                objectName = "Task";
            }

            // Yields null when there is no user, no metadata, or no entry for the name; null is
            // returned without customization.
            var objectMetadata = metadata?.GetMetadataFor(objectName)?.GetDeepCopy();

            if (objectMetadata != null) {
                _stdMetaDataCreator.CreateAndCustomize(objectMetadata, requestedObjName);
            }

            return objectMetadata;
        }
    }
}
