/*
 * Declares a sync task contract: initialization with a cancellation token, then three asynchronous
 * stages.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelreRia.Models.Sync
{
    public interface ISyncTask
    {
        void Init(CancellationToken cancellationToken);

        Task Compose();

        Task Exchange();

        Task Process();
    }
}
