/*
 * Holds one key and value pair tied to a user string; the user and key are fixed after
 * construction, while the value can be reassigned.
 */
using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    public class SalesforceUserField
    {
        public string User { get; private set; }

        public string Key { get; private set; }
        public string Value { get; set; }
        public SalesforceUserField(string user, string key, string value)
        {
            User = user;
            Key = key;
            Value = value;
        }
    }
}
