/*
 * Names each logger as the domain, a pipe, then either the string passed in or the compile-time
 * type name of T, for example "Ui|Sync" or "Ui|MainView".
 */
using Shared;
using SelreRia.Utilities;

namespace SelreRia.Models
{
    public class ClientLogger : IVelririxLogFactory
    {
        private string _domain;

        public ClientLogger(string domain)
        {
            _domain = domain;
        }
        public IVelririxLogger Create<T>(T obj)
        {
            if (obj is string)
            {
                return Logger.Generic($"{_domain}|{obj}");
            }

            return Logger.Generic($"{_domain}|{typeof(T).Name}");
        }
    }
}
