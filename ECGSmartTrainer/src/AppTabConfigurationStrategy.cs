using Google.Android.Material.Tabs;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Tabs of the app's pagers (preparing and session screens). They only mark which page is
    /// shown, as dots, so a tab gets no text or icon.
    /// </summary>
    public class AppTabConfigurationStrategy : Java.Lang.Object, TabLayoutMediator.ITabConfigurationStrategy
    {
        public void OnConfigureTab(TabLayout.Tab tab, int position)
        {
        }
    }
}
