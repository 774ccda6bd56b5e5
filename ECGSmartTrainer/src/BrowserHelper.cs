/*
 * Opens a URI in the system-preferred browser through Xamarin.Essentials, discarding any exception
 * so callers see no failure.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ECGSmartTrainer
{
    public class BrowserHelper
    {
        public static async Task OpenBrowser(Uri uri)
        {
            try
            {
                await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
            }
        }
    }
}
