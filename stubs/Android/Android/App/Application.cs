// Stand-in for the Android host: Android.App.Application, the app's one context.
using Android.Content;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public static Context Context
        {
            get { return Host.AppContext; }
        }

        public override Context BaseContext
        {
            get { return this; }
        }
    }
}
