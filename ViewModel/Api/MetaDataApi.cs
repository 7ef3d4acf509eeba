/*
 * Keeps one shared instance, reached through Instance, whose metadata provider stays null until a
 * caller sets it.
 */
using Shared;

namespace ViewModel.Api
{
    public class MetaDataApi
    {
        private MetaDataApi() { }

        private class Nested
        {
            internal static readonly MetaDataApi instance = new MetaDataApi();
        }

        public static MetaDataApi Instance => Nested.instance;

        public IMetadataProvider MetaDataProvider { get; set; }
    }
}
