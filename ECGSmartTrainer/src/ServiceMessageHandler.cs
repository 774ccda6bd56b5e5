/*
 * Receives service messages on the thread of the Looper it is built with and turns each one into a
 * typed C# event. HandleMessage reads msg.What as a TrainingMessage and takes scalar values from
 * Arg1 and Arg2; impedance, decoded data and training events also carry a JSON or text payload in
 * the Data bundle under MESSENGER_OBJECT. Any message other than a heart-beat zeroes the public
 * SecondsWithoutUpdate counter.
 */
using System;
using Android.OS;
using Newtonsoft.Json;

namespace ECGSmartTrainer
{
    public class ServiceMessageHandler : Handler
    {
        public delegate void DataDecodedMessageDelegate(float[][] data);
        public event DataDecodedMessageDelegate onDataDecodedMessage;

        public delegate void ChangeStateMessageDelegate(BluetoothDataServiceState oldState, BluetoothDataServiceState newState);
        public event ChangeStateMessageDelegate onChangeServiceState;

        public delegate void HRCalcMessageDelegate(int hrValue);
        public event HRCalcMessageDelegate onHRCalcMessage;

        public delegate void TrainingDurationDelegate(int durationSec, int durationTotal);
        public event TrainingDurationDelegate onDurationUpdateMessage;

        /// <summary>
        /// HandleMessage only ever sets this back to 0; this class never increments it.
        /// </summary>
        public int SecondsWithoutUpdate = 0;

        public delegate void BatteryChargeMessageDelegate(int chargeValue);
        public event BatteryChargeMessageDelegate onBatteryChargeRecdMessage;

        public delegate void ImpedanceMessageDelegate(ImpedanceDataArgs impedanceData);
        public event ImpedanceMessageDelegate onImpedanceChanged;

        public delegate void StepCountHandler(int stepCount);
        public event StepCountHandler onStepCountUpdated;

        public delegate void StepRateCalculatedHandler(int stepRate);
        public event StepRateCalculatedHandler onStepRateCalculated;

        public delegate void TrainingEventHanlder(TrainingEvent trainingEvent, string data);
        public event TrainingEventHanlder onTrainingEventHappened;

        /// <summary>
        /// The EventHandler events here are raised with the handler as sender and null event args,
        /// so subscribers get no payload.
        /// </summary>
        public event EventHandler onTrainingAutoStop;

        public event EventHandler onSpaceRunningOut;

        public delegate void SessionStoppedHandler(SessionStopReasons reason);
        public event SessionStoppedHandler onSessionStopped;

        public delegate void SessionTimeLimitReached(int timeLimitInSeconds);
        public event SessionTimeLimitReached onSessionTimeLimitReached;

        public event EventHandler onStopWalkingEvent;

        public event EventHandler onStartLocationTracking;
        public event EventHandler onStopLocationTracking;


        /// <summary>
        /// Messages are handled on the thread that runs looper; subscribers that touch views need
        /// it to be the main looper.
        /// </summary>
        public ServiceMessageHandler(Looper looper) : base(looper)
        {
        }
        public override void HandleMessage(Message msg)
        {
            // Arg values mean different things per message type, so senders and this switch must
            // agree on the layout for each TrainingMessage value.
            TrainingMessage message_type = (TrainingMessage)msg.What;

            if (message_type != TrainingMessage.HEART_BEAT)
            {
                // reset seconds without update counter on any update except heart-beat
                SecondsWithoutUpdate = 0;
            }

            switch (message_type)
            {
                case TrainingMessage.CHANGE_STATE:
                    // Arg1 carries the previous state and Arg2 the new one, both as integer enum
                    // values.
                    this.onChangeServiceState?.Invoke((BluetoothDataServiceState)msg.Arg1, (BluetoothDataServiceState)msg.Arg2);
                    break;
                case TrainingMessage.CALC_HR:
                    this.onHRCalcMessage?.Invoke(msg.Arg1);
                    break;
                case TrainingMessage.TRAINING_DURATION:
                    // Arg1 is the elapsed duration in seconds and Arg2 the total, passed through
                    // unchanged.
                    this.onDurationUpdateMessage?.Invoke(msg.Arg1, msg.Arg2);
                    break;
                case TrainingMessage.BATTERY_CHARGE:
                    this.onBatteryChargeRecdMessage?.Invoke(msg.Arg1);
                    break;
                case TrainingMessage.IMPEDANCE_LEVEL:
                    // Deserialization is skipped when no one subscribes or the bundle lacks the
                    // payload, so an impedance message without data raises nothing.
                    if (onImpedanceChanged != null && msg.Data != null && msg.Data.ContainsKey("MESSENGER_OBJECT"))
                    {
                        String serialized = msg.Data.GetString("MESSENGER_OBJECT");
                        // A malformed JSON string makes JsonConvert throw here, inside
                        // HandleMessage.
                        var data = JsonConvert.DeserializeObject<ImpedanceDataArgs>(serialized);
                        onImpedanceChanged?.Invoke(data);
                    }
                    break;

                // Each step message goes to its own event, so Arg1 carries a rate or a count
                // depending on the message type.
                case TrainingMessage.STEP_RATE:
                    onStepRateCalculated?.Invoke(msg.Arg1);
                    break;
                case TrainingMessage.STEP_COUNT:
                    onStepCountUpdated?.Invoke(msg.Arg1);
                    break;

                case TrainingMessage.TRAINING_EVENT_HAPPENED:
                    {
                        // Unlike impedance and decoded data, a training event is raised even
                        // without a payload, with data left null; Arg1 carries the TrainingEvent
                        // value.
                        string data = null;
                        if (msg.Data != null && msg.Data.ContainsKey("MESSENGER_OBJECT"))
                        {
                            data = msg.Data.GetString("MESSENGER_OBJECT");
                        }
                        onTrainingEventHappened?.Invoke((TrainingEvent)msg.Arg1, data);

                    }
                    break;

                case TrainingMessage.SESSION_AUTO_STOP:
                    onTrainingAutoStop?.Invoke(this, null);
                    break;

                case TrainingMessage.SESSION_STOPPED:
                    onSessionStopped?.Invoke((SessionStopReasons)msg.Arg1);
                    break;

                case TrainingMessage.SESSION_TIME_LIMIT_REACHED:
                    // Arg1 is the time limit in seconds.
                    onSessionTimeLimitReached?.Invoke(msg.Arg1);
                    break;

                case TrainingMessage.STOP_WALKING_6MWT:
                    onStopWalkingEvent?.Invoke(this, null);
                    break;

                case TrainingMessage.DATA_DECODED:
                    // The payload is a JSON array of float arrays rebuilt into float[][]; as with
                    // impedance, it is parsed only when someone subscribes.
                    if (onDataDecodedMessage != null && msg.Data != null && msg.Data.ContainsKey("MESSENGER_OBJECT"))
                    {
                        String serialized = msg.Data.GetString("MESSENGER_OBJECT");
                        var data = JsonConvert.DeserializeObject<float[][]>(serialized);
                        onDataDecodedMessage?.Invoke(data);
                    }
                    break;

                case TrainingMessage.STORAGE_SPACE_RAN_OUT:
                    onSpaceRunningOut?.Invoke(this, null);
                    break;

                case TrainingMessage.START_LOCATION_TRACKING:
                    this.onStartLocationTracking?.Invoke(this, null);
                    break;

                case TrainingMessage.STOP_LOCATION_TRACKING:
                    this.onStopLocationTracking?.Invoke(this, null);
                    break;
                // Unknown types and HEART_BEAT, which has no case, end here without raising any
                // event.
                default:
                    return;
            }
        }
    }
}
