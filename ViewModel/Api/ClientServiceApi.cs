/*
 * Keeps one shared instance, reached through Instance, whose client service provider stays null
 * until a caller assigns it.
 */
using Shared;

namespace ViewModel.Api
{
    public class ClientServiceApi
    {
        private ClientServiceApi() {}

        private class Nested
        {
            internal static readonly ClientServiceApi instance = new ClientServiceApi();
        }

        public static ClientServiceApi Instance => Nested.instance;

        public IClientServiceProvider ClientServiceProvider { get; set; }
    }
}
