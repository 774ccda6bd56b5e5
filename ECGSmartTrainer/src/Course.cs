/*
 * Keeps the app's course state in one static class: settings stored in Preferences, the list of
 * training sessions in Repository, and syncing with the course server through WebHelper. Montage
 * lookups turn the stored montage number into electrode and lead sets. Session helpers plan,
 * postpone, cancel or mark missed sessions, and each status change is recorded in a
 * ChangesetBuilder changeset queued through ChangelogWorker. SyncCourseAsync pulls course settings
 * and trainings, and it holds a lock-guarded flag so only one sync runs at a time. SyncChat merges
 * chat messages, UploadECG sends recordings, and the Clear methods remove local data. The
 * active-training id in Preferences, with -1 meaning none, links the session-selection methods
 * together.
 */
using Android.Content;
using Android.Util;
using MelraVex.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ECGSmartTrainer
{
    public static class Course
    {
        private const string TAG = "TrainingController";

        public static readonly int API_VERSION_WHICH_CAN_CHANGE_SESSION_TYPE = 8;

        /// <summary>
        /// Reads null when the key has never been stored; ClearCourse later stores an empty string,
        /// and CheckIsCourseLinked treats both as unlinked.
        /// </summary>
        public static string APIKey => Preferences.Get(AppResources.Get(Android.App.Application.Context, Resource.String.dalnodex_api_key), null);

        /// <summary>
        /// Any montage not listed here, including NoDevice, throws instead of returning a name.
        /// </summary>
        public static string GetMontageName(ECGMontages m)
        {
            int resId;
            switch (m)
            {
                case ECGMontages.CR2_2_Leads: resId = Resource.String.montageCR2_2Leads; break;
                case ECGMontages.CR2_1_Lead: resId = Resource.String.montageCR2_1Lead; break;
                case ECGMontages.CR2_6_Leads: resId = Resource.String.montageCR2_6Leads; break;
                case ECGMontages.PS8EX_12_Leads: resId = Resource.String.montagePS8EX_12Leads; break;
                case ECGMontages.PS8EX_6_Leads: resId = Resource.String.montagePS8EX_6Leads; break;
                case ECGMontages.CR2_Waistcoat: resId = Resource.String.montageCR2_WaistCute; break;
                case ECGMontages.PS8EX_12_Leads_Breath: resId = Resource.String.montagePS8EX_12Leads_Breath; break;
                default:
                    throw new NotImplementedException("Montage is not supported");
            }
            return AppResources.Get(Android.App.Application.Context, resId);
        }

        /// <summary>
        /// Rows are reached by the stored montage number minus one, so stored value 1 selects the
        /// first row and value 7 the last. For example, stored value 4 gives row index 3, which
        /// holds N, R, L, F.
        /// </summary>
        static ECGElectrode[][] EnabledInMontage = new ECGElectrode[][]
        {
            new ECGElectrode[]{ECGElectrode.B, ECGElectrode.Br, ECGElectrode.W, ECGElectrode.R, ECGElectrode.G},
            new ECGElectrode[]{ECGElectrode.R, ECGElectrode.W},
            new ECGElectrode[]{ECGElectrode.N, ECGElectrode.R, ECGElectrode.L, ECGElectrode.F, ECGElectrode.C1,
                ECGElectrode.C2, ECGElectrode.C3, ECGElectrode.C4, ECGElectrode.C5, ECGElectrode.C6},
            new ECGElectrode[]{ECGElectrode.N, ECGElectrode.R, ECGElectrode.L, ECGElectrode.F},
            new ECGElectrode[]{ECGElectrode.B, ECGElectrode.Br, ECGElectrode.W, ECGElectrode.R, ECGElectrode.G},
            new ECGElectrode[]{ECGElectrode.N, ECGElectrode.R, ECGElectrode.L, ECGElectrode.F, ECGElectrode.C1,
                ECGElectrode.C2, ECGElectrode.C3, ECGElectrode.C4, ECGElectrode.C5, ECGElectrode.C6},
            new ECGElectrode[]{
                ECGElectrode.B,
                ECGElectrode.Br,
                ECGElectrode.W,
                ECGElectrode.R,
                ECGElectrode.G
            },
        };

        static CurveSubType[][] EnabledLeadsForMontage = new CurveSubType[][]
            {
                new CurveSubType[]{CurveSubType.Art, CurveSubType.Pleth, CurveSubType.Resp },
                new CurveSubType[]{CurveSubType.Art, CurveSubType.Resp},
                new CurveSubType[]{CurveSubType.I, CurveSubType.II, CurveSubType.III, CurveSubType.aVR, CurveSubType.aVL, CurveSubType.aVF, CurveSubType.V1, CurveSubType.V2, CurveSubType.V3, CurveSubType.V4, CurveSubType.V5, CurveSubType.V6},
                new CurveSubType[]{ CurveSubType.I, CurveSubType.II, CurveSubType.III, CurveSubType.aVR, CurveSubType.aVL, CurveSubType.aVF },
                new CurveSubType[]{CurveSubType.Art, CurveSubType.Pleth, CurveSubType.Resp},
                new CurveSubType[]{CurveSubType.I, CurveSubType.II, CurveSubType.III, CurveSubType.aVR, CurveSubType.aVL,
                    CurveSubType.aVF, CurveSubType.V1, CurveSubType.V2, CurveSubType.V3, CurveSubType.V4, CurveSubType.V5, CurveSubType.V6, CurveSubType.Resp},
                new CurveSubType[]{ CurveSubType.I, CurveSubType.II, CurveSubType.III, CurveSubType.aVR, CurveSubType.aVL, CurveSubType.aVF }
            };

        public static ECGElectrode[] GetMontageEnabledElectodes()
        {
            // The default -1 means no montage is chosen. Any other stored value outside 1..7 makes
            // the array index throw.
            var m = Preferences.Get(Android.App.Application.Context.GetString(Resource.String.key_montage), -1);
            if (m == -1)
                return null;

            return EnabledInMontage[m - 1];
        }
        public static CurveSubType[] GetEnabledLeadsForMontage()
        {
            var m = Preferences.Get(Android.App.Application.Context.GetString(Resource.String.key_montage), -1);
            if (m == -1)
                return null;

            return EnabledLeadsForMontage[m - 1];
        }

        /// <summary>
        /// The stored number is cast straight to the enum, so it relies on the enum values lining
        /// up with the numbers saved in Preferences.
        /// </summary>
        public static ECGMontages GetCurrentMontage()
        {
            var m = Preferences.Get(Android.App.Application.Context.GetString(Resource.String.key_montage), -1);
            if (m == -1)
                return ECGMontages.NoDevice;

            return (ECGMontages)m;
        }

        public static bool DisplayNumericImpedances => Preferences.Get(Android.App.Application.Context.GetString(Resource.String.impedance_show_digital_settings), false);

        public static bool CheckIsCourseLinked()
        {
            return !string.IsNullOrEmpty(APIKey);
        }

        /// <summary>
        /// Offline is checked first, so an offline course reports Offline even when no API key is
        /// stored.
        /// </summary>
        public static CourseLinkStatus GetCourseLinkStatus()
        {
            CourseSettings cs = Repository.GetCourseSettings();
            if (cs != null && cs.IsOffline)
                return CourseLinkStatus.Offline;

            if (!CheckIsCourseLinked())
                return CourseLinkStatus.NotLinked;

            return CourseLinkStatus.Linked;

        }

        /// <summary>
        /// True for both Linked and Offline; only NotLinked blocks a device change.
        /// </summary>
        public static bool CanChangeDevice => !GetCourseLinkStatus().Equals(CourseLinkStatus.NotLinked);

        /// <summary>
        /// Needs both a linked, non-offline course and a live network connection.
        /// </summary>
        public static bool CanCloseCourse => GetCourseLinkStatus().Equals(CourseLinkStatus.Linked) && WebHelper.IsNetworkConnected();

        public static DateTime? LastSyncTime { get; set; }

        public enum SyncResultCode
        {
            OK,
            NoConnection,
            Other,
            SyncAlreadyRunning,
            TokenLost,
        }

        /// <summary>
        /// Code is always set. Message holds an exception message or is empty, and it is null when
        /// a sync is already running.
        /// </summary>
        public struct SyncResult
        {
            public SyncResultCode Code;
            public string Message;

            public SyncResult(SyncResultCode code, string message)
            {
                Code = code;
                Message = message;
            }
        }
        /// <summary>
        /// A narrow projection of the server's trainings list. SyncCourseAsync requests only these
        /// fields and uses them to decide which sessions need a full download.
        /// </summary>
        private class TrainingOnlyUpdatedAt
        {
            [JsonProperty("id")]
            public int TrainingId { get; set; }

            [JsonProperty("updatedAt")]
            public DateTime? UpdatedAt { get; set; }

            [JsonProperty("ecg_record")]
            public string ECGRecord { get; set; }
        }


        internal static readonly double SYNC_INTERVAL = 1.0;

        /// <summary>
        /// locker guards IsSyncingNow, so two overlapping SyncCourseAsync calls cannot both start a
        /// sync.
        /// </summary>
        static object locker = new object();
        static bool IsSyncingNow = false;

        public static string GetFirebaseToken()
        {
            return Preferences.Get(Android.App.Application.Context.GetString(Resource.String.key_firebase_token), "");
        }

        public static bool IsVibrationEnabled()
        {
            return Preferences.Get(Android.App.Application.Context.GetString(Resource.String.vibration_enabled_key), false);
        }

        public static bool IsPowerOffOnSessionFinishEnabled()
        {
            return Preferences.Get(Android.App.Application.Context.GetString(Resource.String.power_off_on_session_filish_key), false);
        }

        public static bool IsSoundEnabled()
        {
            return Preferences.Get(Android.App.Application.Context.GetString(Resource.String.sound_enabled_key), false);
        }

        public static int GetServerStorageMethod()
        {
            // Defaults to 1. UploadECG treats the value 2 as the upload-URL path and any other
            // value as the direct upload.
            return Preferences.Get(Android.App.Application.Context.GetString(Resource.String.key_reset_media_server), 1);
        }

        /// <summary>
        /// A planned session is marked missed once its date is more than one day in the past. For
        /// example, a date of Monday 00:00 checked on Tuesday at 01:00 gives 25 hours, about 1.04
        /// days, so it is marked missed.
        /// </summary>
        public static void MarkMissedSessions()
        {
            var sessions = Repository.GetTrainings();
            foreach (var a in sessions)
            {
                if (a.Status == TrainingStatus.Planned)
                {
                    if (a.Date != null)
                    {
                        var sessionTime = a.Date.Value;
                        var span = (DateTime.Now - sessionTime);
                        if (span.TotalDays > 1)
                        {
                            // Start snapshots the training before the status changes, so Commit
                            // can record the difference as a changeset. Its id is queued for the
                            // changelog worker before the local save.
                            ChangesetBuilder cb = new ChangesetBuilder();
                            cb.Start(a);
                            a.Status = TrainingStatus.Missed;
                            ChangelogWorker.EnqueueWorker(cb.Commit(a.TrainingId, a.Guid, Course.APIKey).Id);
                            a.UpdatedAt = DateTime.Now.ToUniversalTime();
                            Repository.SaveTraining(a);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Date is today's local midnight, while DateStart and UpdatedAt are UTC timestamps.
        /// Duration and the heart-rate limits are copied only when the course enables them with a
        /// value of 1. The training is saved before it is returned.
        /// </summary>
        public static Training CreateNewTraining(CourseSettings cs, bool temporary = false)
        {
            var training = new Training()
            {
                CourseId = cs.Id,
                Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day),
                DateStart = DateTime.Now.ToUniversalTime(),
                UpdatedAt = DateTime.Now.ToUniversalTime(),
                IsTemporary = temporary,
                Status = TrainingStatus.Planned,
                TrainingType = (int)TrainingTypes.OrdinaryTraining,

            };
            if (cs.ShowDuration == 1)
                training.Duration = cs.TrainingDuration;
            if (cs.WatchHR == 1)
            {
                training.HeartRateMax = cs.MaxHR;
                training.HeartRateMin = cs.MinHR;
            }
            Repository.SaveTraining(training);
            return training;
        }

        /// <summary>
        /// Builds on a temporary ordinary training and replaces its type, a fixed duration of 6,
        /// its description and cleared heart-rate limits.
        /// </summary>
        public static Training CreateNewSmwt(CourseSettings cs)
        {
            var training = CreateNewTraining(cs, true);
            training.TrainingType = (int)TrainingTypes.Walk6minTraining;
            training.Duration = 6;
            training.Description = Android.App.Application.Context.GetString(Resource.String.training_description_smwt);
            training.HeartRateMax = null;
            training.HeartRateMin = null;

            return training;
        }


        /// <summary>
        /// If a temporary training is also the active one, the active-id preference is reset before
        /// the record is deleted. This keeps the preference from pointing at a record that no
        /// longer exists.
        /// </summary>
        public static void DeleteTemporaryTrainings()
        {
            int? activeTrainingId = Preferences.Get(Android.App.Application.Context.GetString(Resource.String.active_training_id_key), -1);
            var a = Repository.GetTrainings().Where(t => t.IsTemporary);
            foreach (Training t in a)
            {
                if (t.Id == activeTrainingId)
                {
                    ResetPlannedTraining();
                }
                Repository.DeleteTraining(t);
            }
        }

        public static void MakeTheSessionPlanned(Training t)
        {
            if (t != null)
                Preferences.Set(AppResources.Get(Android.App.Application.Context, Resource.String.active_training_id_key), t.Id);
        }

        /// <summary>
        /// The stored active id wins when its training still exists. A stale id is reset, and a
        /// session is then chosen by course type. Whatever is chosen becomes the new active id, and
        /// null leaves the preference unchanged.
        /// </summary>
        public static Training TryGetPlannedTraining()
        {
            Training t = null;

            int? activeTrainingId = Preferences.Get(Android.App.Application.Context.GetString(Resource.String.active_training_id_key), -1);
            if (activeTrainingId != -1)
            {
                Training actTr = Repository.GetTraining(activeTrainingId.Value);
                if (actTr == null)
                    ResetPlannedTraining(); // reset if no such training in the repository
                else
                    return actTr;
            }

            CourseSettings cs = Repository.GetCourseSettings();
            if (cs != null)
            {
                switch (cs.CourseType)
                {
                    case CourseType.Rehab:
                        // Missed sessions are marked first so that an overdue planned session is
                        // not picked as the next one.
                        MarkMissedSessions();

                        t = Repository.GetTrainings().Find(t => t.Status == TrainingStatus.Planned);
                        if (t != null && t.Date.HasValue)
                        {
                            var span = (DateTime.Now - t.Date.Value);
                            // A negative span means the first planned session is still in the
                            // future, so a new training for today is created instead. For example,
                            // a session dated tomorrow 00:00 checked at 15:00 today gives -9
                            // hours, so a new one is made.
                            if (span.TotalMinutes < 0)
                            {
                                t = CreateNewTraining(cs);
                            }
                        }
                        break;
                    case CourseType.SingleSession:
                        // A single-session course gets a temporary training only while the
                        // repository holds no trainings at all. After that it returns null.
                        if (Repository.GetTrainigsCount() == 0)
                        {
                            t = CreateNewTraining(cs, true);
                        }
                        else
                            t = null;
                        break;
                    case CourseType.Telemetry:
                        // A telemetry course creates a new temporary training on every call that
                        // has no valid active id.
                        t = CreateNewTraining(cs, true);
                        break;
                    default:
                        t = null;
                        break;
                }
            }

            if (t != null)
                Preferences.Set(AppResources.Get(Android.App.Application.Context, Resource.String.active_training_id_key), t.Id);
            return t;

        }

        /// <summary>
        /// Matches a planned session whose date lies strictly between 24 hours ago and now. For
        /// example, a date of today 00:00 checked at 10:00 gives 600 minutes, which matches. A
        /// session dated exactly now gives 0 and does not match.
        /// </summary>
        public static Training SessionPlannedForToday()
        {
            return Repository.GetTrainings().Find(t =>
            {
                if (t.Status != TrainingStatus.Planned)
                    return false;
                if (!t.Date.HasValue)
                    return false;
                var span = (DateTime.Now - t.Date.Value);
                return span.TotalMinutes > 0 && span.TotalMinutes < 24 * 60;
            });
        }

        /// <summary>
        /// Finds planned sessions dated today's local midnight or later, sorts them by date in
        /// ascending order and returns the earliest. It returns null when there are none.
        /// </summary>
        public static Training GetNearestPlannedSession()
        {
            DateTime today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            List<Training> nearestSessions = Repository.GetTrainings().FindAll(t =>
            {
                if (t.Status != TrainingStatus.Planned)
                    return false;
                if (!t.Date.HasValue)
                    return false;
                return (t.Date.Value >= today);
            });
            if (nearestSessions.Count == 0)
                return null;

            nearestSessions.Sort((x, y) => Math.Sign((x.Date.Value - y.Date.Value).TotalSeconds));

            return nearestSessions[0];
        }

        /// <summary>
        /// True only when today's session is also the earliest upcoming planned one. A session
        /// dated earlier today but after midnight satisfies both lookups.
        /// </summary>
        public static bool IsTherePlannedSessionForToday()
        {
            Training t1 = GetNearestPlannedSession();
            Training t2 = SessionPlannedForToday();
            return t1 != null && t2 != null && t1.Id == t2.Id;
        }
        /// <summary>
        /// Requires a session planned for today. If a later planned session exists, postponing is
        /// allowed only when the next one is more than 24 hours away. For example, next on
        /// Wednesday from Monday gives 48 hours, which is true, while Tuesday 00:00 gives exactly
        /// 1440 minutes, which is false.
        /// </summary>
        public static bool CanPostpone()
        {
            var sessionToPospone = SessionPlannedForToday();
            if (sessionToPospone == null)
                return false;
            List<Training> nearestSessions = Repository.GetTrainings().FindAll(t =>
            {
                if (t.Status != TrainingStatus.Planned)
                    return false;
                if (!t.Date.HasValue)
                    return false;
                return (t.Date.Value > sessionToPospone.Date);
            });
            // With no later session, the limit is the gap between the session's date and its
            // DateStart: under 3 days, or 4320 minutes.
            if (nearestSessions.Count == 0)
            {
                if (!sessionToPospone.DateStart.HasValue)
                    return false;
                return (sessionToPospone.Date.Value - sessionToPospone.DateStart.Value).TotalMinutes < 3 * 24 * 60;
            }

            nearestSessions.Sort((x, y) => Math.Sign((x.Date.Value - y.Date.Value).TotalSeconds));
            return (nearestSessions[0].Date.Value - sessionToPospone.Date.Value).TotalMinutes > 24 * 60;
        }
        /// <summary>
        /// Cancelling needs a later planned session no more than 24 hours after today's one. For
        /// example, Monday's session with the next one on Tuesday 00:00 gives 1440 minutes, which
        /// is allowed. With no later session it returns false.
        /// </summary>
        public static bool CanCancel()
        {
            var sessionToCancel = SessionPlannedForToday();
            if (sessionToCancel == null)
                return false;
            List<Training> nearestSessions = Repository.GetTrainings().FindAll(t =>
            {
                if (t.Status != TrainingStatus.Planned)
                    return false;
                if (!t.Date.HasValue)
                    return false;
                return (t.Date.Value > sessionToCancel.Date);
            });
            if (nearestSessions.Count == 0)
                return false;

            nearestSessions.Sort((x, y) => Math.Sign((x.Date.Value - y.Date.Value).TotalSeconds));
            return ((nearestSessions[0].Date.Value - sessionToCancel.Date.Value).TotalMinutes <= 24 * 60);
        }
        /// <summary>
        /// The session from SessionPlannedForToday is used without a null check, so callers need a
        /// session planned for today, as CanPostpone confirms. The date moves to tomorrow's local
        /// midnight. A null comment keeps the existing comment.
        /// </summary>
        public static void DoPostponeTodaySession(string comment)
        {
            Training t = SessionPlannedForToday();
            ChangesetBuilder cb = new ChangesetBuilder();
                cb.Start(t);
            var postponeDay = DateTime.Now.AddDays(1);
            t.Date = new DateTime(postponeDay.Year, postponeDay.Month, postponeDay.Day);
            if (comment != null)
                t.Comment = comment;
            t.UpdatedAt = DateTime.Now.ToUniversalTime();

            // The changeset is committed after all changes and before the local save, so the
            // queued change covers the date, the comment and UpdatedAt.
            ChangelogWorker.EnqueueWorker(cb.Commit(t.TrainingId, t.Guid, Course.APIKey).Id);

            Repository.SaveTraining(t);
        }

        /// <summary>
        /// Like postponing, this needs a session planned for today. It sets the status to Canceled
        /// and keeps the existing comment when the comment passed in is null.
        /// </summary>
        public static void DoCancelTodaySession(string comment)
        {
            Training t = SessionPlannedForToday();
            ChangesetBuilder cb = new ChangesetBuilder();
                cb.Start(t);
            t.Status = TrainingStatus.Canceled;
            if (comment != null)
                t.Comment = comment;
            t.UpdatedAt = DateTime.Now.ToUniversalTime();
            ChangelogWorker.EnqueueWorker(cb.Commit(t.TrainingId, t.Guid, Course.APIKey).Id);
            Repository.SaveTraining(t);
        }

        /// <summary>
        /// The result depends only on whether a session is planned for today: false if one is,
        /// otherwise true.
        /// </summary>
        public static bool CanStartExtraSessionToday()
        {
            if (SessionPlannedForToday() != null)
                return false;

            List<Training> todaySessions = Repository.GetTrainings().FindAll(t =>
            {
                if (t.Status != TrainingStatus.Completed)
                    return false;
                if (!t.Date.HasValue)
                    return false;

                var span = (DateTime.Now - t.Date.Value);
                return span.TotalMinutes > 0 && span.TotalMinutes < 24 * 60;
            });

            int completedToday = todaySessions.Count;

            return true;
        }

        /// <summary>
        /// For rehab courses, today's planned session is reused or a fresh one is created, and
        /// either one becomes active. Other course types use the normal planned-session selection.
        /// </summary>
        public static Training GetTrainingForEmulation()
        {
            CourseSettings cs = Repository.GetCourseSettings();
            if (cs != null && cs.CourseType == CourseType.Rehab)
            {
                var session = SessionPlannedForToday() ?? CreateNewTraining(cs);
                MakeTheSessionPlanned(session);
                return session;
            }
            else
                return TryGetPlannedTraining();
        }

        internal static void ResetPlannedTraining()
        {
            // -1 is the marker for "no active training" that the readers of this key check for.
            Preferences.Set(Android.App.Application.Context.GetString(Resource.String.active_training_id_key), -1); ;
        }

        /// <summary>
        /// Prefers an Active training whose DateStart falls on today's date. Otherwise it returns
        /// the first Planned training, or null.
        /// </summary>
        public static Training TryGetTrainingObj()
        {
            Training t = Repository.GetTrainings().Find(t => t.Status == TrainingStatus.Active && t.DateStart.HasValue
            && t.DateStart.Value.Date == DateTime.Now.Date);

            if (t != null)
                return t;
            else
                return Repository.GetTrainings().Find(t => t.Status == TrainingStatus.Planned);

        }

        public static Training ActiveTraining { get; internal set; }

        /// <summary>
        /// Returns -1 when no training is active. Otherwise it passes on the training's own Is6MWT
        /// result.
        /// </summary>
        public static int ActiveTrainingIs6MWT()
        {
            if (ActiveTraining != null)
                return ActiveTraining.Is6MWT();
            return -1;
        }

        public static bool SendLocationEnabled
        {
            get
            {
                return Convert.ToBoolean(Preferences.Get(Android.App.Application.Context.GetText(Resource.String.key_track_location), false));
            }
            internal set
            {
                Preferences.Set(Android.App.Application.Context.GetText(Resource.String.key_track_location), value);
            }
        }


        public static int ServerApiVersion
        {
            get
            {
                // Defaults to 2, which is also the version assumed when the server header cannot
                // be parsed. A stored value outside the Int16 range would throw OverflowException
                // on reading.
                return Convert.ToInt16(Preferences.Get(Android.App.Application.Context.GetText(Resource.String.dalnodex_api_version_key), 2));
            }
            internal set
            {
                Preferences.Set(Android.App.Application.Context.GetText(Resource.String.dalnodex_api_version_key), value);
            }
        }

        /// <summary>
        /// An empty device name means no device. Names that IsSupportedDevice rejects throw
        /// ECGDeviceException. Names are matched by substring, with PS8EX checked before CR2, and a
        /// supported name matching neither throws NotImplementedException.
        /// </summary>
        public static ImpedanceView.DeviceKind GetKindOfDevice(Context c)
        {
            string deviceName = Preferences.Get(c.Resources.GetText(Resource.String.key_selected_device), "");
            if (deviceName == "")
                return ImpedanceView.DeviceKind.NoDevice;

            if (!ECGDevice.IsSupportedDevice(deviceName))
                throw new ECGDeviceException("Unknown device");

            if (deviceName.Contains(PolySpectrum8EX.GetName()))
                return ImpedanceView.DeviceKind.PS8EX;
            if (deviceName.Contains(HardShell.GetName()))
                return ImpedanceView.DeviceKind.CR2;

            throw new NotImplementedException("Unknown device type");
        }

        /// <summary>
        /// Sends the stored token in a PATCH to course-mobile. Any non-empty response body counts
        /// as OK, and a null or empty body gives Other.
        /// </summary>
        public async static Task<SyncResult> SendFirebaseToken()
        {
            JObject patch = new JObject();
            string token = GetFirebaseToken();
            patch.Add("firebase_token", token);
            string content = await WebHelper.MakePatchRequest("course-mobile", patch.ToString(), null);

            if (!string.IsNullOrEmpty(content))
                return new SyncResult(SyncResultCode.OK, "");
            else
                return new SyncResult(SyncResultCode.Other, "");
        }
        /// <summary>
        /// Runs the whole course sync. It fetches course settings, may push the token, fetches the
        /// trainings list, downloads new or newer planned sessions, then removes local planned
        /// rehab sessions the server no longer lists. It returns early with a result code when a
        /// step fails.
        /// </summary>
        public async static Task<SyncResult> SyncCourseAsync(CancellationToken ct)
        {
            // The flag is checked and set under the lock, so a second caller gets
            // SyncAlreadyRunning instead of a parallel sync. The finally block clears the flag on
            // every exit path, including early returns and exceptions.
            lock (locker)
            {
                if (IsSyncingNow)
                    return new SyncResult(SyncResultCode.SyncAlreadyRunning, null);

                IsSyncingNow = true;
            }
            try
            {
                HttpResponseMessage courseResponse = await WebHelper.MakeGetRequest("course-mobile", true, ct);
                if (courseResponse != null)
                {
                    // 403 Forbidden is reported as TokenLost, any other non-OK status as Other,
                    // and a null response as NoConnection.
                    if (courseResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        JObject resultJArray = JObject.Parse(await courseResponse.Content.ReadAsStringAsync());
                        if (resultJArray != null && resultJArray.HasValues)
                        {
                            CourseSettings serverCourseObj = resultJArray.ToObject<CourseSettings>();

                            Repository.SaveCourseSettings(serverCourseObj);
                        }

                        // GetValues throws InvalidOperationException when the header is absent.
                        // The catch below turns that into Other. A header value that is present
                        // but not numeric falls back to version 2.
                        var values = courseResponse.Headers.GetValues("Dalnodex-Api-Version");
                        int versionNum = 2;
                        if (Int32.TryParse(values.First(), out int parsedVersion)) versionNum = parsedVersion;
                        ServerApiVersion = versionNum;
                    }
                    else if (courseResponse.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        return new SyncResult(SyncResultCode.TokenLost, "");
                    else
                        return new SyncResult(SyncResultCode.Other, "");
                }
                else
                    return new SyncResult(SyncResultCode.NoConnection, "");

                var cs = Repository.GetCourseSettings();
                // The token is pushed only when the server API version is 5 or higher and the
                // stored course token differs from the local one. The push result is ignored.
                if (ServerApiVersion >= 5)
                    if (cs != null && cs.FirebaseToken != GetFirebaseToken())
                        await SendFirebaseToken();

                List<TrainingOnlyUpdatedAt> serverList = new List<TrainingOnlyUpdatedAt>();
                // Requests every training at once with $limit=-1, selecting only updatedAt and
                // ecg_record, to match TrainingOnlyUpdatedAt.
                HttpResponseMessage serverListResponse = await WebHelper.MakeGetRequest("trainings-mobile?$limit=-1&$select[]=updatedAt" +
                                                                                        "&$select[]=ecg_record", true, ct);
                if (serverListResponse != null && serverListResponse.IsSuccessStatusCode)
                {
                    JArray serverJList = JArray.Parse(await serverListResponse.Content.ReadAsStringAsync());
                    serverList = serverJList.ToObject<List<TrainingOnlyUpdatedAt>>();

                    var values = serverListResponse.Headers.GetValues("Dalnodex-Api-Version");
                    int versionNum = 2;
                    if (Int32.TryParse(values.First(), out int parsedVersion)) versionNum = parsedVersion;
                    ServerApiVersion = versionNum;
                }
                else
                {
                    return new SyncResult(SyncResultCode.Other, "");
                }


                // Loaded once before reconciling, so trainings downloaded during this loop are not
                // in the list the deletion pass checks.
                List<Training> localList = Repository.GetTrainings();

                foreach (var serverSession in serverList)
                {
                    Training localSession = localList.Find(sess => sess.TrainingId == serverSession.TrainingId);
                    if (localSession != null)
                    {
                        if (localSession.UpdatedAt != serverSession.UpdatedAt || localSession.SyncStatus != TrainingSyncStatus.FullSync)
                        {
                            // A full download happens only when the server copy is newer and the
                            // local session is still Planned, so local sessions in any other
                            // status keep their local data. If either UpdatedAt is null, the
                            // comparison is false and nothing is fetched.
                            if (localSession.UpdatedAt < serverSession.UpdatedAt && localSession.Status == TrainingStatus.Planned)
                            {
                                Training updatedTraining = await GetServerSession(serverSession.TrainingId, ct);
                                // A failed download stops the sync with Other, while trainings
                                // already saved in this run stay saved.
                                if (updatedTraining == null)
                                    return new SyncResult(SyncResultCode.Other, "");
                                // The downloaded object carries the server's fields, so the local
                                // primary key is copied in so the save updates the existing row
                                // instead of adding one.
                                updatedTraining.Id = localSession.Id;
                                Repository.SaveTraining(updatedTraining);
                            }
                        }
                    }
                    else
                    {
                        Training newTraining = await GetServerSession(serverSession.TrainingId, ct);
                        if (newTraining == null)
                            return new SyncResult(SyncResultCode.Other, "");
                        Repository.SaveTraining(newTraining);
                    }
                }

                // Удаляем локальные тренировки, которых на сервере не осталось
                List<Training> toRemove = new List<Training>();

                foreach (var localSession in localList)
                {
                    // A local session is removed only if it is missing from the server list, still
                    // Planned, and the course is a rehab course.
                    if (serverList.Find(sess => sess.TrainingId == localSession.TrainingId) == null)
                        if (localSession.Status == TrainingStatus.Planned)
                            if (cs.CourseType == CourseType.Rehab)
                                toRemove.Add(localSession);
                }

                for (int i = 0; i < toRemove.Count; i++)
                {
                    Repository.DeleteTraining(toRemove[i]);
                }

            }
            catch (Exception e)
            {
                // Cancellation through ct and any parse or network exception end up here as Other
                // with the exception message.
                return new SyncResult(SyncResultCode.Other, e.Message);
            }
            finally
            {
                lock (locker)
                {
                    IsSyncingNow = false;
                }
            }

            return new SyncResult(SyncResultCode.OK, "");
        }
        /// <summary>
        /// Only messages created after the newest synced message are requested, formatted as UTC
        /// "yyyy-MM-dd HH:mm:ss". With no synced message yet, all messages are fetched.
        /// </summary>
        public async static Task<SyncResult> SyncChat()
        {
            DateTimeOffset? lastSyncedDate = null;
            DateTime? lastSyncedDateRaw = Repository.GetDateLastSyncedMessage();
            if (lastSyncedDateRaw != null)
                lastSyncedDate = lastSyncedDateRaw.Value;

            HttpResponseMessage syncMessagesResponse;
            if (lastSyncedDate != null)
                syncMessagesResponse = await WebHelper.MakeGetRequest("messages_mobile?$limit=-1&createdAt[$gt]=" + Uri.EscapeUriString(lastSyncedDate.Value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss")), true);
            else
                syncMessagesResponse = await WebHelper.MakeGetRequest("messages_mobile?$limit=-1", true);

            if (syncMessagesResponse == null || !syncMessagesResponse.IsSuccessStatusCode)
            {
                return new SyncResult(SyncResultCode.NoConnection, "");
            }
            else
            {
                JArray arr = JArray.Parse(await syncMessagesResponse.Content.ReadAsStringAsync());
                List<ChatMessage> syncedList = arr.ToObject<List<ChatMessage>>();
                List<ChatMessage> currentList = Repository.GetChatMessages();
                foreach (var serverMessage in syncedList)
                {
                    // Server timestamps are treated as UTC and stored in local time. A message
                    // without CreatedAt makes Value throw.
                    serverMessage.CreatedAt = DateTime.SpecifyKind(serverMessage.CreatedAt.Value, DateTimeKind.Utc).ToLocalTime();
                    // Messages already stored are matched by ServerId, and only their read flag is
                    // updated. Unknown messages are saved as received.
                    ChatMessage localMessage = currentList.Find(m => m.ServerId == serverMessage.ServerId);
                    if (localMessage != null)
                        localMessage.IsRead = serverMessage.IsRead;
                    else
                        localMessage = serverMessage;
                    serverMessage.Sent = true;
                    Repository.SaveMessage(localMessage);
                }
            }

            return new SyncResult() { Code = SyncResultCode.OK };
        }
        /// <summary>
        /// Each training's recording file is deleted first. A failed delete is logged and the loop
        /// continues, so one bad file does not stop the rest. All records are then removed and the
        /// active training id is reset.
        /// </summary>
        public static void ClearTrainings()
        {
            var a = Repository.GetTrainings();
           
            foreach (Training t in a)
            {
                try
                {
                    if (t.Filename != null && t.Filename != "" && File.Exists(t.Filename))
                    {
                        File.Delete(t.Filename);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(TAG, "Unable to delete file " + t.Filename + ", error: " + e.ToString() + " " + e.StackTrace);
                }
            }

            Repository.DeleteAllTrainings();
            var c = Repository.GetTrainigsCount();
            if (c > 0)
            {
                Repository.GetTrainigsCount();
            }
            ResetPlannedTraining();
        }

        /// <summary>
        /// Only trainings whose CourseId matches are touched. A record is deleted even when its
        /// file could not be removed.
        /// </summary>
        public static void ClearTrainingsForCourse(int courseIdOnPortal)
        {
            var a = Repository.GetTrainings();
            foreach (Training t in a)
            {
                if (t.CourseId == courseIdOnPortal)
                {
                    try
                    {
                        if (t.Filename != null && t.Filename != "" && File.Exists(t.Filename))
                        {
                            File.Delete(t.Filename);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(TAG, "Unable to delete file " + t.Filename + ", error: " + e.ToString() + " " + e.StackTrace);
                    }
                    Repository.DeleteTraining(t);
                }
            }
        }

        /// <summary>
        /// Pending changelog workers are cleared only together with the trainings, while chat
        /// workers are always cleared. Setting the API key to an empty string makes
        /// CheckIsCourseLinked return false. The device setting is cleared unless clearDevice is
        /// false.
        /// </summary>
        public static void ClearCourse(bool clearAllTrainings, bool clearDevice=true)
        {
            if (clearAllTrainings)
                ChangelogWorker.ClearWorkers();
            ChatWorker.ClearWorkers();

            Preferences.Set(Android.App.Application.Context.GetString(Resource.String.dalnodex_api_key), "");

            if (clearAllTrainings)
                Course.ClearTrainings();

            if(clearDevice)
                PreferencesHelper.ClearDeviceValue();
            Repository.DeleteCourseSettings();
            Repository.DeleteMessages();
            MyFirebaseMessagingService.CancelAllNotifications();
            AlarmReceiver.ClearAlarms(Android.App.Application.Context);
        }

        /// <summary>
        /// StatusCode is filled only when requesting the upload URL returned a response. It stays
        /// null when that request returned nothing and when the final upload returns a non-200
        /// status.
        /// </summary>
        public class ECGUploadException : Exception
        {
            public System.Net.HttpStatusCode? StatusCode;
        }

        /// <param name="overrideApiKey">Used for auto-sync. When _overrideApiKey_ is not null, the function works anyway.</param>
        public async static Task<string> UploadECG(int trainingId, string localFilename, Action<long, long> progress, string overrideApiKey)
        {
            // With a null or empty key, no request is made and null is returned.
            if(string.IsNullOrEmpty(overrideApiKey))
                return null;
            HttpResponseMessage response;
            // Storage method 2 first asks the server for an upload URL for this training, reads it
            // from the "URL" field, then uploads the file there with progress reporting. Other
            // methods upload the file directly and never report progress.
            if (GetServerStorageMethod() == 2)
            {
                var sasRequest = await WebHelper.MakePutRequest($"ecg-upload-s3/{trainingId}", true, CancellationToken.None, overrideApiKey);
                string sasUrl;

                if (sasRequest != null && sasRequest.IsSuccessStatusCode)
                {
                    JObject content = JObject.Parse(await sasRequest.Content.ReadAsStringAsync());
                    sasUrl = (string)content.GetValue("URL");
                }
                else
                {
                    var ex = new ECGUploadException();
                    if (sasRequest != null)
                        ex.StatusCode = sasRequest.StatusCode;
                    throw ex;
                }

                response = await WebHelper.MakeUploadTrainingRequestS3(sasUrl, localFilename, progress);
            }
            else
            {
                response = await WebHelper.MakeUploadTrainingRequest("ecg-upload", localFilename);
            }

            // A null upload response returns an empty string instead of throwing.
            if (response != null)
            {
                Android.Util.Log.Debug(TAG, $"upload training : {response}");
                if ((int)response.StatusCode == 200)
                {
                    string fileName = await response.Content.ReadAsStringAsync();

                    // The URL-based upload needs no server file name, so an empty string is
                    // returned for it.
                    if (GetServerStorageMethod() == 2)  // S3
                        return ""; // unused value returned if S3. value not required

                    JObject o = JObject.Parse(fileName);

                    string serverFileName = "";

                    // The direct upload's server file name comes from the JSON "filename" field,
                    // or is an empty string when that field is absent.
                    if (o.ContainsKey("filename"))
                        serverFileName = o["filename"].Value<string>();

                    return serverFileName;
                }
                else
                {
                    throw new ECGUploadException();
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns null for a null or unsuccessful response. On success the whole JSON body becomes
        /// a Training, including its server-side fields.
        /// </summary>
        public async static Task<Training> GetServerSession(int trainingId, CancellationToken ct)
        {
            HttpResponseMessage trainingResponse = await WebHelper.MakeGetRequest(string.Format("trainings-mobile/{0}", trainingId), true, ct);
            if (trainingResponse != null && trainingResponse.IsSuccessStatusCode)
            {
                JObject resultJArray = JObject.Parse(await trainingResponse.Content.ReadAsStringAsync());
                return resultJArray.ToObject<Training>();
            }

            return null;
        }

    }
}
