/*
 * Gives typed access by key: GetValue returns success as a bool and the value through out, and
 * JData exposes string pairs.
 */
using System.Collections.Generic;

namespace Shared.Models.Abstract
{
    public interface ICruxComponent
    {
        bool GetValue(string key, string dataType, out object value);

        bool SetValue(string key, object value, string dataType);

        KeyValuePair<string, string>[] JData { get; }
    }
}
