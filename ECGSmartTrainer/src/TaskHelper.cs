/*
 * Sends live training data to the server through one shared instance. Each Send* method builds a
 * message from the training and its values and hands it to SendOnlineMessage, which posts it to
 * "mobile-events" through WebHelper. SendTrainingECGDataAsunc instead uploads raw bytes to
 * "mobile-ecg". Results come back as TASK_* codes, and OnOnlineResult reports each response. Heart
 * rate, BR and RC messages share one throttle timestamp, so sending any one of them holds back all
 * three for five seconds.
 */
using Android.Util;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Класс - помощник для отсылки данных на сервер
    /// Одиночка - существует только 1 экземпляр
    /// </summary>
    public sealed class TaskHelper
    {
        #region Code для стандартного Singleton

        /// <summary>
        /// Created in the static constructor, so it exists as soon as the type is first used.
        /// </summary>
        private static readonly TaskHelper instance;

        //"Ленивая" статическая инициализация.
        static TaskHelper()
        {
            instance = new TaskHelper();
        }

        /// <summary>
        /// Экземпляр класса TaskHelper
        /// </summary>
        public static TaskHelper Instance
        {
            get { return instance; }
        }   

        #endregion

        /// <summary>
        /// Once cancellation is requested, every send returns TASK_FAILURE without contacting the
        /// server. Its token is also passed to each POST.
        /// </summary>
        private CancellationTokenSource cts;

        public const int TASK_SUCCESS = 0;
        public const int TASK_FAILURE = 2;
        /// <summary>
        /// Returned instead of sending while the throttle window is still open.
        /// </summary>
        public const int TASK_THROTTLED = 9;

        /// <summary>
        /// Throttle window in milliseconds for HR, BR and RC messages; the same value is also
        /// passed to MakePostRequest.
        /// </summary>
        private const int HR_THROTTLE_TIMEOUT = 5000; //отсылка данных с интервалом

        /// <summary>
        /// Shared by the HR, BR and RC senders, and null until the first of them sends.
        /// </summary>
        private DateTime? lastHRSentTime = null;

        public delegate void OnlineResultHandler(HttpResponseMessage response, string content);
        public event OnlineResultHandler OnOnlineResult;

        private TaskHelper()
        {
            cts = new CancellationTokenSource();
        }

        public async Task<int> SendTrainingBeginAsync(Training training)
        {
            // Begin messages carry time 0. They include the guid only while the training has no
            // server id, since GetGuidIfNeeded returns null once TrainingId is set.
            var trainingMessage = new TrainingBeginMessage(
                time: 0,
                trainingId: training.TrainingId, 
                guid: training.GetGuidIfNeeded()
                );
            return await SendOnlineMessage("mobile-events", trainingMessage, training);
        }

        public async Task<int> SendTrainingEndAsync(Training training, double endTime)
        {
            // Unlike the other messages, the end message carries no guid.
            var trainingMessage = new TrainingEndMessage(
                time: endTime,
                trainingId: training.TrainingId);
            return await SendOnlineMessage("mobile-events", trainingMessage, training);
        }

        public async Task<int> SendTrainingHRAsync(Training training, double time, int hrValue, int counter)
        {
            // The test is strictly greater than the window. Example: after an HR send at 0 s, an
            // HR or BR call at 3 s or at exactly 5 s returns TASK_THROTTLED, while a call at 5.1 s
            // is sent.
            if (lastHRSentTime == null || (DateTime.Now - lastHRSentTime.Value).TotalMilliseconds > HR_THROTTLE_TIMEOUT)
            {
                var trainingMessage = new TrainingHRMessage(
                    time: time,
                    trainingId: training.TrainingId,
                    guid: training.GetGuidIfNeeded(),
                    value: hrValue);

                // Stamped before the send is awaited, so a failed send still opens the throttle
                // window.
                lastHRSentTime = DateTime.Now;
                return await SendOnlineMessage("mobile-events", trainingMessage, training);
            }
            return TASK_THROTTLED;
        }

        public async Task<int> SendTrainingGeoAsync(Training training, double time, double latitude, double longitude, double altitude)
        {
            var trainingMessage = new TrainingGeoMessage(
                time: time,
                trainingId: training.TrainingId,
                guid: training.GetGuidIfNeeded(),
                latitude: latitude,
                longitude: longitude,
                altitude: altitude);
            return await SendOnlineMessage("mobile-events", trainingMessage, training);
        }

        public async Task<int> SendTrainingBRasync(Training training, double time)
        {
            // Shares lastHRSentTime with the HR sender, so a recent HR message throttles this one
            // too.
            if (lastHRSentTime == null || (DateTime.Now - lastHRSentTime.Value).TotalMilliseconds > HR_THROTTLE_TIMEOUT)
            {
                var trainingMessage = new TrainingBRMessage(
                    time: time,
                    trainingId: training.TrainingId,
                    guid: training.GetGuidIfNeeded());

                lastHRSentTime = DateTime.Now;
                return await SendOnlineMessage("mobile-events", trainingMessage, training);
            }
            return TASK_THROTTLED;
        }

        public async Task<int> SendTrainingRCasync(Training training, double time)
        {
            if (lastHRSentTime == null || (DateTime.Now - lastHRSentTime.Value).TotalMilliseconds > HR_THROTTLE_TIMEOUT)
            {
                var trainingMessage = new TrainingRCMessage(
                    time: time,
                    trainingId: training.TrainingId,
                    guid: training.GetGuidIfNeeded());

                lastHRSentTime = DateTime.Now;
                return await SendOnlineMessage("mobile-events", trainingMessage, training);
            }
            return TASK_THROTTLED;
        }

        /// <summary>
        /// BF, SR, geo, episode and charge-level messages are not throttled.
        /// </summary>
        public async Task<int> SendTrainingBFasync(Training training, double time, double bfValue, int counter)
        {
            var trainingMessage = new TrainingBFMessage(
                time: time,
                trainingId: training.TrainingId,
                guid: training.GetGuidIfNeeded(),
                value: bfValue);
            return await SendOnlineMessage("mobile-events", trainingMessage, training);
        }

        public async Task<int> SendTrainingSRasync(Training training, double time, int stepRateValue, int counter)
        {
            var trainingMessage = new TrainingSRMessage(
                time: time,
                trainingId: training.TrainingId,
                guid: training.GetGuidIfNeeded(),
                value: stepRateValue);
            return await SendOnlineMessage("mobile-events", trainingMessage, training);
        }

        /// <summary>
        /// Unlike SendOnlineMessage, this method checks the status. Only 201 Created gives
        /// TASK_SUCCESS, and a null response or an exception gives TASK_FAILURE.
        /// </summary>
        public async Task<int> SendTrainingECGDataAsunc(byte[] buffers)
        {
            if (cts.IsCancellationRequested)
            {
                return TASK_FAILURE;
            }

            try
            {
                HttpResponseMessage response = await WebHelper.MakeUploadFlatBuffersRequest("mobile-ecg", buffers);

                if (response == null)
                    return TASK_FAILURE;

                // Subscribers get an empty content string here.
                OnOnlineResult?.Invoke(response, "");

                return response.StatusCode == System.Net.HttpStatusCode.Created ? TASK_SUCCESS : TASK_FAILURE;
            }
            catch (Exception e)
            {
                Log.Debug("SendOnlineMessage", e.ToString());
                return TASK_FAILURE;
            }
        }

        public async Task<int> SendTrainingEpisodeAsync(Training training, double time, 
            ECGEpisodeTypeEnum episodeType, ECGPointType pointType, ECGMomentTypeEnum momentType, 
            int counter, string value)
        {
            var trainingMessage = new TrainingEpisodeMessage(
                time: time,
                trainingId: training.TrainingId,
                guid: training.GetGuidIfNeeded(),
                episodeType: episodeType,
                momentType: momentType,
                pointType: pointType,
                value: value);
            return await SendOnlineMessage("mobile-events", trainingMessage, training);
        }

        public async Task<int> SendChargeLevelDataAsync(Training training, double time, int deviceChargeLevel, int phoneChargeLevel)
        {
            var trainingMessage = new TrainingChargeLevelMessage(
                time: time,
                trainingId: training.TrainingId,
                guid: training.GetGuidIfNeeded(),
                deviceChargeLevel: deviceChargeLevel,
                phoneChargeLevel: phoneChargeLevel);
            return await SendOnlineMessage("mobile-events", trainingMessage, training);
        }

        /// <summary>
        /// Асинхронная oтсылка сообщения на сервер
        /// </summary>
        /// <param name="messageURL">URL сообщения отсылаемого на сервер</param>
        /// <param name="content">Содержимое сообщения</param>
        /// <returns>Результат исполнения: TASK_SUCCESS или TASK_FAILURE</returns>
        private async Task<int> SendOnlineMessage(string messageURL, TrainingMessageAncestor content, Training training)
        {
            if (cts.IsCancellationRequested)
            {
                return TASK_FAILURE;
            }

            try
            {
                // A message with id 0 gets sessionData holding the training type, duration and
                // description. If Repository.SessionCreatingChangesetsExist() returns true, the
                // send instead returns TASK_FAILURE before anything is posted.
                if (content.id == 0)
                {
                    if(Repository.SessionCreatingChangesetsExist())
                    { 
                        return TASK_FAILURE;
                    }
                    content.sessionData = new JObject
                        {
                            { "training_type", training.TrainingType },
                            { "duration", training.Duration },
                            { "description", training.Description }
                        };
                }
                string contentString = content.Serialize();
                // An empty URL or an empty serialized body skips the POST and falls through to
                // TASK_FAILURE.
                if (messageURL != "" && contentString != "")
                {
                    HttpResponseMessage response = await WebHelper.MakePostRequest(messageURL, contentString, true, cts.Token, HR_THROTTLE_TIMEOUT, null);                    
                    // Raised before the status is read, with the posted JSON as content.
                    OnOnlineResult?.Invoke(response, contentString);

                    var statusCode = response.StatusCode;
                    // The status code is read but not checked, so any response returned without an
                    // exception yields TASK_SUCCESS.
                    return TASK_SUCCESS;
                }
            }
            catch (Exception e)
            {
                // Exceptions from building, serializing or posting the message are logged at debug
                // level and reported as TASK_FAILURE.
                Log.Debug("SendOnlineMessage", e.ToString());
                return TASK_FAILURE;
            }
            return TASK_FAILURE;
        }

    }
}
