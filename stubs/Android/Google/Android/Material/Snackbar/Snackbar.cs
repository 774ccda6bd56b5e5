// Stand-in for the Android host: Google.Android.Material.Snackbar (named by a using directive only).
namespace Google.Android.Material.Snackbar
{
    public sealed class Snackbar : Java.Lang.Object
    {
        private Snackbar()
        {
        }
    }
}
