/*
 * Keeps one shared instance, reached through Instance, holding a repository factory and a client
 * service provider; each stays null until a caller assigns it.
 */
using Shared;
using Shared.Data.Repository;

namespace ViewModel.Api
{
    public class DataApi
    {
        private DataApi() {}

        private class Nested
        {
            internal static readonly DataApi instance = new DataApi();
        }

        public static DataApi Instance => Nested.instance;

        public RepoFactory DataProvider { get; set; }

        public IClientServiceProvider ClientServiceProvider { get; set; }
    }
}
