/*
 * Declares synchronous address queries, generic in T: all addresses, by contact id, or by a list
 * of keys.
 */
using System.Collections.Generic;

namespace Shared.Data.Repository.Interfaces
{
    public interface IAddressRepository
    {
        IList<T> GetAllAddresses<T>();

        IList<T> GetAddressListByContact<T>(string id);

        IList<T> GetAddressListByKeys<T>(IList<string> keys);
    }
}
