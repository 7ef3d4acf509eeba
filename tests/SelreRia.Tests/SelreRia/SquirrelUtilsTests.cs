/*
 * Maps each Squirrel start argument to a SquirrelActions value, and checks that the test process
 * itself carries none.
 */
using SelreRia.Utilities;
using Xunit;

namespace SelreRia.Tests.SelreRia
{
    /// <summary>
    /// The arguments Squirrel's installer starts the program with, and what each asks of it.
    /// </summary>
    public class SquirrelUtilsTests
    {
        /// <summary>
        /// The switch matches in any case. An unknown squirrel switch, a link, empty text and null
        /// all give Undefined.
        /// </summary>
        [Theory]
        [InlineData("--squirrel-install", SquirrelActions.Install)]
        [InlineData("--squirrel-uninstall", SquirrelActions.Uninstall)]
        [InlineData("--squirrel-firstrun", SquirrelActions.FirstRun)]
        [InlineData("--squirrel-updated", SquirrelActions.Updated)]
        [InlineData("--squirrel-obsolete", SquirrelActions.Obsolete)]
        [InlineData("--SQUIRREL-Install", SquirrelActions.Install)]
        [InlineData("--squirrel-other", SquirrelActions.Undefined)]
        [InlineData("velririx://login/", SquirrelActions.Undefined)]
        [InlineData("", SquirrelActions.Undefined)]
        [InlineData(null, SquirrelActions.Undefined)]
        public void TellsWhatAnArgumentAsksFor(string args, SquirrelActions action)
        {
            Assert.Equal(action, SquirrelUtils.GetAction(args));
        }

        [Fact]
        public void FindsNoSquirrelArgumentWhenTheTestRunnerStarts()
        {
            // The test runner's own start arguments hold no Squirrel switch, so null comes back.
            Assert.Null(SquirrelUtils.GetArgs());
        }
    }
}
