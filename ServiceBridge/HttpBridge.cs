/*
 * Hosts the Web API controllers in an OWIN self-host on a dedicated long-running task that lives
 * until Stop is called.
 */
using Microsoft.Owin.Hosting;

using Shared;

using System.Threading;
using System.Threading.Tasks;

namespace ServiceBridge
{
	public class HttpBridge
	{
		/// <summary>
		/// Every controller here reads its providers from this static, so it must be set before
		/// requests arrive.
		/// </summary>
		public static IServiceInteractions ServiceInteractions { get; set; }
		private readonly string _baseAddress;
		private CancellationTokenSource _abort;
		private Task _webTask;

		public HttpBridge(string baseAddress)
		{
			_baseAddress = baseAddress;
		}

		public void Start()
		{
			_abort = new CancellationTokenSource();
			var started = new TaskCompletionSource<bool>();
			_webTask = Task.Factory.StartNew(() =>
			{
				using(WebApp.Start<StartupConfig>(_baseAddress))
				{
					started.SetResult(true);
					_abort.Token.WaitHandle.WaitOne();
				}
			}, TaskCreationOptions.LongRunning);
			// Blocks until the host is listening or the task has ended. If WebApp.Start threw,
			// GetResult rethrows that exception to the caller of Start.
			Task.WaitAny(started.Task, _webTask);
			if (_webTask.IsFaulted)
				_webTask.GetAwaiter().GetResult();
		}

		public void Stop()
		{
			// Needs a prior Start, since _abort is created there. The host is disposed once the
			// wait handle fires, and the wait gives up after five seconds.
			_abort.Cancel();
			_webTask?.Wait(5000);
		}
	}
}
