/*
 * Runs one ECG training session on Android, from Start to Stop. Start takes the planned training,
 * builds the ECG, breath and step analyzers, attaches handlers to device, Bluetooth, battery and
 * analyzer events, and starts a one-second timer. Each sample packet from the device goes to the
 * analyzers, to the EDF recording and to the UI messenger, and with online sync on it is also
 * buffered and uploaded as FlatBuffers packages. Analyzer and device events become episode
 * entries, EDF comment points, voice or vibration alerts and server posts, while the timer handles
 * duration, battery warnings, the end of the 6-minute walk, autosave and the session time limit.
 * Stop detaches every handler, saves the EDF file and writes the final statistics and a changeset.
 * Start must run first, because the timer and all handlers read the _training, _dateStart and
 * _episodesStorage values it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Timers;
using System.Threading.Tasks;

using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.FlatBuffers;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ECGSmartTrainer.Curves;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;
using MelraVex.DalvaLix.PneumoDetector;
using MelraVex.DalvaLix.StepCountAnalysis;

using Xamarin.Essentials;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using MelraVex.Common;
using Android.Media;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Keeps all state for a single session. _cts is created only in the constructor, and Stop
    /// cancels it through CancelSpeech; Start does not create a new one.
    /// </summary>
    public class TrainingController
    {
        /// <summary>
        /// Tag passed to the Android Log calls in this class.
        /// </summary>
        private const string TAG = "TrainingController";

        /// <summary> 
        /// Скорость, ниже которой не оповещается "Слишком высокий пульс". Шаг, /мин
        /// </summary>
        private const int LOW_RATE_LEVEL = 20;

        /// <summary>
        /// Counted in timer ticks rather than seconds. The timer fires every 1000 ms, so AutoSave
        /// runs on every tick where _durationCounter is a multiple of 30, which is roughly every 30
        /// seconds.
        /// </summary>
        private const int AUTO_SAVE_TIMEOUT = 30;

        /// <summary>
        /// Seconds of TrainingTime between repeated battery voice warnings when some level is at or
        /// below 25 percent.
        /// </summary>
        private const int LOW_BATTERY_TIMEOUT = 300;

        /// <summary>
        /// Shorter repeat interval, used instead of LOW_BATTERY_TIMEOUT when the phone or the
        /// device is at or below 10 percent.
        /// </summary>
        private const int VERY_LOW_BATTERY_TIMEOUT = 120;

        /// <summary>
        /// Supplies sample packets and connection events. It is also used for vibration whenever it
        /// implements IVibrationDevice.
        /// </summary>
        private ECGDevice _device;

        /// <summary>
        /// Channel to the UI. Every update (HR, steps, duration, decoded data, events, stop
        /// requests) is sent through SendMessage with a TrainingMessage code.
        /// </summary>
        private ITrainingMessenger _messenger;

        /// <summary>
        /// The inverse of the course IsOffline setting, fixed at construction. Every server post in
        /// this class checks it.
        /// </summary>
        private bool _useOnlineSync;
        /// <summary>
        /// True only when location permission is granted and the course enables location sending.
        /// Together with training type 0, it turns on location tracking and creates
        /// _geolocationData.
        /// </summary>
        private bool _sendGeolocation;

        /// <summary>
        /// The recording that is written to disk. The emulator case copies a base object, and a
        /// real device builds it from the device itself.
        /// </summary>
        private EDFObject _edfObject;

        private ECGAnalyzer _ecgAnalyzer;

        private StepAnalyzer _stepAnalyzer;

        private BreathAnalyzer _breathAnalyzer;

        /// <summary>
        /// Receives user events, SpO2 and other entered events, poses, lost-sample marks and
        /// connection or electrode episodes. Stop counts its user events and AutoSave serializes
        /// it.
        /// </summary>
        private EpisodesStorage _episodesStorage;

        /// <summary>
        /// Created only in Start, for training type 0 with geolocation on. GeolocationUpdated reads
        /// its Count without a null check, so location updates are expected only in that case.
        /// </summary>
        private GeolocationData _geolocationData;

        private TaskHelper _taskHelper;

        private Notificator _notificator;

        /// <summary>
        /// Battery levels in percent. They start at 100 so that no warning fires before the first
        /// real reading arrives.
        /// </summary>
        private int _lastPhoneBatteryLevel = 100;
        private int _lastDeviceBatteryLevel = 100;
        /// <summary>
        /// Starts equal to LOW_BATTERY_TIMEOUT. CheckBatteryLevel switches it between 300 and 120.
        /// </summary>
        private int _batteryMessageTimeout = 300;

        /// <summary>
        /// True only for the Charging state. Full, NotCharging and unknown states all count as not
        /// charging for the phone warnings.
        /// </summary>
        private bool PhoneIsCharging
        {
            get
            {
                return Battery.State == BatteryState.Charging;
            }
        }

        /// <summary>
        /// Taken from the course in Start and mutated in place for the whole session.
        /// </summary>
        private Training _training;
        private DateTime _dateStart;
        private DateTime _dateEnd;
        /// <summary>
        /// Added to the elapsed wall time in TrainingTime. Start sets it to 0 only for a Planned
        /// training; otherwise it keeps its default of 0.
        /// </summary>
        private int _startDuration;
        private System.Timers.Timer _durationTimer;
        private CourseSettings _courseSettings;
        /// <summary>
        /// TrainingTime, in seconds, of the last battery warning that left a level at or below 25
        /// percent. Null means no repeat is pending.
        /// </summary>
        private double? _lastBatteryMessageTime = null;

        /// <summary>
        /// Sequence number sent with heart-rate posts. Breath-rate and step-rate posts reuse its
        /// current value.
        /// </summary>
        private int _hrCounter;
        /// <summary>
        /// Sequence number sent with episode posts. Each sender advances it only after its own post
        /// completes.
        /// </summary>
        private int _episodeCounter;
        /// <summary>
        /// Counts timer ticks since Start. It drives the autosave period.
        /// </summary>
        private int _durationCounter;
        /// <summary>
        /// Channel count from GetECGChannelsCount. It sizes the upload buffer and the lead count in
        /// each uploaded package.
        /// </summary>
        private int _ecgChannelsCount;
        /// <summary>
        /// Read from the course in Start. It gates only CallDeviceVibrationHeigh; the other
        /// vibration calls ignore it.
        /// </summary>
        private bool _ecgDeviceVibration = true;

        /// <summary>
        /// Token passed to every text-to-speech call, so CancelSpeech can cut off queued speech.
        /// </summary>
        private CancellationTokenSource _cts;

        private DateTime? _startWalkingTime = null;
        private DateTime? _stopWalkingTime = null;

        /// <summary>
        /// One-shot flags that Start resets. They make the auto-stop and time-limit messages go out
        /// once per session.
        /// </summary>
        bool _autoStopSent = false;
        bool _timeLimitReachedSent = false;

        /// <summary>
        /// Session limit in seconds: the training Duration in minutes times 60, else the course
        /// TrainingDuration times 60. For example, Duration 30 gives 1800. Null means no limit
        /// check.
        /// </summary>
        private int? _secondsLimit = null;

        /// <summary>
        /// Built in Start with the training id and start time. AutoSave appends to it, and Stop
        /// calls Finish with the save result.
        /// </summary>
        private AutoSaver _autoSaver = null;

        /// <summary>
        /// Reads course settings once, decides online sync and geolocation, and prepares the EDF
        /// object and the timer. The timer is only configured here; Start is what starts it.
        /// </summary>
        public TrainingController(ECGDevice device, ITrainingMessenger messenger, EDFObject baseObject = null)
        {
            _device = device;
            _messenger = messenger;

            _courseSettings = Repository.GetCourseSettings();

            _useOnlineSync = !_courseSettings.IsOffline;

            _sendGeolocation = PermissionUtils.HasLocationPermissions(Android.App.Application.Context) && Course.SendLocationEnabled;

            _taskHelper = TaskHelper.Instance;

            _notificator = new Notificator();

            // The emulator replays a supplied base object. A real device defines the EDF layout
            // from its own channels.
            if (device is ECGEmulator)
                _edfObject = new EDFObject(baseObject);
            else
                _edfObject = new EDFObject(device);

            // System.Timers.Timer raises Elapsed on a thread-pool thread when no
            // SynchronizingObject is set, so DurationTimer_Elapsed runs apart from the device and
            // analyzer callbacks.
            _durationTimer = new System.Timers.Timer();
            _durationTimer.Interval = 1000;
            _durationTimer.Elapsed += new ElapsedEventHandler(DurationTimer_Elapsed);

            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Incremented before each package is built, so the first uploaded package carries ID 2.
        /// </summary>
        private int _ecgDataPackageID = 1;


        /// <summary>
        /// Seconds after a red episode during which heart-rate range and prediction alerts are
        /// suppressed.
        /// </summary>
        internal static readonly double RedStopTimeout = 60;

        /// <summary>
        /// Session time in seconds, based on the wall clock rather than on received samples, so it
        /// keeps advancing while the device is disconnected. For example, a session started 90.4 s
        /// ago with _startDuration 0 gives 90.4.
        /// </summary>
        private double TrainingTime
        {
            get
            {
                return _startDuration + (DateTime.Now - _dateStart).TotalSeconds;
            }
        }

        /// <summary>
        /// Set from outside when the manual 6-minute walk begins. DurationTimer_Elapsed measures 6
        /// minutes of wall time from this value.
        /// </summary>
        public DateTime? StartWalkingTime
        {
            get
            {
                return _startWalkingTime;
            }
            internal set
            {
                _startWalkingTime = value;

                // при старте ходьбы - просто вибро
                Vibration.Vibrate(duration: 200);
            }
        }


        /// <summary>
        /// метод для определения количества ЭКГ каналов
        /// </summary>
        /// <param name="ecgdevice">ECG устройство</param>
        /// <returns></returns>
        public static int GetECGChannelsCount(ECGDevice ecgdevice) {
            // An emulator reports its own channel count. Otherwise the current montage decides,
            // and a null device skips this branch.
            if (ecgdevice != null && ecgdevice is ECGEmulator)
            {
                return ecgdevice.GetECGChannelsCount();
            }

            // Maps each montage to its lead count. For example, PS8EX_12_Leads_Breath gives 12,
            // CR2_Waistcoat gives 2, and NoDevice or any unlisted montage gives 0.
            switch (Course.GetCurrentMontage())
            {
                case ECGMontages.NoDevice:
                    return 0;
                case ECGMontages.CR2_1_Lead:
                    return 1;
                case ECGMontages.CR2_Waistcoat:
                    return 2;
                case ECGMontages.CR2_2_Leads:
                    return 2;
                case ECGMontages.PS8EX_6_Leads:
                    return 6;
                case ECGMontages.PS8EX_12_Leads_Breath:
                    return 12;
                case ECGMontages.PS8EX_12_Leads:
                    return 12;
                case ECGMontages.Emulation:
                    return ecgdevice.GetECGChannelsCount();
                case ECGMontages.CR2_6_Leads:
                    return 6;
                default:
                    return 0;
            }
        }


        /// <summary>
        /// Only stored, with no side effects. The setter stays internal like StartWalkingTime's.
        /// </summary>
        public DateTime? StopWalkingTime
        {
            get
            {
                return _stopWalkingTime;
            }
            internal set
            {
                _stopWalkingTime = value;
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. When online sync is on, the begin post
        /// is awaited before the device handlers are attached, so packets that arrive during that
        /// await are not processed.
        /// </summary>
        public async void Start(string impedancesOnStart)
        {
            // The planned training is taken and then cleared in Course, so a second Start would
            // not get the same one again.
            _training = Course.TryGetPlannedTraining();
            Course.ResetPlannedTraining();
            Course.ActiveTraining = _training;

            // Battery.ChargeLevel is a fraction between 0 and 1. For example, 0.47 becomes 47
            // percent.
            _lastPhoneBatteryLevel = (int)(Battery.ChargeLevel * 100);

            _ecgChannelsCount = GetECGChannelsCount(_device);

            // Checks the training's own duration first, then the course default. If neither is
            // set, _secondsLimit stays null and the timer never checks a limit.
            if (_training.Duration != null)
                _secondsLimit = _training.Duration * 60;
            else if (_courseSettings.TrainingDuration != null)
                _secondsLimit = _courseSettings.TrainingDuration * 60;

            // Attached only with sync on. The handler picks up the server-side training id from
            // the begin response.
            if (_useOnlineSync)
                TaskHelper.Instance.OnOnlineResult += TaskHelper_OnOnlineResult;

            _ecgDeviceVibration = Course.IsVibrationEnabled();

            // A fresh storage for each Start, so episodes from an earlier run are not carried
            // over.
            _episodesStorage = new EpisodesStorage();

            // Analyzers are created only for a Planned training. Any other status leaves them
            // null here, and Start creates the step analyzer later if it is missing.
            if (_training.Status == TrainingStatus.Planned)
            {
                _startDuration = 0;

                // The analyzers locate their input channels by searching this curve list for curve
                // types.
                List<Curve> curves = _edfObject.GetBlankCurves();

                ECGMontages montage;

                if (_device is ECGEmulator)
                    montage = ECGMontages.Emulation;
                else
                    montage = Course.GetCurrentMontage();

                // The ECG analyzer is built only when the device reports ECG channels. Otherwise
                // heart rate, episodes and efficiency stay unavailable for the session.
                if (_device.GetECGChannelsCount() > 0)
                {
                    _ecgAnalyzer = new ECGAnalyzer(_episodesStorage,
                                                    montage,
                                                    _device.SamplingFrequency,
                                                    (byte)curves.FindIndex(curve => curve.Type == CurveType.Filtered_ECG_Curve),
                                                    _courseSettings.CalculateArrythmias == 1,
                                                    _courseSettings.CalculateST == 1,
                                                    _device.GetECGChannelsCount(),
                                                    curves);
                }
                else
                {
                    _ecgAnalyzer = null;
                }

                // The breath analyzer needs a Breath curve. The heart-beat index comes from the
                // Reo subtype curve, and the frequency comes from the breath curve itself.
                int breathIdx = curves.FindIndex(curve => curve.Type == CurveType.Breath);
                int heartBeatIdx = curves.FindIndex(curve => curve.SubType == CurveSubType.Reo);

                if (breathIdx >= 0)
                {
                    _breathAnalyzer = new BreathAnalyzer((byte)breathIdx, (byte)heartBeatIdx, curves[breathIdx].Frequency);
                }
                else
                    _breathAnalyzer = null;

                // Planned sessions always get a new step analyzer here. Other statuses get one
                // below, where it is created only if missing.
                _stepAnalyzer = new StepAnalyzer();

                // Marked Active and non-temporary before saving, so the status persists even if
                // the type conversion below is skipped.
                _training.Status = TrainingStatus.Active;
                _training.IsTemporary = false;

                // A changeset is built only when a type change is requested or when the training
                // is not of type 0.
                if (_training.TrainingTypeChange != Training.SessionTypeChange.NoChange ||
                    _training.TrainingType != 0)  // ordinary
                {
                    // Start is called before the type edits and Commit after them. Only a
                    // changeset whose Changes list is nonempty is stored and queued for the
                    // changelog worker.
                    ChangesetBuilder cs_builder = new ChangesetBuilder();
                    cs_builder.Start(_training);

                    switch (_training.TrainingTypeChange)
                    {
                        // Converting to a 6-minute walk fixes Duration at 6 minutes and uses the
                        // localized walk description.
                        case Training.SessionTypeChange.ConvertTo6MWT:
                            _training.TrainingType = (int)TrainingTypes.Walk6minTraining;
                            _training.Description = Android.App.Application.Context.GetText(Resource.String.typeSport6minWalk);
                            _training.Duration = 6;

                            Repository.SaveTraining(_training);
                            break;
                        // Converting back to ordinary takes the course default duration and clears
                        // the description.
                        case Training.SessionTypeChange.ConvertToOrdinary:
                            _training.TrainingType = (int)TrainingTypes.OrdinaryTraining;
                            _training.Description = "";
                            _training.Duration = _courseSettings.TrainingDuration;

                            Repository.SaveTraining(_training);
                            break;
                        default:
                            break;
                    }

                    // For type 1, both heart-rate limits are cleared. Lifted comparisons with a
                    // null bound are false, so the HR handler then raises no range or prediction
                    // alerts.
                    if (_training.TrainingType.GetValueOrDefault(0) == 1)  // simple 6mwt
                    {
                        _training.HeartRateMax = null;
                        _training.HeartRateMin = null;
                    }

                    Changeset cs = cs_builder.Commit(_training.TrainingId, _training.Guid, Course.APIKey);

                    if (cs.Changes.Count > 0)
                    {
                        Repository.SaveChangeset(cs);
                        ChangelogWorker.EnqueueWorker(cs.Id);
                    }
                }

                // Saved whatever the type handling did, so the Active status reaches the
                // repository.
                Repository.SaveTraining(_training); // Здесь сохраняем статус тренировки.
            }

            // Impedance text measured before the start is stored as a comment at time 0 of the
            // recording.
            if (!String.IsNullOrEmpty(impedancesOnStart))
                _edfObject.AddCommentPoint(0, impedancesOnStart);

            // Per-session flags and counters are reset here, before the timer starts ticking.
            _lastHRRangeEscapeTime = null;

            _durationCounter = 0;
            _autoStopSent = false;
            _timeLimitReachedSent = false;

            // _dateStart is local time and is the base for TrainingTime. The training record
            // stores the UTC form.
            _dateStart = DateTime.Now;
            _training.DateStart = _dateStart.ToUniversalTime();

            // The emulator flag is passed on, as it is to _edfObject.Save in Stop.
            _autoSaver = new AutoSaver(_edfObject, _training.Id, _dateStart, _device is ECGEmulator);

            // The timer starts before the device handlers are attached, so the first ticks can run
            // before any sample has arrived.
            _durationTimer.Start();

            if (_useOnlineSync)
                await _taskHelper.SendTrainingBeginAsync(_training);

            // Every handler attached here has a matching detach in Stop.
            BTStateReceiver.BluetoothDisabled += this.BTReceiver_BluetoothDisabled;

            _device.onDataParsed += this.Device_onDataParsed;
            _device.ConnectionCrashed += this.Device_ConnectionCrashed;
            _device.Reconnected += this.Device_Reconnected;
            _device.ReconnectTrialFailed += this.Device_ReconnectTrialFailed;
            _device.ReconnectStopped += this.Device_ReconnectStopped;
            _device.ElectrodeBreaked += this.Device_ElectrodeBreaked;

            // Covers trainings that were not in Planned status, where the block above created no
            // analyzers.
            if (_stepAnalyzer == null)
                _stepAnalyzer = new StepAnalyzer();

            // A HardShell device always gets the step handlers and a start at _dateStart.
            if (_device is HardShell)
            {
                _stepAnalyzer.StepRateCalculated += this.StepAnalyzer_StepRateCalculated;
                _stepAnalyzer.StepDetected += this.StepAnalyzer_StepDetected;
                _stepAnalyzer.PoseChanged += this.StepAnalyzer_PoseChanged;
                _stepAnalyzer.DoubleKickDetected += this.StepAnalyzer_DoubleKickDetected;

                _stepAnalyzer.Start(_dateStart);
            }

            // For the emulator, the step handlers are attached only when it can count steps, but
            // the analyzer is started either way, using the index of the HorizontalAccel curve.
            if (_device is ECGEmulator)
            {
                (_device as ECGEmulator).EmulationFinished += TrainingController_EmulationFinished;
                if (_device.CanCountSteps)
                {
                    _stepAnalyzer.StepRateCalculated += this.StepAnalyzer_StepRateCalculated;
                    _stepAnalyzer.StepDetected += this.StepAnalyzer_StepDetected;
                    _stepAnalyzer.DoubleKickDetected += this.StepAnalyzer_DoubleKickDetected;
                    _stepAnalyzer.PoseChanged += this.StepAnalyzer_PoseChanged;
                }
                _stepAnalyzer.Start(_dateStart, (byte)(_edfObject.GetBlankCurves().FindIndex(c => c.Type == CurveType.HorizontalAccel)));
            }

            if (_breathAnalyzer != null)
            {
                _breathAnalyzer.BRCalculated += this.BreathAnalyzer_BRCalculated;
                _breathAnalyzer.BreathEvent += this.BreathAnalyzer_BreathEvent;

                _breathAnalyzer.Start();
            }

            _notificator.NotificationFired += this.Notificator_NotificationFired;

            // -1 marks "no double kick yet". The throttle in StepAnalyzer_DoubleKickDetected tests
            // for a value above 0.
            previousDoubleKickTime = -1;

            _hrCounter = 0;
            _episodeCounter = 0;

            // The device pushes its charge level through this handler. The stored value starts
            // from the device's current BatteryCharge.
            BluetoothDataService.ResponseHandler.onBatteryChargeRecdMessage += ResponseHandler_onBatteryChargeRecdMessage;
            _lastDeviceBatteryLevel = _device.BatteryCharge;

            if (_ecgAnalyzer != null)
            {
                _ecgAnalyzer.HRCalculated += this.EcgAnalyzer_HRCalculatedDelegate;
                _ecgAnalyzer.EpisodeDetected += this.EcgAnalyzer_EpisodeDetected;
                _ecgAnalyzer.AnalysisComplete += this.EcgAnalyzer_AnalysisComplete;

                _ecgAnalyzer.Start();
            }

            // Location tracking runs only for training type 0. The same condition in Stop sends
            // the matching stop message.
            if (_training.TrainingType == 0 &&
                _sendGeolocation)
            {
                _messenger.SendMessage(TrainingMessage.START_LOCATION_TRACKING);

                _geolocationData = new GeolocationData();
            }

            // The first charge report is not awaited. After this, DurationTimer_Elapsed sends one
            // about every minute.
            if (_useOnlineSync)
                _taskHelper.SendChargeLevelDataAsync(_training, TrainingTime, _lastDeviceBatteryLevel, _lastPhoneBatteryLevel);
        }

        /// <summary>
        /// Turning Bluetooth off only produces a spoken warning. Recording and analyzer state are
        /// left as they are.
        /// </summary>
        void BTReceiver_BluetoothDisabled()
        {
            if (Course.IsSoundEnabled())
            {
                string s_localN = Android.App.Application.Context.GetText(Resource.String.BluetoothIsDisabled);
                NotifyWithAudioMessage(s_localN);
            }
        }

        void BreathAnalyzer_BreathEvent(double time, RDEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Acts only while the training has no server id (0). It reads the response body, takes
        /// tr_id from the JSON and writes that id into the queued changesets for this training's
        /// Guid. Once the id is set, later responses are ignored.
        /// </summary>
        private async void TaskHelper_OnOnlineResult(HttpResponseMessage response, string content)
        {
            if (_training.TrainingId == 0)
            {
                content = await response.Content.ReadAsStringAsync();
                var obj = JObject.Parse(content);

                if (obj.ContainsKey("tr_id"))
                {
                    _training.TrainingId = ( int)obj["tr_id"];

                    // обновить ид во всех изменениях этой сущности
                    Repository.InjectObjectIdToChangesets(_training.Guid, _training.TrainingId);
                }
            }
        }

        /// <summary>
        /// Добавляет в EDF  пользовательское событие.
        /// </summary>
        internal async void AddUserEvent()
        {
            // Marks the moment in the EDF with the comment "UserEvent" and stores a Moment episode
            // carrying the last heart rate. Double kicks also call it.
            _edfObject.AddCommentPoint(TrainingTime, "UserEvent");

            // Without an ECG analyzer, the episode value stays an empty string.
            string hr = "";
            if (_ecgAnalyzer != null)
                hr = _ecgAnalyzer.LastHR.ToString();

            ECGMomentTypeEnum episodeType = ECGMomentTypeEnum.UserEvent;
            ECGPointType pointType = ECGPointType.Moment;

            ECGEpisodeListItem item = new ECGEpisodeListItem
            {
                MomentType = episodeType,
                PointType = pointType,
                Time = TrainingTime,
                Value = hr
            };

            _episodesStorage.Add(item);

            if (_useOnlineSync)
                await _taskHelper.SendTrainingEpisodeAsync(_training, item.Time, item.EpisodeType, item.PointType, item.MomentType, _episodeCounter, item.Value);
            // Incremented after the awaited post, so the post carries the value from before the
            // increment.
            _episodeCounter++;
        }
        
        /// <summary>
        /// Writes an EDF comment of the form "EVT eventSpO2 value" and stores the value as a Moment
        /// episode. The double is formatted with the current culture, so 97.5 becomes "97,5" under
        /// ru-RU.
        /// </summary>
        internal async void EnterSpO2(double spo2Value)
        {
            _edfObject.AddCommentPoint(TrainingTime, String.Format("EVT {0} {1}", ECGMomentTypeEnum.eventSpO2, spo2Value));

            ECGMomentTypeEnum episodeType = ECGMomentTypeEnum.eventSpO2;
            ECGPointType pointType = ECGPointType.Moment;

            ECGEpisodeListItem item = new ECGEpisodeListItem
            {
                MomentType = episodeType,
                Value = spo2Value.ToString(),
                PointType = pointType,
                Time = TrainingTime
            };

            _episodesStorage.Add(item);

            if (_useOnlineSync)
                await _taskHelper.SendTrainingEpisodeAsync(_training, item.Time, item.EpisodeType, item.PointType, item.MomentType, _episodeCounter, item.Value.ToString());
            _episodeCounter++;
        }

        /// <summary>
        /// Works like EnterSpO2 for any moment type. The caller's string is stored unchanged as the
        /// episode value.
        /// </summary>
        internal async void EnterEvent(ECGMomentTypeEnum eventType, string value)
        {
            _edfObject.AddCommentPoint(TrainingTime, String.Format("EVT {0} {1}", eventType, value));

            ECGMomentTypeEnum episodeType = eventType;
            ECGPointType pointType = ECGPointType.Moment;

            ECGEpisodeListItem item = new ECGEpisodeListItem
            {
                MomentType = episodeType,
                Value = value,
                PointType = pointType,
                Time = TrainingTime
            };

            _episodesStorage.Add(item);

            if (_useOnlineSync)
                await _taskHelper.SendTrainingEpisodeAsync(_training, item.Time, item.EpisodeType, item.PointType, item.MomentType, _episodeCounter, item.Value.ToString());
            _episodeCounter++;
        }

        /// <summary>
        /// Обработка события расчета частоты дыхания
        /// </summary>
        /// <param name="hrTime">Время расчета</param>
        /// <param name="brValue">Частота дыхания</param>
        private async void BreathAnalyzer_BRCalculated(double hrTime, double brValue)
        {
            // Breath rate is only posted to the server. It reuses the current heart-rate counter
            // instead of keeping its own.
            if (_useOnlineSync)
                await _taskHelper.SendTrainingBFasync(_training, hrTime, brValue, _hrCounter);
        }

        /// <summary>
        /// TrainingTime, in seconds, of the last double kick that was accepted.
        /// </summary>
        double previousDoubleKickTime;
        /// <summary>
        /// Детектор 2-х шагов с ноги
        /// </summary>
        private async void StepAnalyzer_DoubleKickDetected()
        {
            // не чаще одного раза в 4 секунды
            if (previousDoubleKickTime > 0 &&
                TrainingTime - previousDoubleKickTime < 4)
            {
                // Double kicks are dropped if they come within 4 s of the last accepted one. For
                // example, after one accepted at 100.0 s, a kick at 103.5 s is ignored and one at
                // 104.2 s is accepted.
                return;
            }

            previousDoubleKickTime = TrainingTime;

            if (Course.IsSoundEnabled())
            {

                // Splits elapsed time for speech. For example, 125.7 s gives 2 minutes and 5
                // seconds.
                int TrainingTimeM = (int)(TrainingTime / 60);
                int TrainingTimeS = (int)(TrainingTime) - (TrainingTimeM * 60);

                // Without an ECG analyzer the heart rate is left empty.
                string heartRate = _ecgAnalyzer?.LastHR.ToString() ?? "";
                // The default phrase is English. It is replaced below when the current culture is
                // ru-RU.
                string doubleKickText = string.Format("{0} minutes {1} seconds", TrainingTimeM, TrainingTimeS);

                // Russian needs the word form chosen by number, so DeclensionHelper.Generate picks
                // one of three forms for beats, minutes and seconds. For example, 2 minutes uses
                // the second form and 5 seconds the third.
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "ru-RU")
                {
                    if (heartRate.Length > 0)
                        heartRate = heartRate + " " + DeclensionHelper.Generate(int.Parse(heartRate), "удар", "удара", "ударов");
                    doubleKickText = string.Format("{0} {1}, ", TrainingTimeM, DeclensionHelper.Generate(TrainingTimeM, "минута", "минуты", "минут")) +
                        string.Format("{0} {1}", TrainingTimeS, DeclensionHelper.Generate(TrainingTimeS, "секунда", "секунды", "секунд" ));
                }

                // The time phrase is inserted into the localized double-kick resource string.
                string doubleKickMessage = String.Format(AppResources.Get(Android.App.Application.Context, Resource.String.DoubleKickMessage), doubleKickText);


                // When a heart rate is known, it is spoken first, followed by the time message.
                // Both calls use the shared cancellation token.
                if (heartRate.Length > 0)
                    await TextToSpeech.SpeakAsync((String.Format(AppResources.Get(Android.App.Application.Context, Resource.String.HeartRate), heartRate) + ", " + doubleKickMessage + "."), _cts.Token);
                else
                    await TextToSpeech.SpeakAsync(doubleKickMessage, _cts.Token);
            }

            // Gives the wearer a light device vibration. The kick is then logged as a user event,
            // which is not awaited.
            if (_device is IVibrationDevice)
                (_device as IVibrationDevice).VibrationAlertLow();

            // добавим пользовательское событие
            AddUserEvent();        
        }

        /// <summary>
        /// Обработка смены позы
        /// </summary>
        /// <param name="args"></param>
        private async void StepAnalyzer_PoseChanged(PoseChangedEventArgs args)
        {
            // The pose change is stamped with the analyzer's own begin timestamp, not with
            // TrainingTime. That timestamp also replaces the episode time set in the initializer.
            _edfObject.AddCommentPoint(args.BeginTimestamp, String.Format("POSE {0}", args.Orientation));

            ECGMomentTypeEnum episodeType;
            if (args.Orientation == OrientationType.Horizontal)
                episodeType = ECGMomentTypeEnum.PoseHorizontal;
            else
                episodeType = ECGMomentTypeEnum.PoseVertical;

            ECGPointType pointType = ECGPointType.Moment;

            ECGEpisodeListItem item = new ECGEpisodeListItem
            {
                MomentType = episodeType,
                PointType = pointType,
                Time = TrainingTime
            };

            item.Time = args.BeginTimestamp;

            _episodesStorage.Add(item);

            if (_useOnlineSync)
                await _taskHelper.SendTrainingEpisodeAsync(_training, item.Time, item.EpisodeType, item.PointType, item.MomentType, _episodeCounter, null);
        }

        /// <summary>
        /// Only analysis passes shorter than 10 ms or of 500 ms and longer are recorded as "AT"
        /// comments. For example, 750 ms writes "AT 750" and 120 ms writes nothing.
        /// </summary>
        private void EcgAnalyzer_AnalysisComplete(uint time_ms)
        {
            if (time_ms < 10 || time_ms >= 500)
                _edfObject.AddCommentPoint(TrainingTime, $"AT {time_ms}");
        }

        /// <summary>
        /// Emulation completed
        /// </summary>
        private void TrainingController_EmulationFinished()
        {
            // The end of emulation goes through the notificator, which fires NotificationFired and
            // records it in the EDF.
            _notificator.ProcessEvent(TrainingTime, TrainingEvent.EMULATION_FINISHED);
        }

        /// <summary>
        /// The timer stops and the handlers are detached before anything is saved, so no further
        /// packets or analyzer events change the data being finalized. When it completes normally,
        /// it returns true.
        /// </summary>
        public async Task<bool> Stop()
        {
            _durationTimer.Stop();
            _dateEnd = DateTime.Now;

            _device.onDataParsed -= this.Device_onDataParsed;
            _device.ConnectionCrashed -= this.Device_ConnectionCrashed;
            _device.Reconnected -= this.Device_Reconnected;
            _device.ReconnectTrialFailed -= this.Device_ReconnectTrialFailed;
            _device.ReconnectStopped -= this.Device_ReconnectStopped;
            _device.ElectrodeBreaked -= this.Device_ElectrodeBreaked;

            BTStateReceiver.BluetoothDisabled -= this.BTReceiver_BluetoothDisabled;

            BluetoothDataService.ResponseHandler.onBatteryChargeRecdMessage -= ResponseHandler_onBatteryChargeRecdMessage;

            // Uses the same condition as Start, so the stop message is sent only if tracking was
            // started.
            if (_training.TrainingType == 0 &&
                _sendGeolocation)
            {
                _messenger.SendMessage(TrainingMessage.STOP_LOCATION_TRACKING);
            }

            // The analyzer is stopped before its handlers are detached.
            if (_ecgAnalyzer != null)
            { 
                _ecgAnalyzer.Stop();
                _ecgAnalyzer.HRCalculated -= this.EcgAnalyzer_HRCalculatedDelegate;
                _ecgAnalyzer.EpisodeDetected -= this.EcgAnalyzer_EpisodeDetected;
                _ecgAnalyzer.AnalysisComplete -= this.EcgAnalyzer_AnalysisComplete;
            }


            if (_breathAnalyzer != null)
            {
                _breathAnalyzer.BRCalculated -= this.BreathAnalyzer_BRCalculated;
                _breathAnalyzer.BreathEvent -= this.BreathAnalyzer_BreathEvent;

                _breathAnalyzer.Stop();
            }

            // The step handlers are detached only when the device can count steps.
            if (_device.CanCountSteps)
            {
                _stepAnalyzer.StepRateCalculated -= this.StepAnalyzer_StepRateCalculated;
                _stepAnalyzer.StepDetected -= this.StepAnalyzer_StepDetected;
                _stepAnalyzer.DoubleKickDetected -= this.StepAnalyzer_DoubleKickDetected;
                _stepAnalyzer.PoseChanged -= this.StepAnalyzer_PoseChanged;

                _stepAnalyzer.Stop();
            }

            _notificator.NotificationFired -= this.Notificator_NotificationFired;

            // Cuts off any queued speech so that alerts do not keep playing after the session
            // ends.
            CancelSpeech();

            // The end post reports the wall-clock duration. For example, from 10:00:00 to 10:20:30
            // it sends 1230 s.
            if (_useOnlineSync)
                await _taskHelper.SendTrainingEndAsync(_training, (_dateEnd - _dateStart).TotalSeconds);

            bool backToBase = false;
            // backToBase is true when there are more than three user events. For example, 4 user
            // events give true and 3 give false.
            if (_episodesStorage != null)
            {
                backToBase = _episodesStorage.CountUserEventEpisodes() > 3;
            }

            // The EDF is written here. An empty or null filename counts as a failed save for
            // AutoSaver.Finish below.
            string filename = _edfObject.Save(_training.CourseId, _training.TrainingId, _dateStart, _device is ECGEmulator, backToBase);

            // These fields are cleared before cs.Start, and the try block refills them after it,
            // so every refilled value is set after the builder's starting point.
            _training.Rhytmogram = null;
            _training.ECGEpisodes = null;
            _training.StepRates = null;
            _training.GeolocationPoints = null;
            _training.Filename = null;
            _training.Breath = null;
            _training.StepCount = null;
            _training.GeoDistance = null;
            _training.TrainingEfficiency = null;
            _training.DateStart = null;

            ChangesetBuilder cs = new ChangesetBuilder();

            // The builder is started only for online courses. The finally block commits under the
            // same condition.
            if (_courseSettings.IsOffline == false)
                cs.Start(_training);

            try
            {
                // DateStart was cleared above, so this test is true here and the start time is
                // always restored in UTC.
                if (_training.DateStart == null)
                    _training.DateStart = _dateStart.ToUniversalTime();
                _training.DateEnd = _dateEnd.ToUniversalTime();

                _training.Filename = filename;
                _training.Status = TrainingStatus.Completed;
                _training.UpdatedAt = DateTime.Now.ToUniversalTime();
                _training.SyncStatus = TrainingSyncStatus.NotSynced;

                // Must come after _dateEnd is set, because CalculateTrainingEfficiency measures up
                // to _dateEnd when it is not earlier than _dateStart.
                CalculateTrainingEfficiency();

                if (_ecgAnalyzer != null)
                    _training.Rhytmogram = _ecgAnalyzer.GetHR();

                if (_episodesStorage != null)
                {
                    // Episodes are closed at the current TrainingTime before they are serialized
                    // into the record.
                    _episodesStorage.CalcEpisodes(TrainingTime);
                    _training.ECGEpisodes = _episodesStorage.GetEpisodes();
                }

                if (_stepAnalyzer != null)
                {
                    _training.StepCount = _stepAnalyzer.StepsCount;
                    _training.StepRates = _stepAnalyzer.GetSerializedRates();
                }

                if (_breathAnalyzer != null)
                    _training.Breath = _breathAnalyzer.GetSerializedRates();

                if (_geolocationData != null)
                {
                    _training.GeolocationPoints = _geolocationData.Serialize();
                    _training.GeoDistance = CalculateDistance();
                }

                Repository.SaveTraining(_training);
            }
            finally
            {
                if (_courseSettings.IsOffline == false)
                    ChangelogWorker.EnqueueWorker(cs.Commit(_training.TrainingId, _training.Guid, Course.APIKey).Id);
            }

            // A single-session course is marked Finished as soon as its one session ends, with a
            // separate changeset for the course settings.
            if (_courseSettings.CourseType == CourseType.SingleSession)
            {
                ChangesetBuilder cs_1 = new ChangesetBuilder();
                cs_1.Start(_courseSettings);

                _courseSettings.Status = (int)CourseStatus.Finished;
                Repository.SaveCourseSettings(_courseSettings);

                ChangelogWorker.EnqueueWorker(cs_1.Commit(_courseSettings.Id, null, Course.APIKey).Id);
            }

            // AutoSaver learns whether the final EDF save produced a file.
            var success = filename != null && filename.Length > 0;
            _autoSaver.Finish(success);
            return true;
        }

        /// <summary>
        /// Computes the share of session time with heart rate inside [HeartRateMin, HeartRateMax].
        /// Example: samples at 10, 20, 30 and 40 s with HR in, in, out, in, and an interval of 50
        /// s, give in-zone time 20 + 10 = 30 over 50 − 10 = 40 s, which is 0.75.
        /// </summary>
        private void CalculateTrainingEfficiency()
        {
            double interval;
            // During Stop, the interval ends at _dateEnd. During autosave, _dateEnd is still
            // default (earlier than the start), so it ends at the current time.
            interval = ((_dateEnd >= _dateStart ? _dateEnd : DateTime.Now) - _dateStart).TotalSeconds;

            // The calculation needs over 1 s of session, an ECG analyzer and at least one limit.
            // If only one limit is set, every comparison with the null bound is false, so
            // timeInZone stays 0.
            if (interval > 1 && _ecgAnalyzer != null && (_training.HeartRateMax != null || _training.HeartRateMin != null))
            {
                var hrData = _ecgAnalyzer.HRData;

                try
                {
                    // The code treats timeValues and hrValues as parallel lists in seconds, on the
                    // same scale as interval.
                    if (_ecgAnalyzer.HRData.timeValues.Count > 0)
                    {
                        double timeInZone = 0;

                        double? curBeginTime = null;
                        double? curEndTime = null;

                        for (int i = 0; i < hrData.timeValues.Count; i++)
                        {
                            double hrValue = hrData.hrValues[i];
                            double timeValue = hrData.timeValues[i];

                            if (hrValue >= _training.HeartRateMin &&
                                hrValue <= _training.HeartRateMax)
                            {
                                // An in-zone sample opens a segment only if none is open. Later
                                // in-zone samples leave its start time unchanged.
                                if (curBeginTime == null)
                                {
                                    curBeginTime = timeValue;
                                    curEndTime = null;
                                }
                                continue;
                            }
                            else
                            {
                                // The first out-of-zone sample closes the open segment at its own
                                // time. If no segment is open, the end value is cleared again when
                                // the next segment opens.
                                if (curEndTime == null)
                                    curEndTime = timeValue;
                            }

                            if (curBeginTime != null && curEndTime != null)
                            {
                                timeInZone += (curEndTime - curBeginTime).Value;
                                curBeginTime = null;
                                curEndTime = null;
                            }
                        }

                        // The session is counted from the first heart-rate sample, not from the
                        // start of the session, so warm-up before the first beat does not lower
                        // the ratio.
                        double sessionTime = interval - hrData.timeValues.First();

                        // A segment still open after the last sample runs to the end of the
                        // interval.
                        if (curBeginTime != null && curEndTime == null)
                        {
                            timeInZone += interval - curBeginTime.Value;
                        }

                        _training.TrainingEfficiency = timeInZone / sessionTime;
                    }
                    else
                    {
                        _training.TrainingEfficiency = null;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(TAG, e.ToString());
                    _training.TrainingEfficiency = null;
                }
            }
            else
            {
                _training.TrainingEfficiency = null;
            }
        }

        /// <summary>
        /// Runs from the timer thread every 30 ticks. It appends new samples to the AutoSaver and
        /// writes the current statistics into the training record, so a crash loses at most about
        /// 30 s.
        /// </summary>
        private void AutoSave()
        {
            DateTime startTime = DateTime.Now;

            string str = "";

            // The sample position is time multiplied by rate. For example, 61.2 s at 250 Hz gives
            // sample 15300. A false result means the append failed, and it is reported after the
            // record is saved.
            var res = _autoSaver.Append((long)(_edfObject.LastSampleTime * _edfObject.SamplingRate));

            _training.DateStart = _dateStart.ToUniversalTime();
            _training.Filename = str;
            // Left null without an ECG analyzer. Stop also skips the rhythmogram in that case.
            _training.Rhytmogram = _ecgAnalyzer?.GetHR();

            if (_episodesStorage != null)
            {
                _episodesStorage.CalcEpisodes(TrainingTime);
                _training.ECGEpisodes = _episodesStorage.GetEpisodes();
            }

            if (_stepAnalyzer != null)
            {
                _training.StepCount = _stepAnalyzer.StepsCount;
                _training.StepRates = _stepAnalyzer.GetSerializedRates();
            }

            if (_breathAnalyzer != null)
                _training.Breath = _breathAnalyzer.GetSerializedRates();

            if (_geolocationData != null)
            {
                _training.GeolocationPoints = _geolocationData.Serialize();
                _training.GeoDistance = CalculateDistance();
            }

            // Called here while _dateEnd is not yet set, so the efficiency is measured up to the
            // current time.
            CalculateTrainingEfficiency();

            _training.UpdatedAt = DateTime.Now.ToUniversalTime();
            Repository.SaveTraining(_training);

            Android.Util.Log.Debug(TAG, $"AUTOSAVE duration {(DateTime.Now - startTime).TotalMilliseconds} мс");

            if (!res)
            {
                // A failed append tells the UI that storage space has run out. The record saved
                // above is kept.
                _messenger.SendMessage(TrainingMessage.STORAGE_SPACE_RAN_OUT);
            }
        }

        /// <summary>
        /// Running totals of lost samples, and of samples received on the first channel.
        /// </summary>
        uint lostCountTotal;
        int totalSamples;

        /// <summary>
        /// Each call carries one packet as data[channel][sample], plus the count of samples the
        /// device lost just before it. The packet goes to the analyzers first and then to the EDF,
        /// so _edfObject.LastSampleTime in the lost-sample block still refers to the end of the
        /// previous data.
        /// </summary>
        public void Device_onDataParsed(float[][] data, uint lostSamples, uint lastSampleBeforeBreak, uint firstSampleAfterBreak)
        {
            if (lostSamples > 0)
            {
                // The gap in seconds. For example, 500 lost samples at 250 Hz give a gap of 2.0 s.
                float lostTime = (float)lostSamples / _edfObject.SamplingRate;

                bool isLastReconnect = false;
                // If a reconnect happened within the last lostTime seconds, Device_Reconnected has
                // already told the analyzer to skip that gap. This check prevents it from being
                // skipped twice.
                if (_lastConnectionRestoreTime != null)
                    isLastReconnect = _lastConnectionRestoreTime > (DateTime.Now - TimeSpan.FromSeconds(lostTime));

                if (_ecgAnalyzer != null && !isLastReconnect)
                    _ecgAnalyzer.Skip((int)lostSamples);

                lostCountTotal += lostSamples;
                // Marks the break at the end of the previous data, together with the device sample
                // indices on both sides of the gap.
                _edfObject.AddBreakPoint(_edfObject.LastSampleTime, lostTime, lastSampleBeforeBreak, firstSampleAfterBreak);

                ECGPointType pointType = ECGPointType.Moment;

                ECGEpisodeListItem item = new ECGEpisodeListItem
                {
                    MomentType = ECGMomentTypeEnum.LostSamples,
                    NonECGEpisodeType = NonECGEpisodeEnum.None,
                    PointType = pointType,
                    Time = _edfObject.LastSampleTime,
                    Value = lostTime.ToString(CultureInfo.InvariantCulture.NumberFormat)
                };

                _episodesStorage.Add(item);
            }

            if (_ecgAnalyzer != null)
                _ecgAnalyzer.Device_onDataParsed(data);

            // The step analyzer receives data only from devices that can count steps.
            if (_device.CanCountSteps)
            {
                _stepAnalyzer.Device_onDataParsed(data);
            }

            if (_breathAnalyzer != null)
                _breathAnalyzer.Device_onDataParsed(data);

            _edfObject.Device_onDataParsed(data);

            totalSamples += data[0].Length;

            // The whole packet is serialized to JSON for the UI on every call.
            var serializedValues = JsonConvert.SerializeObject(data);
            _messenger.SendMessage(TrainingMessage.DATA_DECODED, -1, -1, serializedValues);

            // Uploading is attempted only while the network is connected. Packets received during
            // an outage are not passed to the upload buffer.
            if (_useOnlineSync && WebHelper.IsNetworkConnected())
                UploadECGData(data);
        }

        /// <summary>
        /// Filters noisy fixes before storing one point per call, keyed by whole seconds of
        /// TrainingTime. Android reports accuracy in meters and speed in meters per second.
        /// </summary>
        public void GeolocationUpdated(Android.Locations.Location location)
        {
            Android.Util.Log.Debug(TAG, location.ToString());

            // ignore wrong values

            if (location.HasAccuracy && location.Accuracy > 30)
                return;

            // Speeds above 4 m/s, about 14.4 km/h, are dropped as implausible for walking.
            if (location.HasSpeed && location.Speed > 4)
                return;

            if (_geolocationData.Count > 0)
            {
                var item_0 = _geolocationData.GetLastItem();


                // A fix within 1e-9 degrees of the last stored point in both coordinates is
                // treated as the same position and not stored again.
                bool nearPoint = Math.Abs(item_0.Latitude - location.Latitude) < 0.000000001f &&
                                 Math.Abs(item_0.Longitude - location.Longitude) < 0.000000001f;

                if (nearPoint)
                    return;

                // All three conditions must hold: a jump of more than 5% in altitude, a change of
                // more than 50% in accuracy, and near-zero speed. For example, a last point at 100
                // m and accuracy 10, followed by 110 m, accuracy 20 and speed 0, is dropped.
                bool diffPoint = Math.Abs((item_0.Altitude - location.Altitude) / item_0.Altitude) > 0.05f &&
                                 Math.Abs((item_0.Accuracy - location.Accuracy) / item_0.Accuracy) > 0.5 &&
                                 location.Speed < 0.01f;

                if (diffPoint)
                    return;
            }

            GeolocationItem item = new GeolocationItem
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Altitude = location.Altitude,
                Accuracy = location.Accuracy,
                Speed = location.Speed
            };

            _geolocationData.Add((int)TrainingTime, item);

            // The geolocation post is not awaited. Its result and any errors are not observed
            // here.
            if (_useOnlineSync)
                _taskHelper.SendTrainingGeoAsync(_training, TrainingTime, location.Latitude, location.Longitude, location.Altitude);
        }

        /// <summary>
        /// Returns the path length in whole meters, summed from Location.DistanceTo between
        /// consecutive stored points. For example, legs of 40.2 m and 35.6 m give 75. With no data
        /// or fewer than two points it returns 0.
        /// </summary>
        private int CalculateDistance()
        {
            if (_geolocationData == null)
                return 0;

            double distance = 0.0;

            var tmp = _geolocationData.GetAll();

            if (tmp.Count() > 1)
            {
                List<Android.Locations.Location> points = new List<Android.Locations.Location>();

                foreach (GeolocationItem l in tmp)
                {

                    Android.Locations.Location loc = new Android.Locations.Location("gps")
                    {
                        Latitude = l.Latitude,
                        Longitude = l.Longitude,
                        Altitude = l.Altitude,
                        Accuracy = (float)l.Accuracy
                    };

                    points.Add(loc);
                }


                for (int ix = 0; ix < points.Count() - 1; ix++)
                {
                    distance = distance + points[ix].DistanceTo(points[ix + 1]);
                }

            }

            return (int)distance;
        }

        /// <summary>
        /// Per-channel accumulation of samples waiting to be uploaded. It is null between packages.
        /// </summary>
        private float[][] _ecgDataBuf;
        // количество ЭКГ отсчетов на канал для одного пакета
        private const int ECG_DATA_MAX_LENGTH = 250;

        /// <summary>
        /// Set when the first packet is buffered and again at each package build.
        /// </summary>
        private DateTime? _lastECGUploadTime = null;

        /// <summary>
        /// Only the first _ecgChannelsCount arrays of each packet are buffered, so non-ECG channels
        /// are not uploaded. Example: with 100-sample packets, channel 0 holds 300 samples after
        /// the third packet, and all 300 go out in one package.
        /// </summary>
        private async void UploadECGData(float[][] data)
        {
            if (_lastECGUploadTime == null)
                _lastECGUploadTime = DateTime.Now; 

            if (_ecgDataBuf == null)
                _ecgDataBuf = new float[_ecgChannelsCount][];

            for (int i = 0; i < _ecgDataBuf.Length; i++)
            {
                // Each channel is copied before buffering, so the buffer holds its own arrays
                // separate from the packet.
                float[] temp = data[i].Select(a => a).ToArray();

                if (_ecgDataBuf[i] == null)
                    _ecgDataBuf[i] = temp;
                else
                    _ecgDataBuf[i] = _ecgDataBuf[i].Concat(temp).ToArray();
            }

            if (_ecgDataBuf.Length > 0 &&
                _ecgDataBuf[0] != null &&
                _ecgDataBuf[0].Length >= ECG_DATA_MAX_LENGTH)
            {
                _lastECGUploadTime = DateTime.Now;

                FlatBufferBuilder builder = new FlatBufferBuilder(/*initialSize*/1024);

                // The session is identified by the server id once it is known, and by the local
                // Guid until then.
                StringOffset so = builder.CreateString(_training.TrainingId == 0 ? _training.Guid : _training.TrainingId.ToString());

                // количество всех отсчетов
                int readingcount = 0;

                // ЭКГ
                Offset<ECGDataArray>[] ecgdata = new Offset<ECGDataArray>[_ecgChannelsCount];
                // FlatBuffers does not allow building nested objects while a table is open. Each
                // channel vector and its ECGDataArray table are therefore finished before the
                // package table starts.
                for (int i = 0; i < _ecgChannelsCount; i++)
                {
                    var ecgArray = ECGDataArray.CreateEcgdataVector(builder, _ecgDataBuf[i]);

                    ECGDataArray.StartECGDataArray(builder);
                    ECGDataArray.AddEcgdata(builder, ecgArray);
                    Offset<ECGDataArray> offset1 = ECGDataArray.EndECGDataArray(builder);
                    ecgdata[i] = offset1;

                    // readingcount totals the samples across all channels. For example, 2 channels
                    // of 300 samples give 600.
                    readingcount = readingcount + _ecgDataBuf[i].Length;
                }


                // Array.Clear on the outer array sets every channel slot to null, so the next call
                // starts new arrays.
                for (int i = 0; i < _ecgDataBuf.Length; i++)
                {
                    Array.Clear(_ecgDataBuf[i], 0, _ecgDataBuf[i].Length);
                }
                Array.Clear(_ecgDataBuf, 0, _ecgDataBuf.Length);

                _ecgDataPackageID++;

                var ecgData = ECGDataPackage.CreateEcgdataVector(builder, ecgdata);
                ECGDataPackage.StartECGDataPackage(builder);
                ECGDataPackage.AddId(builder, _ecgDataPackageID);
                ECGDataPackage.AddSessionguid(builder, so);
                ECGDataPackage.AddEcgdata(builder, ecgData);
                // The sampling frequency is written as the bitrate field, narrowed to ushort.
                ECGDataPackage.AddBitrate(builder, (ushort)_device.SamplingFrequency);
                ECGDataPackage.AddLeadscount(builder, _ecgChannelsCount);
                ECGDataPackage.AddReadingscount(builder, readingcount);
                // The timestamp is the TrainingTime when the package is built, which is near the
                // end of the buffered data.
                ECGDataPackage.AddTimestamp(builder, TrainingTime);

                Offset<ECGDataPackage> offset = ECGDataPackage.EndECGDataPackage(builder);

                // Finishing the buffer closes the root table. SizedByteArray then returns only the
                // used bytes.
                ECGDataPackage.FinishECGDataPackageBuffer(builder, offset);

                byte[] bytes = builder.SizedByteArray();

                await _taskHelper.SendTrainingECGDataAsunc(bytes);
            }

        }

        /// <summary>
        /// Read by Device_onDataParsed to decide whether a lost-sample gap was already skipped on
        /// reconnect.
        /// </summary>
        DateTime? _lastConnectionRestoreTime = null;

        // Соединение восстановлено
        async void Device_Reconnected(double break_duration)
        {
            // The reconnect is marked in the EDF and in the episodes. The analyzer skips
            // break_duration × SamplingRate samples; for example, 3.2 s at 250 Hz skips 800.
            Android.Util.Log.Debug(TAG, "Reconnected");
            _lastConnectionRestoreTime = DateTime.Now;

            _edfObject.AddBreakPoint(TrainingTime, break_duration);

            if (_ecgAnalyzer != null)
                _ecgAnalyzer.Skip((int)(break_duration * _edfObject.SamplingRate));

            _notificator.ProcessEvent(TrainingTime, TrainingEvent.DEVICE_RECONNECTED);

            // The post is awaited before the episode is stored. The stored time is read after the
            // await, so it can be slightly later than the break point.
            if (_useOnlineSync)
                await _taskHelper.SendTrainingRCasync(_training, TrainingTime);

            ECGPointType pointType = ECGPointType.Moment;

            ECGEpisodeListItem item = new ECGEpisodeListItem
            {
                MomentType = ECGMomentTypeEnum.None,
                NonECGEpisodeType = NonECGEpisodeEnum.reconnected,
                PointType = pointType,
                Time = TrainingTime
            };

            _episodesStorage.Add(item);

            // The spoken confirmation also goes through the shared speech token.
            if (Course.IsSoundEnabled())
            {
                string s_localN = Android.App.Application.Context.GetText(Resource.String.ConnectionRestored);
                NotifyWithAudioMessage(s_localN);
            }

        }

        /// <summary>
        /// A lost connection is notified and spoken, posted to the server and stored as a break
        /// episode. The episode is added after the post completes.
        /// </summary>
        async void Device_ConnectionCrashed()
        {
            Android.Util.Log.Debug(TAG, "ConnectionCrashed event fired");

            _notificator.ProcessEvent(TrainingTime, TrainingEvent.DEVICE_DISCONNECTED);

            if (Course.IsSoundEnabled())
            {
                string s_localN = Android.App.Application.Context.GetText(Resource.String.ConnectionIsLost);
                NotifyWithAudioMessage(s_localN);
            }

            if (_useOnlineSync)
                await _taskHelper.SendTrainingBRasync(_training, TrainingTime);


            ECGPointType pointType = ECGPointType.Moment;

            ECGEpisodeListItem item = new ECGEpisodeListItem
            {
                MomentType = ECGMomentTypeEnum.None,
                NonECGEpisodeType = NonECGEpisodeEnum.@break,
                PointType = pointType,
                Time = TrainingTime
            };

            _episodesStorage.Add(item);
        }

        /// <summary>
        /// Time of the most recent failed reconnect attempt.
        /// </summary>
        DateTime? _lastDisconnectionTime;
        const int voiceNotificationDisconnectionMs = 10000;

        /// <summary>
        /// The connection-lost message is spoken again after every failed reconnect attempt. No
        /// throttle applies here.
        /// </summary>
        void Device_ReconnectTrialFailed()
        {
            _notificator.ProcessEvent(TrainingTime, TrainingEvent.RECONNECT_TRIAL_FAILED);
            _lastDisconnectionTime = DateTime.Now;
            if (Course.IsSoundEnabled())
            {
                string s_localN = Android.App.Application.Context.GetText(Resource.String.ConnectionIsLost);
                NotifyWithAudioMessage(s_localN);
            }
        }

        /// <summary>
        /// Only passed on to the notificator. Nothing is spoken and no episode is stored.
        /// </summary>
        void Device_ReconnectStopped()
        {
            _notificator.ProcessEvent(TrainingTime, TrainingEvent.RECONNECT_STOPPED);
        }

        /// <summary>
        /// Electrodes outside the current montage are ignored. A true state opens an ElectrodeBreak
        /// episode and a false state closes it, and the full JSON state is passed to the
        /// notificator with either event.
        /// </summary>
        void Device_ElectrodeBreaked(ECGElectrode electrode, bool state, string fullStateJSON)
        {
            if (!Course.GetMontageEnabledElectodes().Contains(electrode))
                return;

            ECGPointType pointType = (state == true) ? ECGPointType.Start : ECGPointType.End;

            ECGEpisodeListItem item = new ECGEpisodeListItem
            {
                MomentType = ECGMomentTypeEnum.None,
                NonECGEpisodeType = NonECGEpisodeEnum.ElectrodeBreak,
                PointType = pointType,
                Time = TrainingTime,
                Value = electrode.ToString()
            };

            _episodesStorage.Add(item);

            if (state == true)
                _notificator.ProcessEvent(TrainingTime, TrainingEvent.ELECTRODE_BREAK, fullStateJSON);
            else
                _notificator.ProcessEvent(TrainingTime, TrainingEvent.ELECTRODE_BREAK_RESOLVED, fullStateJSON);
        }

        /// <summary>
        /// Returns an empty string when there is no ECG analyzer. Otherwise timeOffset is passed
        /// straight to the analyzer.
        /// </summary>
        public string GetHRData(int timeOffset = 0)
        {
            if (_ecgAnalyzer != null)
            {
                return (_ecgAnalyzer.GetHR(timeOffset));
            }
            return "";
        }

        /// <summary>
        /// Returns 0 when no step analyzer exists.
        /// </summary>
        public int GetStepsNumber()
        {
            if (_stepAnalyzer != null)
            {
                return (_stepAnalyzer.StepsCount);
            }
            return 0;
        }

        /// <summary>
        /// Shared by the too-high and too-low alerts. For example, a low alert 3 s after a high
        /// alert stays silent.
        /// </summary>
        DateTime? _lastRateNotificationTime;
        const double VOICE_NOTIFICATION_THROTTLE_MS = 5000;

        /// <summary>
        /// Speaks only with sound enabled and only when more than 5 s have passed since the last
        /// range alert of either kind.
        /// </summary>
        private void VoiceNotificationRateTooHigh()
        {
            if (Course.IsSoundEnabled())
            {
                if (_lastRateNotificationTime == null
                    || (DateTime.Now - _lastRateNotificationTime.Value).TotalMilliseconds > VOICE_NOTIFICATION_THROTTLE_MS)
                {
                    string s_localN = Android.App.Application.Context.GetText(Resource.String.heartRateHigh);
                    NotifyWithAudioMessage(s_localN);

                    _lastRateNotificationTime = DateTime.Now;
                }
            }
        }

        private void VoiceNotificationRateTooLow()
        {
            if (Course.IsSoundEnabled())
            {
                if (_lastRateNotificationTime == null
                    || (DateTime.Now - _lastRateNotificationTime.Value).TotalMilliseconds > VOICE_NOTIFICATION_THROTTLE_MS)
                {
                    string s_localN = Android.App.Application.Context.GetText(Resource.String.heartRateLow);
                    NotifyWithAudioMessage(s_localN);

                    _lastRateNotificationTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Separate timer for prediction alerts. Range alerts still block prediction alerts through
        /// _lastRateNotificationTime.
        /// </summary>
        DateTime? _lastRateNotificationTimeForPredicted;
        const double VOICE_NOTIFICATION_PREDICTED_THROTTLE_MS = 5000;

        /// <summary>
        /// Prediction alerts need 5 s since the last range alert and 5 s since the last prediction
        /// alert. Because they do not update _lastRateNotificationTime, they never mute a following
        /// range alert.
        /// </summary>
        private void VoiceNotificationRateMovesUp()
        {
            if (Course.IsSoundEnabled())
            {
                if (_lastRateNotificationTime == null
                    || (DateTime.Now - _lastRateNotificationTime.Value).TotalMilliseconds > VOICE_NOTIFICATION_THROTTLE_MS)
                {
                    if (_lastRateNotificationTimeForPredicted == null
                        || (DateTime.Now - _lastRateNotificationTimeForPredicted.Value).TotalMilliseconds > VOICE_NOTIFICATION_PREDICTED_THROTTLE_MS)
                    {
                        string s_localN = Android.App.Application.Context.GetText(Resource.String.heartRateMovesUp);
                        NotifyWithAudioMessage(s_localN);

                        _lastRateNotificationTimeForPredicted = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Same throttling as VoiceNotificationRateMovesUp, for a forecast below the lower limit.
        /// </summary>
        private void VoiceNotificationRateMovesDown()
        {
            if (Course.IsSoundEnabled())
            {
                if (_lastRateNotificationTime == null
                    || (DateTime.Now - _lastRateNotificationTime.Value).TotalMilliseconds > VOICE_NOTIFICATION_THROTTLE_MS)
                {
                    if (_lastRateNotificationTimeForPredicted == null
                        || (DateTime.Now - _lastRateNotificationTimeForPredicted.Value).TotalMilliseconds > VOICE_NOTIFICATION_PREDICTED_THROTTLE_MS)
                    {
                        string s_localN = Android.App.Application.Context.GetText(Resource.String.heartRateMovesDown);
                        NotifyWithAudioMessage(s_localN);

                        _lastRateNotificationTimeForPredicted = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Обработка события расчета частоты сердечных сокращений
        /// </summary>
        /// <param name="timeValue">Время расчета</param>
        /// <param name="hrValue">Число сердечных сокращений в минуту</param>
        private async void EcgAnalyzer_HRCalculatedDelegate(double timeValue, double hrValue)
        {
            // The rate is rounded to whole beats. For example, 71.6 becomes 72, and that value is
            // used for the UI, the limits and the server.
            int hr = (int)Math.Round(hrValue);

            _messenger.SendMessage(TrainingMessage.CALC_HR, hr);
            
            bool disableHrLimits = false;
            // Range alerts are muted for RedStopTimeout (60 s) after a red episode.
            if (_lastRedEventDateTime != null)
            {
                if ((DateTime.Now - _lastRedEventDateTime.Value).TotalSeconds < RedStopTimeout)
                    disableHrLimits = true;
            }

            // The flag is set once by the 6-minute walk timer and never cleared, so limits stay
            // muted for the rest of the instance's life.
            if (_stopWalkingVibratedOnce)
                disableHrLimits = true;

            if (!disableHrLimits) // при 6минутке не пищим насчет высокого пульса
            {
                // вышли за нижн. границу при 6ти и обычной
                if (hr < _training.HeartRateMin)
                {
                    // With a null HeartRateMin, the lifted comparison is false and control moves
                    // on to the upper-limit check.
                    _notificator.ProcessEvent(TrainingTime, TrainingEvent.HR_TOO_LOW);

                    VoiceNotificationRateTooLow();
                }
                // вышли за верхн. границу при 6ти и обычной
                else if (hr > _training.HeartRateMax)
                {
                    // при шаге меньше LOW_RATE_LEVEL - только вибрация, иначе голосовое оповещение
                    if (_device.CanCountSteps == true && _stepAnalyzer.StepsRate < LOW_RATE_LEVEL)
                    {
                        // Below 20 steps per minute, a high rate counts as high load. The wearer
                        // then gets a throttled device vibration instead of a voice alert.
                        CallDeviceVibrationHeigh();
                        _notificator.ProcessEvent(TrainingTime, TrainingEvent.HIGH_LOAD);
                    }
                    else
                    {
                        _notificator.ProcessEvent(TrainingTime, TrainingEvent.HR_TOO_HIGH);

                        VoiceNotificationRateTooHigh();
                    }
                }
                //если УЖЕ не в 6минутке
                else if (_training.HeartRateMin != null && _training.HeartRateMax != null)
                {
                    // Reached only when HR is inside both limits. A prediction of 0 or below is
                    // treated as "no forecast" and ignored.
                    double predictionValue = _ecgAnalyzer.GetPrediction();

                    if (predictionValue > 0)
                    {
                        //если идем вверх и прогноз вышел за верх.границу
                        if (predictionValue > _training.HeartRateMax)
                        {
                            VoiceNotificationRateMovesUp();
                        }
                        //если идем вниз и прогноз вышел за ниж.границу
                        else if (predictionValue < _training.HeartRateMin)
                        {
                            VoiceNotificationRateMovesDown();
                        }

                    }
                }
            }
            
            // The rounded value is posted with the current counter, which is advanced after the
            // post.
            if (_useOnlineSync)
                await _taskHelper.SendTrainingHRAsync(_training, timeValue, hr, _hrCounter);
            _hrCounter++;
        }

        /// <summary>
        /// For Moment points, only FrequentExtrasystole counts as red. For other point types, the
        /// episode types listed below are red.
        /// </summary>
        private bool IsRedEvent(ECGEpisodeListItem episodeArgs)
        {

            if (episodeArgs.PointType == ECGPointType.Moment)
            {
                return episodeArgs.MomentType == ECGMomentTypeEnum.FrequentExtrasystole;
            }
            else {

                switch (episodeArgs.EpisodeType)
                {
                    case ECGEpisodeTypeEnum.fibrillation:
                    case ECGEpisodeTypeEnum.bradycardia:
                    case ECGEpisodeTypeEnum.tachycardia:
                    case ECGEpisodeTypeEnum.extrasystole:
                    case ECGEpisodeTypeEnum.second_degree_av_block:
                    case ECGEpisodeTypeEnum.supraventricular_complexes:
                    case ECGEpisodeTypeEnum.idioventricular_complexes:
                    case ECGEpisodeTypeEnum.ST_D_ischemia:
                    case ECGEpisodeTypeEnum.ST_electrode_elevete:
                    case ECGEpisodeTypeEnum.ST_U_ischemia:
                    case ECGEpisodeTypeEnum.ST_electrode_depression:
                    case ECGEpisodeTypeEnum.third_degree_av_block:
                    case ECGEpisodeTypeEnum.repeat_supraventricular_complexes:
                    case ECGEpisodeTypeEnum.repeat_supraventricular_complexes_pairs:
                    case ECGEpisodeTypeEnum.missing_heart_beat:
                    case ECGEpisodeTypeEnum.flutter:
                    case ECGEpisodeTypeEnum.pauses:

                        return true;  //это красные события

                    default:
                        return false;
                }

            }


        }

        /// <summary>
        /// Local time of the last red episode. The HR handler uses it to mute alerts for
        /// RedStopTimeout seconds.
        /// </summary>
        private DateTime? _lastRedEventDateTime = null;

        /// <summary>
        /// Single extrasystole episodes and FrequentExtrasystole moments return before any alert,
        /// EDF mark or post. Red handling (notification, throttled high vibration, voice) runs only
        /// for online courses, while the EDF point and the post run for all remaining episodes.
        /// </summary>
        private async void EcgAnalyzer_EpisodeDetected(ECGEpisodeListItem episodeArgs)
        {
            // Taken on entry, so the notification and the EDF point share one time. The server
            // post uses the episode's own Time instead.
            double time = TrainingTime;

            if (episodeArgs.EpisodeType == ECGEpisodeTypeEnum.extrasystole
                || episodeArgs.MomentType == ECGMomentTypeEnum.FrequentExtrasystole)
                return;

            if (_courseSettings.IsOffline == false)
            {
                if (IsRedEvent(episodeArgs))
                {
                    _lastRedEventDateTime = DateTime.Now;
                    _notificator.ProcessEvent(time, TrainingEvent.EPISODE_DETECTED, EventsLocalization.Localization[episodeArgs.EpisodeType.ToString()]);
                    CallDeviceVibrationHeigh();

                    if (Course.IsSoundEnabled())
                    {
                        string s1_localN = Android.App.Application.Context.GetText(Resource.String.HeartbeatDetected);
                        NotifyWithAudioMessage(s1_localN);
                    }

                }
            }

            _edfObject.AddEpisodePoint(episodeArgs, time);

            if (_useOnlineSync)
                await _taskHelper.SendTrainingEpisodeAsync(_training, episodeArgs.Time, episodeArgs.EpisodeType, episodeArgs.PointType, episodeArgs.MomentType, _episodeCounter, null);
            _episodeCounter++;

        }

        /// <summary>
        /// Событие шаг детектед
        /// </summary>
        /// <param name="stepCount"></param>
        private void StepAnalyzer_StepDetected(int stepCount)
        {
            // Forwards the analyzer's running step count to the UI.
            _messenger.SendMessage(TrainingMessage.STEP_COUNT, stepCount);
        }

        /// <summary>
        /// Обработка события расчета частоты шагов. Передает результат на сервер.
        /// </summary>
        /// <param name="stepRate">Частота шагов (в минуту)</param>
        private async void StepAnalyzer_StepRateCalculated(int stepRate)
        {
            // The step rate is posted with the heart-rate counter's current value before it goes
            // to the UI.
            if (_useOnlineSync)
                await _taskHelper.SendTrainingSRasync(_training, TrainingTime, stepRate, _hrCounter);

            _messenger.SendMessage(TrainingMessage.STEP_RATE, stepRate);
        }


        /// <summary>
        /// Throttles the "you can stop" voice message to at most once per 60 s.
        /// </summary>
        DateTime? _lastVoiceYouCanStopTime = null;

        /// <summary>
        /// Set once when 6 minutes of manual walking have passed. It also mutes heart-rate limit
        /// alerts from then on.
        /// </summary>
        bool _stopWalkingVibratedOnce = false;
        private DateTime? _lastHRRangeEscapeTime;
        /// <summary>
        /// Throttles CallDeviceVibrationHeigh to one call per 10 s.
        /// </summary>
        private DateTime? _lastVibrationTime = null;
        const int DEVICE_HIGH_VIBRATION_DELAY_MS = 10000;

        /// <summary>
        /// Обработка событий таймера длительности тренировки
        /// </summary>
        private async void DurationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The once-a-minute work runs on ticks where the truncated TrainingTime is a multiple
            // of 60. For example, a tick at 120.4 s passes and one at 121.0 s does not.
            if ((int)TrainingTime % 60 == 0)
            {
                _lastPhoneBatteryLevel = (int)(Battery.ChargeLevel * 100);

                // The minute check speaks only when no battery repeat is pending. Pending repeats
                // are handled below.
                if (_lastBatteryMessageTime == null)
                {
                    CheckBatteryLevel();
                }

                if (_useOnlineSync)
                    _taskHelper.SendChargeLevelDataAsync(_training, TrainingTime, _lastDeviceBatteryLevel, _lastPhoneBatteryLevel);
            }

            if (_lastBatteryMessageTime != null)
            {
                // Repeats once the timeout has passed. For example, a message at 400 s with a 300
                // s timeout repeats on the first tick at 700 s or later.
                if ((int)TrainingTime - _batteryMessageTimeout >= _lastBatteryMessageTime)
                    CheckBatteryLevel();

                // при появлении заряда в устройстве, начать отсчет появления уведомления
                if (PhoneIsCharging && _lastDeviceBatteryLevel >= 25)
                    _lastBatteryMessageTime = (int)TrainingTime - _batteryMessageTimeout;
            }

            // The limit is sent in minutes, or -1 when neither the training nor the course defines
            // one.
            int duration_local = _training == null ? _courseSettings.TrainingDuration ?? -1 : _training.Duration ?? -1;

            // The UI receives the elapsed seconds together with the limit in minutes.
            _messenger.SendMessage(TrainingMessage.TRAINING_DURATION, (int)TrainingTime, duration_local);
            _durationCounter++;

            if (!_stopWalkingVibratedOnce)
            {
                if (StartWalkingTime != null)
                {
                    // Measured in wall time from StartWalkingTime, not in TrainingTime. Voice,
                    // device vibration, a 1 s phone vibration and the STOP_WALKING_6MWT message
                    // happen once, guarded by the flag.
                    if ((DateTime.Now - StartWalkingTime.Value).TotalMinutes >= 6)
                    {
                        if (Course.IsSoundEnabled())
                        {
                            string s_localN = Android.App.Application.Context.GetText(Resource.String.EndOf6minWalkManual);
                            NotifyWithAudioMessage(s_localN);
                        }

                        _stopWalkingVibratedOnce = true;
                        if (_device is IVibrationDevice)
                            (_device as IVibrationDevice).VibrationAlertHigh();
                        Vibration.Vibrate(duration: 1000);

                        _messenger.SendMessage(TrainingMessage.STOP_WALKING_6MWT);
                    }
                }
            }

            // Runs synchronously on the timer thread, so a slow save delays the rest of this tick.
            if (_durationCounter % AUTO_SAVE_TIMEOUT == 0)
            {
                AutoSave();
            }

            // The limit logic is skipped for Walk6minTraining. The braceless inner if belongs to
            // this condition.
            if (_training.TrainingType != (int)TrainingTypes.Walk6minTraining)  // not simple 6mwt
                if (_secondsLimit != null && TrainingTime >= _secondsLimit.Value)
                {
                    // With auto-stop enabled, the first tick past the limit vibrates, speaks and
                    // asks the UI to stop the session. The controller itself does not call Stop
                    // here.
                    if (_courseSettings.AutoStopSession != null && _courseSettings.AutoStopSession == 1)
                    {
                        if (!_autoStopSent)
                        {
                            _autoStopSent = true;
                            Log.Debug(TAG, "Autostop sended");
                            if (_device is IVibrationDevice)
                                (_device as IVibrationDevice).VibrationAlertLow();

                            if (Course.IsSoundEnabled())
                            {
                                string s_localN = Android.App.Application.Context.GetText(Resource.String.endOfSession);
                                NotifyWithAudioMessage(s_localN);
                            }

                            _messenger.SendMessage(TrainingMessage.SESSION_AUTO_STOP);
                        }
                    }
                    else
                    {
                        // Without auto-stop, the UI is told once with the limit in seconds. After
                        // that, the voice reminder repeats at most every 60 s while the session
                        // continues.
                        if (!_timeLimitReachedSent)
                        {
                            _timeLimitReachedSent = true;
                            _messenger.SendMessage(TrainingMessage.SESSION_TIME_LIMIT_REACHED, _secondsLimit.Value);
                        }

                        if (Course.IsSoundEnabled() && ((_lastVoiceYouCanStopTime == null) || (_lastVoiceYouCanStopTime != null && (DateTime.Now - _lastVoiceYouCanStopTime.Value).TotalSeconds >= 60)))
                        { 
                            _lastVoiceYouCanStopTime = DateTime.Now;

                            string s_localN = Android.App.Application.Context.GetText(Resource.String.youCanStopTraining);
                            NotifyWithAudioMessage(s_localN);
                        }
                    }
                }

            // Checks the free space needed for TrainingTime + 1 seconds of recording. While space
            // is short, the message and speech repeat on every tick.
            if (!StorageHelper.CheckFreeSpaceAviabled(TrainingTime + 1))
            {
                if (Course.IsSoundEnabled())
                {
                    string s_localN = Android.App.Application.Context.GetText(Resource.String.endOfSession);
                    NotifyWithAudioMessage(s_localN);
                }
                _messenger.SendMessage(TrainingMessage.STORAGE_SPACE_RAN_OUT);
            }
        }

        /// <summary>
        /// Every notification the notificator fires is marked in the EDF at the current time and
        /// sent to the UI, with the event code and any extra data.
        /// </summary>
        private void Notificator_NotificationFired(TrainingEvent trainingEvent, string data)
        {
            _edfObject.AddNotificationPoint(trainingEvent, TrainingTime);
            _messenger.SendMessage(TrainingMessage.TRAINING_EVENT_HAPPENED, (int)trainingEvent, -1, data);
        }

        /// <summary>
        /// Device charge pushes update the level at once. An immediate check happens only when no
        /// repeat is pending and the session has run for more than 1 s.
        /// </summary>
        private void ResponseHandler_onBatteryChargeRecdMessage(int chargeLevel)
        {
            _lastDeviceBatteryLevel = chargeLevel;
            if (_lastBatteryMessageTime == null && TrainingTime > 1)
            {
                CheckBatteryLevel();
            }
        }

        /// <summary>
        /// Needs a vibrating device with vibration enabled, and at least 10 s since the previous
        /// strong vibration.
        /// </summary>
        private void CallDeviceVibrationHeigh()
        {
            if (_device is IVibrationDevice && _ecgDeviceVibration)
            {
                if (_lastVibrationTime == null || (_lastVibrationTime != null && (DateTime.Now - _lastVibrationTime.Value).TotalMilliseconds > DEVICE_HIGH_VIBRATION_DELAY_MS))
                {
                    (_device as IVibrationDevice).VibrationAlertHigh();
                    _lastVibrationTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Empty messages are skipped, which lets CheckBatteryLevel pass "" when a level is fine.
        /// SpeakAsync is not awaited, so only errors thrown before it returns its task reach the
        /// catch.
        /// </summary>
        private void NotifyWithAudioMessage(string message)
        {
            try
            {
                if (!string.IsNullOrEmpty(message))
                {
                    TextToSpeech.SpeakAsync(message, _cts.Token);
                }
            }
            catch (Exception exe)
            {
                Log.Error(TAG, exe.ToString());
            }
        }

        /// <summary>
        /// Cancels at most once. Repeated calls, including the one in Stop, return early.
        /// </summary>
        public void CancelSpeech()
        {
            if (_cts == null || _cts.IsCancellationRequested)
                return;

            _cts.Cancel();
        }

        /// <summary>
        /// The phone warning is spoken only while the phone is not charging, while the device
        /// warning does not depend on the phone. Example: phone at 8 and device at 60 speaks the
        /// phone message and sets a 120 s repeat. With sound off, nothing is spoken and no repeat
        /// is scheduled.
        /// </summary>
        public void CheckBatteryLevel()
        {
            if (Course.IsSoundEnabled())
            {
                if (!PhoneIsCharging)
                {
                    string s1_localN = "";
                    if (_lastPhoneBatteryLevel <= 10)
                        s1_localN = Android.App.Application.Context.GetString(Resource.String.LowBatteryPhoneToBeCharged);
                    else if (_lastPhoneBatteryLevel <= 25)
                        s1_localN = Android.App.Application.Context.GetString(Resource.String.TABatteryLow);

                    NotifyWithAudioMessage(s1_localN);
                }


                string s2_localN = "";
                if (_lastDeviceBatteryLevel <= 10)
                    s2_localN = Android.App.Application.Context.GetString(Resource.String.HRDBatteryIsAlmostDepleted);
                else if (_lastDeviceBatteryLevel <= 25)
                    s2_localN = Android.App.Application.Context.GetString(Resource.String.HRDBatteryIsLow);

                NotifyWithAudioMessage(s2_localN);

                // The repeat schedule counts the phone level even while the phone is charging.
                // Only when both levels are above 25 is the pending repeat cleared.
                if (_lastDeviceBatteryLevel <= 25 || _lastPhoneBatteryLevel <= 25)
                {
                    _lastBatteryMessageTime = TrainingTime;

                    _batteryMessageTimeout = _lastDeviceBatteryLevel <= 10 || _lastPhoneBatteryLevel <= 10 ? VERY_LOW_BATTERY_TIMEOUT : LOW_BATTERY_TIMEOUT;
                }
                else
                    _lastBatteryMessageTime = null;


            }

        }

    }   // class TrainingController

}   // namespace ECGSmartTrainer
