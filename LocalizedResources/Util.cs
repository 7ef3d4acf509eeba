using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace LocalizedResources
{
    public class Util
    {
        /// <summary>
        /// confirms the language resource file is available or not.
        /// </summary>
        /// <param name="resourceFileName"></param>
        /// <returns></returns>
        internal static bool IsResourceFileExists(string resourceFileName)
        {
            return ResourceExists(Assembly.GetExecutingAssembly(), resourceFileName);
        }

        /// <summary>
        /// checks whether the assembly contains a resource with the given file name
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="resourceFileName"></param>
        /// <returns></returns>
        public static bool ResourceExists(Assembly assembly, string resourceFileName)
        {
            // Both sides drop the directory and extension and are compared ignoring case. So a
            // file with the same name in any folder, with any extension, counts as a match.
            var name = Path.GetFileNameWithoutExtension(resourceFileName);
            var resources = GetResourcesName(assembly);
            foreach (var resource in resources)
            {
                var resourceName = Path.GetFileNameWithoutExtension(resource);
                if (resourceName != null && resourceName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// obtain language string array resources information
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetResourcesName(Assembly assembly)
        {
            // The iterator runs lazily, so this is the culture at the time enumeration starts, not
            // at the time of the call.
            var cultureInfoCurrent = Thread.CurrentThread.CurrentCulture;
            // WPF stores compiled XAML and Resource items in the resource named after the assembly
            // plus ".g".
            var resourceName = assembly.GetName().Name + ".g";
            var resourceManager = new ResourceManager(resourceName, assembly);
            try
            {
                // Passing tryParents as true lets lookup fall back from the current culture to its
                // parent cultures.
                var resources = resourceManager.GetResourceSet(cultureInfoCurrent, true, true);
                foreach (DictionaryEntry resource in resources)
                {
                    yield return resource.Key.ToString();
                }
            }
            finally
            {
                // Runs when enumeration finishes or when the enumerator is disposed early, such as
                // by the early return in ResourceExists. The resource set is released either way.
                resourceManager.ReleaseAllResources();
            }
        }
    }
}
