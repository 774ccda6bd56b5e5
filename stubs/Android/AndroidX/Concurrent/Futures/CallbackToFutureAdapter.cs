// Stand-in for the Android host: a future completed through a completer, as a ListenableWorker uses it.
using System.Threading.Tasks;
using Google.Common.Util.Concurrent;

namespace AndroidX.Concurrent.Futures
{
    public sealed class CallbackToFutureAdapter : Java.Lang.Object
    {
        public static IListenableFuture GetFuture(IResolver callback)
        {
            Future future = new Future();
            Completer completer = new Completer(future);
            // The object AttachCompleter returns, which AndroidX keeps as a debug tag, is dropped
            // here.
            callback.AttachCompleter(completer);
            return future;
        }

        public interface IResolver
        {
            Java.Lang.Object AttachCompleter(Completer p0);
        }

        public sealed class Completer : Java.Lang.Object
        {
            private readonly Future future;

            internal Completer(Future future)
            {
                this.future = future;
            }

            public bool Set(Java.Lang.Object value)
            {
                return future.Source.TrySetResult(value);
            }
        }

        internal sealed class Future : Java.Lang.Object, IListenableFuture
        {
            internal readonly TaskCompletionSource<Java.Lang.Object> Source = new TaskCompletionSource<Java.Lang.Object>();
        }
    }
}
