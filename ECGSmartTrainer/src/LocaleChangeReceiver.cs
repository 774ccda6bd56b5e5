/*
 * Reacts to the system locale-changed broadcast. It sets the .NET default culture for threads from
 * the new configuration's language code, then notifies any listeners registered on the static
 * event.
 */
using System.Globalization;
using Android.App;
using Android.Content;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;
using Xamarin.Essentials;
using AndroidApplication = Android.App.Application;

namespace ECGSmartTrainer
{
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { "android.intent.action.LOCALE_CHANGED" })]

    public class LocaleChangeReceiver : BroadcastReceiver
    {
        public delegate void LocaleChangeHandler();
        public static event LocaleChangeHandler localeChangeHandler;

        public override void OnReceive(Context context, Intent intent)
        {
            // Only the language code is used, so region differences are dropped.
            // DefaultThreadCurrentCulture affects threads that have not set their own culture.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(context.Resources.Configuration.Locale.Language.ToString());
            // The event is static, so subscribers stay referenced until they unsubscribe.
            localeChangeHandler?.Invoke();
        }
    }
}
