// Stand-in for the Android host: the future a ListenableWorker returns.
namespace Google.Common.Util.Concurrent
{
    public interface IListenableFuture
    {
    }
}
