/*
 * Shows one training's details by reading a training id from the launching intent, loading that
 * training from Repository, handing it to a new DetailsFragment and placing the fragment in the
 * layout's container. If the intent carries no id, the activity closes before any fragment is
 * attached.
 */
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Util;
using Android.App;
using Microcharts;
using SkiaSharp;
using Android.Graphics;
using System;
using System.Diagnostics;
using MelraVex.DalvaLix.PneumoDetector;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;
using ViewC = Android.Views.View;


using Android.Content;
using Android.Widget;
using System.Net.Http;
using Android.Views;

using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using MelraVex.DalvaLix.StepCountAnalysis;
using Java.Util;
using Android.Icu.Util;
using Android.Content.Res;

namespace ECGSmartTrainer
{
    [Activity(Label = "DetailsActivity", Name = "com.melravex.ecgsmarttrainer.DetailsActivity")]
    public class DetailsActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private const string TAG = "DetailsActivity";
        private DetailsFragment detailsFragment;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.detailsActivity);

            detailsFragment = new DetailsFragment();

            // -1 is returned when the intent has no "TRAINING_ID" extra, so it also serves as the
            // missing-id marker.
            int trainingId = Intent.GetIntExtra("TRAINING_ID", -1);
            if (trainingId == -1)
            {
                // Returning after Finish keeps the fragment transaction below from running.
                Finish();
                return;
            }
            Training training = Repository.GetTraining(trainingId);
            // The training is set before the transaction is committed.
            detailsFragment.SetTraining(training);
            
            // Replace removes any fragment already in fragment_container before adding this one.
            SupportFragmentManager.BeginTransaction()
           .Replace(Resource.Id.fragment_container, detailsFragment)
           .Commit();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
           Log.Debug(TAG, "Activity has been destroyed");
        } 
    }
}
