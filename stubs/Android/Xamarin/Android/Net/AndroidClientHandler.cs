// Stand-in for the Android host: the Android HTTP handler, here the plain .NET one.
namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler
    {
    }
}
