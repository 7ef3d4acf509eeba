// Stand-in for the Segment analytics package (Segment.Analytics, Segment.Model), which NuGet doesn't serve here.
// A plain stand-in: it keeps the calls that Support.Analytics makes and sends nothing.
using System.Collections.Generic;
using Segment.Model;

namespace Segment
{
    /// <summary>
    /// Entry point of the analytics client.
    /// </summary>
    public static class Analytics
    {
        public static Client Client { get; private set; }

        public static void Initialize(string writeKey)
        {
            Client = new Client(writeKey);
        }
    }

    /// <summary>
    /// The analytics client: records nothing.
    /// </summary>
    public class Client
    {
        public Client(string writeKey)
        {
            WriteKey = writeKey;
        }

        public string WriteKey { get; }

        public void Identify(string userId, Traits traits)
        {
        }

        public void Track(string userId, string eventName, IDictionary<string, object> properties, Options options)
        {
        }

        public void Screen(string userId, string name, IDictionary<string, object> properties, Options options)
        {
        }
    }
}
