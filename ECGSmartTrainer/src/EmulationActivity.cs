using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Xamarin.Essentials;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Lists the EDF files of the app's edf folder and of the external storage folder. Tapping
    /// one replays it as a recorder session: the recording service is bound, given a copy of the
    /// file (it deletes the file it replays) and told to INIT_EMULATION; once it is CONNECTED the
    /// session screen opens. With IS_ANALYSIS_VERIFICATION the list holds those folders that have
    /// EDF files, and the tapped one is handed to the analysis verification through
    /// ANALYSIS_VERIFICATION_FOLDER_PREF.
    /// </summary>
    [Activity(Label = "EmulationActivity")]
    public class EmulationActivity : AppCompatActivity
    {
        public const string EXTRA_ANALYSIS_VERIFICATION = "IS_ANALYSIS_VERIFICATION";

        private bool isAnalysisVerification;
        private List<string> files;
        private BluetoothDataServiceConnection serviceConnection;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_emulation);

            isAnalysisVerification = Intent.GetBooleanExtra(EXTRA_ANALYSIS_VERIFICATION, false);
            FindViewById<TextView>(Resource.Id.textViewHeader).Text = GetString(isAnalysisVerification
                ? Resource.String.pref_run_analysis_verification_title
                : Resource.String.pref_run_emulation_title);

            files = FindEdfFiles();
            if (isAnalysisVerification)
                files = files.Select(f => Path.GetDirectoryName(f)).Distinct().ToList();
            FindViewById<TextView>(Resource.Id.emptyLayoutSubtitle).Visibility = files.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

            ListView listView = FindViewById<ListView>(Resource.Id.emulationFilesList);
            listView.Adapter = new ArrayAdapter<string>(this, Resource.Layout.device_list_item,
                isAnalysisVerification ? files : files.Select(f => Path.GetFileName(f)).ToList());
            listView.ItemClick += ListView_ItemClick;
        }

        private static List<string> FindEdfFiles()
        {
            List<string> result = new List<string>();
            foreach (string dir in new string[] { EDFObject.GetFolder("edf"), Android.OS.Environment.ExternalStorageDirectory.AbsolutePath })
            {
                if (Directory.Exists(dir))
                    result.AddRange(Directory.GetFiles(dir).Where(f => f.EndsWith(".edf", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f));
            }
            return result;
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            string path = files[e.Position];
            if (isAnalysisVerification)
            {
                Preferences.Set(GetString(Resource.String.ANALYSIS_VERIFICATION_FOLDER_PREF), path);
                StartActivity(new Intent(this, typeof(AnalysisVerificationActivity)));
                Finish();
                return;
            }

            string copy = Path.Combine(EDFObject.GetFolder("emulation"), Path.GetFileName(path));
            File.Copy(path, copy, true);
            Preferences.Set(GetString(Resource.String.EMULATION_RECORD_FILE_PATH_PREF), copy);

            // Bound, not started: starting the service would put it back to JUST_STARTED, and
            // INIT_EMULATION is taken only in IDLE.
            BluetoothDataService.ResponseHandler.onChangeServiceState += ResponseHandler_onChangeServiceState;
            serviceConnection = new BluetoothDataServiceConnection();
            serviceConnection.OnConnected += ServiceConnection_OnConnected;
            Intent service = new Intent(ApplicationContext, typeof(BluetoothDataService));
            service.SetPackage(ApplicationContext.PackageName);
            ApplicationContext.BindService(service, serviceConnection, Bind.AutoCreate);
        }

        private void ServiceConnection_OnConnected(object sender, EventArgs e)
        {
            serviceConnection.RunCommand(BluetoothDataServiceCommand.INIT_EMULATION);
        }

        private void ResponseHandler_onChangeServiceState(BluetoothDataServiceState oldState, BluetoothDataServiceState newState)
        {
            if (newState != BluetoothDataServiceState.CONNECTED)
                return;
            BluetoothDataService.ResponseHandler.onChangeServiceState -= ResponseHandler_onChangeServiceState;
            RunOnUiThread(() =>
            {
                StartActivity(new Intent(this, typeof(TrainingActivity)));
                Finish();
            });
        }

        /// <summary>
        /// The session screen binds the service before this one lets it go, so it keeps running.
        /// </summary>
        protected override void OnDestroy()
        {
            BluetoothDataService.ResponseHandler.onChangeServiceState -= ResponseHandler_onChangeServiceState;
            if (serviceConnection != null)
            {
                serviceConnection.OnConnected -= ServiceConnection_OnConnected;
                ApplicationContext.UnbindService(serviceConnection);
                serviceConnection = null;
            }
            base.OnDestroy();
        }
    }
}
