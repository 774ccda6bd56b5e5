// Stand-in for the Android host: the Material alert dialog builder.
using Android.Content;

namespace Google.Android.Material.Dialog
{
    public class MaterialAlertDialogBuilder : AndroidX.AppCompat.App.AlertDialog.Builder
    {
        public MaterialAlertDialogBuilder(Context context) : base(context)
        {
        }

        public MaterialAlertDialogBuilder(Context context, int overrideThemeResId) : base(context, overrideThemeResId)
        {
        }
    }
}
