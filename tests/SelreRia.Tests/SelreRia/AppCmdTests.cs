using System;
using System.Threading.Tasks;
using SelreRia.ViewModels;
using Xunit;

namespace SelreRia.Tests.SelreRia
{
    /// <summary>
    /// The service's commands: an action runs each time; an asynchronous one can't run again until it has finished.
    /// </summary>
    public class AppCmdTests
    {
        [Fact]
        public void RunsItsActionEachTime()
        {
            var runs = 0;
            var cmd = new AppCmd(() => runs++);

            cmd.Execute(null);
            cmd.Execute(null);

            Assert.Equal(2, runs);
            Assert.True(cmd.CanExecute(null));
        }

        [Fact]
        public void RunsAnAsyncFunctionOnceAtATime()
        {
            var runs = 0;
            var changes = 0;
            var pending = new TaskCompletionSource<bool>();
            var cmd = new AppCmd(async () =>
            {
                runs++;
                await pending.Task;
            });
            cmd.CanExecuteChanged += (sender, args) => changes++;

            cmd.Execute(null);
            Assert.False(cmd.CanExecute(null));
            cmd.Execute(null);
            Assert.Equal(1, runs);

            pending.SetResult(true);

            Assert.True(cmd.CanExecute(null));
            Assert.Equal(2, changes);
        }

        [Fact]
        public void NeedsSomethingToRun()
        {
            Assert.Throws<ArgumentNullException>(() => new AppCmd((Action)null));
            Assert.Throws<ArgumentNullException>(() => new AppCmd((Func<Task>)null));
        }
    }
}
