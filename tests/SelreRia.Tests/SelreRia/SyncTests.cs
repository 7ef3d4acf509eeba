using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelreRia.Utilities;
using Xunit;

namespace SelreRia.Tests.SelreRia
{
    /// <summary>
    /// The poller of the initial sync: each result is handed on, a failed call is tried again, and polling stops at
    /// the first result that meets the stop condition.
    /// </summary>
    public class SyncTests
    {
        [Fact]
        public async Task PollsUntilTheStopConditionAndRetriesFailedCalls()
        {
            var calls = 0;
            var results = new List<int>();
            var stopped = new TaskCompletionSource<bool>();

            new Sync<int>(TimeSpan.FromMilliseconds(10))
                .Call(() =>
                {
                    calls++;
                    if (calls == 2)
                    {
                        throw new InvalidOperationException("offline");
                    }

                    return Task.FromResult(calls);
                })
                .StopWhen(n => n == 4)
                .Start(n =>
                {
                    results.Add(n);
                    if (n == 4)
                    {
                        stopped.SetResult(true);
                    }

                    return Task.CompletedTask;
                });

            Assert.Same(stopped.Task, await Task.WhenAny(stopped.Task, Task.Delay(10000)));
            await Task.Delay(200);
            Assert.Equal(new[] { 1, 3, 4 }, results);
            Assert.Equal(4, calls);
        }
    }
}
