/*
 * Checks that the app starts on the home screen with its start-session button and that the
 * settings tab opens; after linking by PIN, the course tab must show the count of sessions
 * completed.
 */
using Android.App;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    [Collection("App")]
    public class ShellTests
    {
        private readonly AppFixture app;

        public ShellTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void LaunchShowsHomeAndTheSettingsTabOpens()
        {
            Assert.IsType<MainActivity>(Host.CurrentActivity);
            Assert.Contains("#btnStartSession", Host.Screen());

            Host.PressMenuItem("navigation_settings");
            AppFixture.WaitFor(() => Host.Screen().Contains("fragment_preferences"));

            app.LinkByPin();
            Host.PressMenuItem("navigation_course");
            AppFixture.WaitFor(() => Host.Screen().Contains("Sessions completed: "));
        }
    }
}
