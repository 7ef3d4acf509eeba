/*
 * Contract for an application that accepts forwarded command-line arguments.
 */
using System.Collections.Generic;

namespace Support
{
  public interface ISingleInstanceApp
  {
    bool SignalExternalCommandLineArgs(IList<string> args);
  }
}
