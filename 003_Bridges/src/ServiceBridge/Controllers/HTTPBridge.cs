using Microsoft.Owin.Hosting;

using Shared;

using System.Threading;
using System.Threading.Tasks;

namespace ServiceBridge
{
	public class HttpBridge
	{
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
			_webTask = Task.Factory.StartNew(() =>
			{
				using(WebApp.Start<StartupConfig>(_baseAddress))
				{
					_abort.Token.WaitHandle.WaitOne();
				}
			}, TaskCreationOptions.LongRunning);
		}

		public void Stop()
		{
			_abort.Cancel();
			_webTask?.Wait(5000);
		}
	}
}
