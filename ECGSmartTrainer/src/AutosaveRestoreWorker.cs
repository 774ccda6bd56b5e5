using System;
using System.Collections.Generic;
using System.IO;
using Android.Util;
using AndroidX.Work;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Finishes a session whose recording ended without TrainingController.Stop, from the
    /// autosave copy that AutoSaver kept of it. Trainings are named by their local Id, as the
    /// autosave file is.
    /// </summary>
    public static class AutosaveRestoreWorker
    {
        private const string TAG = "AutosaveRestoreWorker";

        /// <summary>
        /// Cancels the restore work queued for the training, under the unique work name
        /// "autosave_restore_{trainingId}".
        /// </summary>
        public static void ClearWorkerForTraining(int trainingId)
        {
            WorkManager.GetInstance(Android.App.Application.Context)
                .CancelUniqueWork("autosave_restore_" + trainingId);
        }

        /// <summary>
        /// Saves the autosaved recording as the session's EDF file and marks the session Completed,
        /// ending it where the recording ends; the change goes to the server as after Stop. Returns
        /// false when the file could not be written (the session is then Completed with an empty
        /// Filename and the autosave copy is kept for another try). With no autosave copy there is
        /// nothing to restore: the session is closed without a file.
        /// </summary>
        public static bool CommitUnfinishedSession(int trainingId)
        {
            Training training = Repository.GetTraining(trainingId);
            if (training == null)
            {
                return false;
            }

            string autosavePath = AutoSaver.GetFilePath(trainingId);
            CourseSettings courseSettings = Repository.GetCourseSettings();
            bool upload = courseSettings != null && !courseSettings.IsOffline;

            ChangesetBuilder cs = new ChangesetBuilder();
            if (upload)
            {
                cs.Start(training);
            }

            DateTime start = (training.DateStart ?? DateTime.UtcNow).ToLocalTime();
            string filename = null;
            if (File.Exists(autosavePath))
            {
                try
                {
                    EDFObject edf = new EDFObject(autosavePath);
                    filename = edf.Save(training.CourseId, training.TrainingId, start, false, false);
                    training.DateEnd = start.AddSeconds(edf.LastSampleTime).ToUniversalTime();
                }
                catch (Exception e)
                {
                    Log.Error(TAG, "autosave of training " + trainingId + " unreadable: " + e.Message);
                    filename = "";
                }
            }

            if (training.DateEnd == null)
            {
                training.DateEnd = DateTime.Now.ToUniversalTime();
            }
            training.DateStart = start.ToUniversalTime();
            training.Filename = filename;
            training.Status = TrainingStatus.Completed;
            training.UpdatedAt = DateTime.Now.ToUniversalTime();
            training.SyncStatus = TrainingSyncStatus.NotSynced;
            Repository.SaveTraining(training);

            if (upload)
            {
                // The results autosaved during the session were stored without a changeset, so
                // they are sent now along with the closing fields.
                var forceNames = new List<string> { "Rhytmogram", "ECGEpisodes", "StepCount", "StepRates", "GeolocationPoints", "Breath", "DateStart" };
                ChangelogWorker.EnqueueWorker(cs.Commit(training.TrainingId, training.Guid, Course.APIKey, forceNames).Id);
            }

            bool committed = filename != "";
            if (committed && File.Exists(autosavePath))
            {
                File.Delete(autosavePath);
            }
            return committed;
        }
    }
}
