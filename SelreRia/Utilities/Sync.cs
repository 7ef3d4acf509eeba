using System;
using System.Threading.Tasks;

namespace SelreRia.Utilities
{
    /// <summary>
    /// Polls a call at an interval and hands each result on, until a result meets the stop condition.
    /// </summary>
    /// <typeparam name="T">What the call returns.</typeparam>
    public class Sync<T>
    {
        private readonly TimeSpan _interval;
        private readonly Logger _logger = Logger.Create("Sync<" + typeof(T).Name + ">");
        private Func<Task<T>> _call;
        /// <summary>
        /// By default this never stops, so without StopWhen the polling runs for the life of the
        /// process.
        /// </summary>
        private Func<T, bool> _stopWhen = result => false;

        /// <summary>
        /// A poller that waits <paramref name="interval"/> between two calls.
        /// </summary>
        public Sync(TimeSpan interval)
        {
            _interval = interval;
        }

        /// <summary>
        /// The call to poll.
        /// </summary>
        public Sync<T> Call(Func<Task<T>> call)
        {
            _call = call;
            return this;
        }

        /// <summary>
        /// Stops polling after the first result that meets <paramref name="stopWhen"/>.
        /// </summary>
        public Sync<T> StopWhen(Func<T, bool> stopWhen)
        {
            _stopWhen = stopWhen;
            return this;
        }

        /// <summary>
        /// Starts polling in the background: the call now and then after each interval, each result to
        /// <paramref name="onResult"/>. A call that fails is logged and tried again after the interval.
        /// </summary>
        public Sync<T> Start(Func<T, Task> onResult)
        {
            // The task is neither awaited nor kept, so nothing can wait for it or cancel it. Set
            // Call before Start: a null call throws inside the try and is logged again every
            // interval.
            Task.Run(() => Poll(onResult));
            return this;
        }

        private async Task Poll(Func<T, Task> onResult)
        {
            while (true)
            {
                T result;
                try
                {
                    // A failed call never reaches the stop condition or the handler.
                    result = await _call();
                }
                catch (Exception ex)
                {
                    _logger.Error("Call failed, will try again", ex);
                    await Task.Delay(_interval);
                    continue;
                }

                // This is checked before the handler runs, so a stopping result still ends the
                // polling when its handler throws. The stopping result is still handed on.
                var stop = _stopWhen(result);
                try
                {
                    await onResult(result);
                }
                catch (Exception ex)
                {
                    // A handler failure is logged and polling goes on.
                    _logger.Error("Handling the result failed", ex);
                }

                if (stop)
                {
                    return;
                }

                // The wait starts after the handler has finished, so the time between calls is
                // call time plus handling time plus the interval.
                await Task.Delay(_interval);
            }
        }
    }
}
