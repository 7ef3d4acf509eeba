// Stand-in for the Segment analytics package's model types (see Analytics.cs beside it).
using System.Collections.Generic;

namespace Segment.Model
{
    /// <summary>Traits of an identified user.</summary>
    public class Traits : Dictionary<string, object>
    {
    }

    /// <summary>A nested map of context values.</summary>
    public class Dict : Dictionary<string, object>
    {
    }

    /// <summary>The context sent with an event.</summary>
    public class Context : Dict
    {
    }

    /// <summary>Options of an event.</summary>
    public class Options
    {
        public Context Context { get; private set; }

        public Options SetContext(Context context)
        {
            Context = context;
            return this;
        }
    }
}
