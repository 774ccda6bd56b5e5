using System;
using System.Linq;
using Android.App;
using Android.Widget;
using ECGSmartTrainer.Curves;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>
    /// The steps of the recorder jobs as a person takes them: pick a recorder and a montage in
    /// the settings, start preparing from the home tab, start recording, stop and answer the
    /// closing screens.
    /// </summary>
    internal static class RecordingKit
    {
        public const string CR2 = "CR2 SN00012345";
        public const string PS8EX = "PS8EX SN00067890";

        /// <summary>Waits as AppFixture.WaitFor does; a view or screen that is not there yet counts as false.</summary>
        public static void Until(Func<bool> condition, int millis = 10000)
        {
            AppFixture.WaitFor(() =>
            {
                try
                {
                    return condition();
                }
                catch (Exception e) when (e is InvalidOperationException || e is InvalidCastException || e is NullReferenceException)
                {
                    return false;
                }
            }, millis);
        }

        /// <summary>The text of a view on the screen.</summary>
        public static string Text(string id)
        {
            return ((TextView)Host.Find(id)).Text;
        }

        /// <summary>Selects a tab of the main screen and waits until it is shown.</summary>
        public static void Tab(string item)
        {
            AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity);
            for (int tries = 0; ; tries++)
            {
                Host.PressMenuItem(item);
                Host.Wait(100);
                string screen = Host.Screen();
                if (System.Text.RegularExpressions.Regex.IsMatch(screen, item + " \"[^\"]*\" \\*"))
                    return;
                if (tries > 20)
                    throw new TimeoutException("tab " + item + " does not open:\n" + screen);
                Host.Wait(400);
            }
        }

        /// <summary>Settings, ECG recorder, the recorder of that Bluetooth name; back on the home tab.</summary>
        public static void SelectRecorder(AppFixture app, string name)
        {
            app.LinkByPin();
            Tab("navigation_settings");
            Host.Tap(AppFixture.AppString(Resource.String.selectedDevicePrefKey));
            AppFixture.WaitFor(() => Host.CurrentActivity is DeviceListActivity);
            var items = Host.Screen().Split('\n').Where(l => l.Contains("TextView \"") && l.Contains(":")).ToList();
            int index = items.FindIndex(l => l.Contains(name));
            Host.Tap("paired_devices[" + index + "]");
            AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity);
        }

        /// <summary>Settings, extended settings, opened with their password unless they are open.</summary>
        public static void OpenExtendedSettings()
        {
            Tab("navigation_settings");
            if (!Host.Screen().Contains("#fragment_preferences_ext\n          PreferenceListView"))
            {
                Host.Tap(AppFixture.AppString(Resource.String.extPrefKey));
                Host.Type("eEnteredPassword", "EXT_SETTINGS_PASSWORD_PLACEHOLDER");
                Host.Tap("eOKButton");
                // The dialog asks for the keyboard 200 ms after it opened.
                Host.Wait(300);
            }
            AppFixture.WaitFor(() => Host.Screen().Contains("key=run_emulation"));
        }

        /// <summary>Settings, electrode montage, the item of that name.</summary>
        public static void SelectMontage(string montageName)
        {
            Tab("navigation_settings");
            Host.Tap(AppFixture.AppString(Resource.String.montagePrefKey));
            var items = Host.Screen().Split('\n').SkipWhile(l => !l.Contains("#montageslist")).Skip(1).TakeWhile(l => l.Contains("TextView")).ToList();
            Host.Tap("montageslist[" + items.FindIndex(l => l.Contains("\"" + montageName + "\"")) + "]");
        }

        /// <summary>Home tab, start a session (today's planned one or an extra one), wait for the recorder's battery report.</summary>
        public static void StartPreparing(bool smwt = false)
        {
            Tab("navigation_home");
            string planned = smwt ? "btnStartSmwt" : "btnStartSession";
            string extra = smwt ? "btn_start_extra_smwt" : "btn_start_extra_training";
            // A start that finds its session gone refreshes the buttons; then the one shown is tapped.
            for (int tries = 0; tries < 2 && !(Host.CurrentActivity is PreparingActivity); tries++)
            {
                string screen = Host.Screen();
                bool plannedShown = screen.Split('\n').Any(l => l.Contains("#" + planned + " ") && !l.Contains("[gone]"));
                Host.Tap(plannedShown ? planned : extra);
                Host.Wait(300);
            }
            AppFixture.WaitFor(() => Host.CurrentActivity is PreparingActivity);
            Until(() => Text("prepECGBatteryValue").EndsWith("%"), 15000);
        }

        /// <summary>From preparation to a running session whose duration has started counting.</summary>
        public static void StartRecording()
        {
            Until(() => ((Button)Host.Find("btStartTraining")).Enabled);
            Host.Tap("btStartTraining");
            AppFixture.WaitFor(() => Host.CurrentActivity is TrainingActivity);
        }

        /// <summary>A 6-minute walk test up to the walk: the readings before it (no distance yet), then the walk, offered after the rest.</summary>
        public static void StartWalking()
        {
            StartPreparing(smwt: true);
            StartRecording();
            AppFixture.WaitFor(() => Host.CurrentActivity is BPSpO2DistanceActivity);
            Assert.Contains("#DistanceLayout [gone]", Host.Screen());
            AnswerReadings("125", "80", "98", null);
            AppFixture.WaitFor(() => Host.CurrentActivity is TrainingActivity);
            Assert.Contains("#buttonStartWalking \"Start walking\" [gone]", Host.Screen());
            Until(() => !Host.Screen().Contains("#buttonStartWalking \"Start walking\" [gone]"), 40000);
            Host.Tap("buttonStartWalking");
        }

        /// <summary>Stop, confirm, then the finishing screens (comment, readings, Borg scale) until the home screen.</summary>
        public static void StopAndFinish(string comment = null, string borg = "textView14")
        {
            Host.PressMenuItem("1");
            Host.Tap("buttonStopTraining");
            Host.PressDialogButton("positive");
            AppFixture.WaitFor(() => !(Host.CurrentActivity is TrainingActivity), 15000);
            for (int i = 0; i < 10 && !(Host.CurrentActivity is MainActivity); i++)
            {
                if (Host.CurrentActivity is TrainingFinishedActivity)
                {
                    if (comment != null)
                        Host.Type("commentEditText", comment);
                    Host.Tap("btnOk");
                }
                else if (Host.CurrentActivity is BorgScaleActivity)
                {
                    Host.Tap(borg);
                    Host.Tap("btnOK");
                }
                else if (Host.CurrentActivity is BPSpO2DistanceActivity)
                    AnswerReadings("120", "80", "98", "400");
                Host.Wait(300);
                AppFixture.WaitFor(() => Host.CurrentActivity != null && !(Host.CurrentActivity is TrainingActivity));
            }
            AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity);
        }

        /// <summary>After a test, whatever it left open: a running session is stopped, other screens are left with Back.</summary>
        public static void Leave()
        {
            for (int i = 0; i < 12 && !(Host.CurrentActivity is MainActivity && !Host.Screen().Contains("== dialog:")); i++)
            {
                try
                {
                    if (Host.Screen().Contains("== dialog:"))
                        Host.Back();
                    else if (Host.CurrentActivity is TrainingActivity)
                    {
                        Host.PressMenuItem("1");
                        Host.Tap("buttonStopTraining");
                        Host.PressDialogButton("positive");
                    }
                    else if (Host.CurrentActivity is BPSpO2DistanceActivity)
                        AnswerReadings("120", "80", "98", "400");
                    else if (Host.CurrentActivity is BorgScaleActivity)
                    {
                        Host.Tap("textView14");
                        Host.Tap("btnOK");
                    }
                    else if (Host.CurrentActivity is TrainingFinishedActivity)
                        Host.Tap("btnOk");
                    else
                        Host.Back();
                }
                catch (Exception)
                {
                }
                Host.Wait(700);
            }
            if (Host.CurrentActivity is MainActivity)
                Tab("navigation_home");
        }

        /// <summary>The readings screen: blood pressure, SpO2 and, after a walk, the distance.</summary>
        public static void AnswerReadings(string systolic, string diastolic, string spo2, string distance)
        {
            Host.Type("SystolicEdit", systolic);
            Host.Type("DiastolicEdit", diastolic);
            Host.Type("Spo2Edit", spo2);
            if (!Host.Screen().Contains("#DistanceLayout [gone]"))
                Host.Type("DistanceEdit", distance);
            Host.Tap("OK");
        }

        /// <summary>The samples the ECG view's first curve holds now.</summary>
        public static float[] ShownEcg(CurveViewer view = null)
        {
            IBaseCurve curve = (view ?? (CurveViewer)Host.Find("curveViewer")).GetCurves()?.GetCurve(0);
            if (curve == null)
                return new float[0];
            float[] samples = new float[curve.GetLength()];
            curve.Read(ref samples, 0, samples.Length);
            return samples;
        }

        /// <summary>The session the app is recording or recorded last.</summary>
        public static Training LastSession()
        {
            return Repository.GetTrainings().Where(t => t.DateStart != null).OrderBy(t => t.DateStart).LastOrDefault();
        }
    }

    /// <summary>Leaves the app on the home tab at the end of a using block, also when a test fails.</summary>
    internal sealed class Leaving : IDisposable
    {
        public void Dispose()
        {
            RecordingKit.Leave();
        }
    }
}
