/*
 * Base class for ECG recorders reached over Bluetooth. It wraps a BluetoothWrapper, turns the
 * wrapper's state history into crash and reconnect events, and passes incoming bytes to the
 * subclass's DataReceived only while transmitting. Subclasses describe their monitoring modes,
 * electrodes and channels. The protected helpers let a subclass parser collect bytes in Vector,
 * filter and blank OutBuffer, and publish samples through DataParsed. The expected order is
 * ConnectAsync, then setting MonitoringMode while not transmitting, then BeginTransmit, which runs
 * Init and allocates Vector, and finally StopTransmit and Disconnect; electrode break flags set
 * through SetBreake decide which channels ZeroBreakedLeads blanks.
 */
using Android;
using Android.Bluetooth;
using Android.Content.Res;
using Android.Hardware;
using Android.Hardware.Usb;
using Android.OS;
using Java.Interop;
using Java.Util;
using MelraVex.Common;
using MelraVex.MathLib;
using MelraVex.MathLib.Filters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace ECGSmartTrainer
{
    public abstract class ECGDevice
    {
        private const String TAG = "ECGDevice";

        /// <summary>
        /// Curve subtype codes compared against GetChannelState(i).CurveSubType. The limb and chest
        /// leads sit at 6000–6014, the System leads at 6042–6048 and 6500–6507, and all of them are
        /// below EcgRangeEnd (7000), which bounds the range check used when electrode N is broken.
        /// </summary>
        private const CurveSubType EcgI = (CurveSubType)6000;
        private const CurveSubType EcgII = (CurveSubType)6001;
        private const CurveSubType EcgIII = (CurveSubType)6002;
        private const CurveSubType EcgLeadLF = (CurveSubType)6003;
        private const CurveSubType EcgaVL = (CurveSubType)6004;
        private const CurveSubType EcgaVR = (CurveSubType)6005;
        private const CurveSubType EcgaVF = (CurveSubType)6006;
        private const CurveSubType EcgV1 = (CurveSubType)6007;
        private const CurveSubType EcgV2 = (CurveSubType)6008;
        private const CurveSubType EcgV3 = (CurveSubType)6009;
        private const CurveSubType EcgV4 = (CurveSubType)6010;
        private const CurveSubType EcgV5 = (CurveSubType)6011;
        private const CurveSubType EcgV6 = (CurveSubType)6012;
        private const CurveSubType EcgV7 = (CurveSubType)6013;
        private const CurveSubType EcgV8 = (CurveSubType)6014;
        private const CurveSubType SystemV3R_V6 = (CurveSubType)6042;
        private const CurveSubType SystemV5R_V6L = (CurveSubType)6043;
        private const CurveSubType SystemV2R_V5L = (CurveSubType)6044;
        private const CurveSubType SystemLeadRL = (CurveSubType)6045;
        private const CurveSubType SystemAVL = (CurveSubType)6046;
        private const CurveSubType SystemAVR = (CurveSubType)6047;
        private const CurveSubType SystemAVF = (CurveSubType)6048;
        private const CurveSubType SystemRV2 = (CurveSubType)6500;
        private const CurveSubType SystemRV3 = (CurveSubType)6501;
        private const CurveSubType SystemRV4 = (CurveSubType)6502;
        private const CurveSubType SystemRV5 = (CurveSubType)6503;
        private const CurveSubType SystemRV6 = (CurveSubType)6504;
        private const CurveSubType SystemRV7 = (CurveSubType)6505;
        private const CurveSubType SystemRV8 = (CurveSubType)6506;
        private const CurveSubType SystemRV9 = (CurveSubType)6507;
        private const CurveSubType EcgRangeEnd = (CurveSubType)7000;

        #region Delegates, Events, Properties

        /// <summary>
        /// DataParsed passes its lostSamples argument into the lostPackets parameter, together with
        /// the packet numbers on either side of the gap.
        /// </summary>
        public delegate void ParseDataDelegate(float[][] data, UInt32 lostPackets, UInt32 lastPacketBeforeBreak, UInt32 firstPacketAfterBreak);
        public delegate void BatteryChargeDelegate(int chargeValue);
        public delegate void ConnectionRestoredHandler(double duration_seconds);
        public delegate void FwVersionDelegate(string chargeValue);
        public delegate void ImpedanceDataDelegate(ImpedanceDataArgs e);
        public delegate void ConnectionCrashHandler();
        public delegate void ElectrodeBreakeHandler(ECGElectrode electrode, bool state, string fullStateJSON);

        public event ParseDataDelegate onDataParsed;
        public event BatteryChargeDelegate onBatteryChargeRecd;
        /**
             * <summary>Событие вызывается при принудительном или системном отключении от устройства (не вызывается при самостоятельном вызове метода Disconnect)</summary>
             */
        public event ConnectionCrashHandler ConnectionCrashed;
        /**
         * <summary>Событие вызывается, когда заканчиваются попытки переподключения к устройству после внезапной потери связи</summary>
         */
        public event ConnectionCrashHandler ReconnectTrialFailed;
        public event ConnectionCrashHandler ReconnectStopped;
        /**
         * <summary>Событие вызывается, когда устройство переподключается после внезапной потери связи</summary>
         */
        public event ConnectionRestoredHandler Reconnected;
        public event ElectrodeBreakeHandler ElectrodeBreaked;
        public event FwVersionDelegate DeviceFwDataRead;
        public event ImpedanceDataDelegate ImpedanceDataEvent;
        public abstract float SamplingFrequency { get; }
        public abstract List<float> SamplingFrequencies { get; }
        /**
         * <summary>Флаг активности устройства. Означает, что к устройсву полностью произведено подключение (физические, логические и тп)
         * и возможно чтение данных с регистров, проведение процедур переинициализации и тп.
         * Есть для тех случаев, когда соединения нет, но после нескольких попыток ReconnectTrialAttempts чтения устройства будет произведено еще
         * несколько попыток переподключения, и пока есть активность, то попытки переподключения продолжаются. А если активности нет, значит
         * соединения не будет и нужно делать дисконнект (т.к. какое-то программное соедниение до этого установлено)</summary>
         */
        public bool Active { get; set; }
        /// <summary>
        /// Switched only by BeginTransmit and StopTransmit. While it is true, MonitoringMode cannot
        /// change and DeviceData forwards bytes to DataReceived.
        /// </summary>
        public bool Transmitting { get; private set; }
        #endregion

        /// <summary>
        /// Filled by the subclass's SetMonitoringModes, which the constructor calls. ECG is
        /// accepted even when it is not listed here.
        /// </summary>
        protected ECGDeviceMonitoringMode[] monitoringModes = new ECGDeviceMonitoringMode[0];
        /// <summary>
        /// Electrodes of the current mode, refilled by SetElectrodes whenever MonitoringMode is
        /// set. electrodeBreaks is kept at the same length, and index i of each array refers to the
        /// same electrode.
        /// </summary>
        protected ECGElectrode[] electrodes = new ECGElectrode[0];
        protected ECGElectrode[] breakableElectrodes = new ECGElectrode[0];
        protected bool[] electrodeBreaks = new bool[0];
        /// <summary>
        /// One flag per channel (GetChannelsCount), set by ZeroLead and reset at the start of each
        /// ZeroBreakedLeads pass when electrodes exist.
        /// </summary>
        protected bool[] leadBreaks = new bool[0];

        /// <summary>
        /// One sample array per channel. Init creates it with empty arrays, and DoFiltering filters
        /// and zeroes it in place.
        /// </summary>
        protected float[][] OutBuffer = null;
        /// <summary>
        /// Index of the next free byte in Vector, reset to 0 by Init.
        /// </summary>
        protected int VPosition;
        protected byte[] Vector;
        /// <summary>
        /// Supplied by the subclass; BeginTransmit allocates Vector with this many bytes.
        /// </summary>
        protected int VectorSize;
        /// <summary>
        /// Per-channel filter chains, indexed like OutBuffer. A null entry means that channel is
        /// left unfiltered.
        /// </summary>
        protected Filter[][] Filters;
        protected BluetoothWrapper bluetoothWrapper;
        protected abstract void DataReceived(byte[] data);

        /// <summary>
        /// Puts received bytes after those still waiting in Vector; bytes that would overflow it
        /// make the waiting ones be dropped.
        /// </summary>
        protected void AppendToVector(byte[] data)
        {
            // Example: a 100-byte Vector holding 90 bytes gets 20 more; 90+20 > 100, so writing
            // restarts at 0 and VPosition ends at 20. A chunk longer than Vector itself still
            // makes Array.Copy throw ArgumentException.
            if (VPosition + data.Length > Vector.Length)
                VPosition = 0;
            Array.Copy(data, 0, Vector, VPosition, data.Length);
            VPosition += data.Length;
        }
        /// <summary>
        /// Built by FillImpedanceData, with every electrode marked unknown (-2) and bad.
        /// </summary>
        protected ImpedanceDataArgs impedanceData;
        private DateTime? lastConnectionCrashTime = null;
        /// <summary>
        /// Projected time at which the last published block of samples ends, set by DataParsed.
        /// Reconnected measures the outage from it.
        /// </summary>
        protected DateTime? lastSampleTime = null;

        /// <summary>
        /// A null or empty address leaves bluetoothWrapper null, and ConnectAsync and Disconnect
        /// then dereference it. SetMonitoringModes is a virtual call made before any derived
        /// constructor body has run.
        /// </summary>
        public ECGDevice(string address)
        {
            Active = false;
            if (address != null && address != "")
            {
                bluetoothWrapper = new BluetoothWrapper();
                bluetoothWrapper.StateChanged += BluetoothWrapper_StateChanged;
                bluetoothWrapper.ReconnectTrialFailed += BluetoothWrapper_ReconnectTrialFailed;
                bluetoothWrapper.ReconnectStopped += BluetoothWrapper_ReconnectStopped;
                bluetoothWrapper.SetAddress(address);
            }
            SetMonitoringModes();
        }

        /// <summary>
        /// The wrapper has given up reconnecting, so the device is marked inactive and detached
        /// before listeners hear of it.
        /// </summary>
        private void BluetoothWrapper_ReconnectStopped()
        {
            Disconnect();
            ReconnectStopped?.Invoke();
        }

        private void BluetoothWrapper_ReconnectTrialFailed()
        {
            ReconnectTrialFailed?.Invoke();
        }

        /// <summary>
        /// states is the wrapper's transition history, with the newest state last. A
        /// CONNECTED→RECONNECTING step at the end counts as a crash.
        /// </summary>
        private void BluetoothWrapper_StateChanged(List<BluetoothWrapperState> states)
        {
            if (states.Count > 1 && states[states.Count-2] == (BluetoothWrapperState.CONNECTED) && states[states.Count-1] == (BluetoothWrapperState.RECONNECTING))
            {
                lastConnectionCrashTime = DateTime.Now;
                ConnectionCrashed?.Invoke();
            }

            // Needs more than four entries, and the last four must read DISCONNECTING, IDLE,
            // CONNECTING, CONNECTED. This is reported as a restored connection.
            if (states.Count > 4 
                && states[states.Count-4] == (BluetoothWrapperState.DISCONNECTING) 
                && states[states.Count-3] == (BluetoothWrapperState.IDLE) 
                && states[states.Count-2] == (BluetoothWrapperState.CONNECTING) 
                && states[states.Count-1] == (BluetoothWrapperState.CONNECTED))
            {
                // Outage length in seconds from the projected end of the last samples to now. It
                // stays 0 if no samples were ever published.
                double duation_seconds = 0;
                if (lastSampleTime != null)
                {
                    duation_seconds = (DateTime.Now - lastSampleTime.Value).TotalSeconds;
                }
                Reconnected?.Invoke(duation_seconds);
            }
        }

        /// <summary>
        /// Returns 0 on success. It returns 1 without connecting when the device is already active,
        /// or when the wrapper throws Java.IO.IOException; any other nonzero result from the
        /// wrapper is passed back unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task<int> ConnectAsync()
        {
            if (Active)
                return 1;
            int result = 1;
            try
            {
                result = await bluetoothWrapper.ConnectAsync();
            }
            catch (Java.IO.IOException ioe)
            {
                Android.Util.Log.Error(TAG, "connection error: " + ioe.ToString() + " " + ioe.StackTrace);
                return 1;
            }

            if (result == 0)
            {
                Active = true;
                // Incoming bytes are routed to DeviceData only after a successful connection.
                // Disconnect removes this handler before closing the wrapper.
                bluetoothWrapper.DataReceived += DeviceData;
            }
            return result;
        }

        public void Disconnect()
        {
            if (!Active)
                return;
            Active = false;
            bluetoothWrapper.DataReceived -= DeviceData;
            bluetoothWrapper.Disconnect();
        }

        #region Data transmit

        /// <summary>
        /// Returns false and changes nothing if a transmission is already running. Init must come
        /// first because it sizes OutBuffer and Filters for the current channel count.
        /// </summary>
        public virtual bool BeginTransmit()
        {
            if (!Transmitting)
            {
                Init();
                Vector = new byte[VectorSize];
                Transmitting = true;
                return true;
            }
            return false;
        }

        public virtual void StopTransmit()
        {
            if (Transmitting)
            {
                // Dropping the buffers is harmless to DeviceData, which checks Transmitting before
                // handing bytes to DataReceived.
                Vector = null;
                OutBuffer = null;
                Transmitting = false;
            }
        }

        protected virtual void Init()
        {
            VPosition = 0;
            // A channel starts with an empty array, so DoFiltering and ZeroLead see zero samples
            // until a parser fills it.
            OutBuffer = new float[GetChannelsCount()][];
            for (int i = 0; i < OutBuffer.Length; i++)
            {
                OutBuffer[i] = new float[0];
            }
            // Every chain starts null; AddFilter must be called after this, since it indexes into
            // the array.
            Filters = new Filter[OutBuffer.Length][];
        }

        protected void FillImpedanceData()
        {
            Dictionary<ECGElectrode, (double, bool)> impedanceValues = new Dictionary<ECGElectrode, (double, bool)>();
            for (int i = 0; i < electrodes.Length; i++)
            {
                // TryAdd keeps only the first entry if an electrode appears twice in electrodes.
                impedanceValues.TryAdd(electrodes[i], (-2, true)); //-2 - не известное значение, нужно заинициализировать до чтения с регистров и проверки
            }
            impedanceData = new ImpedanceDataArgs(impedanceValues);
        }

        #endregion

        #region Device Functions

        private ECGDeviceMonitoringMode monitoringMode = ECGDeviceMonitoringMode.ECG;
        public ECGDeviceMonitoringMode MonitoringMode
        {
            get
            {
                return monitoringMode;
            }
            set
            {
                // Throws ECGDeviceException while transmitting, because OutBuffer and leadBreaks
                // are sized for the old channel layout.
                CheckNoTransmit();
                if (SupportsMonitoringMode(value))
                {
                    monitoringMode = value;
                    // The electrode list is emptied so that SetElectrodes can rebuild it for the
                    // new mode. The break flags are then resized to the new counts, and electrode
                    // breaks are cleared.
                    Array.Resize<ECGElectrode>(ref electrodes, 0);
                    SetElectrodes();
                    Array.Resize<bool>(ref electrodeBreaks, electrodes.Length);
                    // Array.Resize keeps existing lead flags, and ZeroBreakedLeads resets them on
                    // its next pass when electrodes exist.
                    Array.Resize<bool>(ref leadBreaks, GetChannelsCount());
                    for (int i = 0; i < electrodeBreaks.Length; i++)
                    {
                        electrodeBreaks[i] = false;
                    }
                    return;
                }
                // Reached only for a mode that is neither ECG nor listed in monitoringModes;
                // monitoringMode is left unchanged.
                throw new ECGDeviceException("Invalid mode");
            }
        }

        protected void CheckNoTransmit()
        {
            if (Transmitting)
                throw new ECGDeviceException("Device is in transmit mode");
        }

        /// <summary>
        /// Устанавливаются электроды и разрывы для текущего режима <see cref="MonitoringMode"/>
        /// </summary>
        protected abstract void SetElectrodes();

        protected abstract void SetMonitoringModes();

        /// <summary>
        /// ECG is always supported. Any other mode is found by a linear search of monitoringModes.
        /// </summary>
        public bool SupportsMonitoringMode(ECGDeviceMonitoringMode mMode)
        {
            if (mMode == ECGDeviceMonitoringMode.ECG)
                return true;
            foreach (ECGDeviceMonitoringMode m in monitoringModes)
            {
                if (mMode == m)
                    return true;
            }
            return false;
        }

        public abstract DeviceChannelState GetChannelState(int index);
        #endregion

        public void DeviceData(byte[] buffer)
        {
            // Bytes that arrive while not transmitting, and null or empty chunks, are dropped
            // here.
            if (Transmitting && buffer != null && buffer.Length > 0)
                DataReceived(buffer);
        }

        protected void DataParsed(float[][] data, uint lostSamples, uint lastPacketBeforeBreak, uint firstPacketAfterBreak)
        {
            // Pushes the timestamp forward by the length of the block. Example: 250 samples at 500
            // Hz put it 0.5 s after now. data[0] must exist, and a zero SamplingFrequency gives a
            // non-finite value that TimeSpan.FromSeconds rejects with an exception.
            lastSampleTime = DateTime.Now + TimeSpan.FromSeconds(data[0].Length/SamplingFrequency);
            onDataParsed?.Invoke(data, lostSamples, lastPacketBeforeBreak, firstPacketAfterBreak);
        }

        public abstract string GetDeviceVersion();
        public abstract int GetChannelsCount();
        public abstract int GetECGChannelsCount();

        private int batteryCharge = 0;
        public int BatteryCharge { 
            get {
                return batteryCharge;
            } 
            // The event fires on every assignment, even when the value is unchanged.
            set {
                batteryCharge = value;
                onBatteryChargeRecd?.Invoke(value);
            } 
        }

        protected virtual void OnReceiveData(ReceiveDataArgs e)
        {
        }

        public virtual void SetSamplingFrequencyIndex(int index)
        {
        }

        protected void OnImpedanceData(ImpedanceDataArgs impData)
        {
            ImpedanceDataEvent?.Invoke(impData);
        }

        protected void OnFwVersionRead(string version)
        {
            DeviceFwDataRead?.Invoke(version);
        }

        public abstract bool CanCountSteps { get; }

        protected void CheckActive()
        {
            if (!Active)
                throw new ECGDeviceException("Device not active");
        }

        protected void CheckNoActive()
        {
            if (Active)
                throw new ECGDeviceException("Device is active");

        }

        /// <summary>
        /// Name matching is a plain substring check against each supported model's GetName().
        /// </summary>
        static public bool IsSupportedDevice(string deviceName)
        {
            if (deviceName == null || (deviceName == "")) return false;
            else return (deviceName.Contains(PolySpectrum8EX.GetName()) || deviceName.Contains(HardShell.GetName()));
        }

        static public (string, string) GetDeviceDisplayName(Resources resources, string deviceName)
        {
            // deviceName must contain "SN": the serial is the text between the first and second
            // "SN", and without one, index 1 throws IndexOutOfRangeException. If the name matches
            // both models, the HardShell text wins because it is checked last.
            string serialNumber = deviceName.Split("SN")[1];
            string displayName = "";
            if (deviceName.Contains(PolySpectrum8EX.GetName()))
            {
                displayName = resources.GetText(Resource.String.polyspectrum8ex_send_test_message);
            }
            if (deviceName.Contains(HardShell.GetName()))
            {
                displayName = resources.GetText(Resource.String.hardshell_send_test_message);
            }
            return (displayName, serialNumber);
        }

        #region Breakes

        /// <summary>
        /// Electrodes outside the current mode are ignored. The event fires only when the flag
        /// actually changes, and it carries a JSON object mapping every electrode name to 1
        /// (connected) or 0 (broken), for example {"R":1,"L":0}.
        /// </summary>
        protected virtual void SetBreake(ECGElectrode electrode, bool state)
        {
            int elIndex = GetElectrodeIndex(electrode);
            if (elIndex > -1)
            {
                bool lastState = electrodeBreaks[elIndex];
                electrodeBreaks[elIndex] = state;
                if (lastState != state)
                {
                    JObject json = new JObject();
                    for (int i = 0; i < electrodes.Length; i++) {
                        json.Add(electrodes[i].ToString(), electrodeBreaks[i] ? 0 : 1);
                    }
                    String stateJson = json.ToString();
                    ElectrodeBreaked?.Invoke(electrode, state, stateJson);
                }
            }
        }

        /// <summary>
        /// Returns the first matching position, or -1 when the electrode is not in the current
        /// mode.
        /// </summary>
        protected int GetElectrodeIndex(ECGElectrode electrode)
        {
            for (int i = 0; i < electrodes.Length; i++)
            {
                if (electrode == electrodes[i])
                    return i;
            }
            return -1;
        }

        public bool IsBreaked(ECGElectrode electrode)
        {
            int elIndex = GetElectrodeIndex(electrode);
            // Returns false for an electrode that is not part of the current mode.
            return elIndex > -1 && electrodeBreaks[elIndex];
        }
        #endregion

        #region Filters

        /// <summary>
        /// Filters run in the order they were added. Example: adding A and then B to channel 2
        /// gives Filters[2] = {A, B}.
        /// </summary>
        protected void AddFilter(Filter filter, int channel)
        {
            if (Filters[channel] == null)
                Filters[channel] = new Filter[] { filter };
            else
            {
                Array.Resize<Filter>(ref Filters[channel], Filters[channel].Length + 1);
                Filters[channel][Filters[channel].Length - 1] = filter;
            }
        }

        /// <summary>
        /// Each filter works in place on its channel's samples. Zeroing comes last, so a blanked
        /// channel is published as exact zeros whatever the filters produced.
        /// </summary>
        protected void DoFiltering()
        {
            for (int i = 0; i < OutBuffer.Length; i++)
            {
                if (Filters[i] != null)
                {
                    for (int j = 0; j < Filters[i].Length; j++)
                        Filters[i][j].DoFilter(OutBuffer[i], OutBuffer[i]);      //Изменяем выходной буфер данных
                }
            }
            ZeroBreakedLeads();
        }

        private void ZeroBreakedLeads()
        {
            // Without any electrodes, no new break decisions can be made, so channels already
            // flagged in leadBreaks are blanked again.
            if (electrodes.Length == 0)
            {
                for (int i = 0; i < leadBreaks.Length; i++)
                {
                    if (leadBreaks[i])
                        ZeroLead(i);
                }
                return;
            }

            // With electrodes present, every flag is recomputed from the current electrode breaks
            // on each pass.
            for (int i = 0; i < leadBreaks.Length; i++)
            {
                leadBreaks[i] = false;
            }

            for (int i = 0; i < OutBuffer.Length; i++)
            {
                CurveSubType subType = GetChannelState(i).CurveSubType;
                // A broken N electrode blanks every channel whose subtype lies strictly between
                // 6000 and 7000, and the per-lead rules below are skipped.
                if (IsBreaked(ECGElectrode.N))
                {
                    if (subType > EcgI && subType < EcgRangeEnd)
                    {
                        ZeroLead(i);
                        continue;
                    }
                }
                else
                {
                    // True when any of R, L or F is broken. The augmented and chest leads below
                    // depend on all three.
                    bool noRN = IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.L) || IsBreaked(ECGElectrode.F);
                    switch (subType)
                    {
                        case EcgI:
                            ZeroLead(i);
                            break;
                        case EcgII:
                        case SystemLeadRL:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.L))
                                ZeroLead(i);
                            break;
                        case EcgIII:
                        case SystemAVL:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.F))
                            ZeroLead(i);
                            break;
                        case EcgLeadLF:
                        case SystemAVR:
                            if (IsBreaked(ECGElectrode.L) || IsBreaked(ECGElectrode.F))
                                ZeroLead(i);
                            break;
                        case EcgaVL:
                        case EcgaVR:
                        case EcgaVF:
                        case SystemAVF:
                            if (noRN)
                                ZeroLead(i);
                            break;
                        case EcgV1:
                            if (noRN || IsBreaked(ECGElectrode.C1))
                                ZeroLead(i);
                            break;
                        case EcgV2:
                            if (noRN || IsBreaked(ECGElectrode.C2))
                                ZeroLead(i);
                            break;
                        case EcgV3:
                            if (noRN || IsBreaked(ECGElectrode.C3))
                                ZeroLead(i);
                            break;
                        case EcgV4:
                            if (noRN || IsBreaked(ECGElectrode.C4))
                                ZeroLead(i);
                            break;
                        case EcgV5:
                            if (noRN || IsBreaked(ECGElectrode.C5))
                                ZeroLead(i);
                            break;
                        case EcgV6:
                            if (noRN || IsBreaked(ECGElectrode.C6))
                                ZeroLead(i);
                            break;
                        case EcgV7:
                            if (noRN || IsBreaked(ECGElectrode.C7))
                                ZeroLead(i);
                            break;
                        case EcgV8:
                            if (noRN || IsBreaked(ECGElectrode.C8))
                                ZeroLead(i);
                            break;
                        case SystemV3R_V6:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.C1) || IsBreaked(ECGElectrode.C3) || IsBreaked(ECGElectrode.C4))
                                ZeroLead(i);
                            break;
                        case SystemV5R_V6L:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.F) || IsBreaked(ECGElectrode.C5) || IsBreaked(ECGElectrode.C6))
                                ZeroLead(i);
                            break;
                        case SystemV2R_V5L:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.C1) || IsBreaked(ECGElectrode.C2) || IsBreaked(ECGElectrode.C3) || IsBreaked(ECGElectrode.C4) || IsBreaked(ECGElectrode.C5))
                                ZeroLead(i);
                            break;
                        case SystemRV2:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.C1))
                                ZeroLead(i);
                            break;
                        case SystemRV3:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.C2))
                                ZeroLead(i);
                            break;
                        case SystemRV4:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.C3))
                                ZeroLead(i);
                            break;
                        case SystemRV5:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.C4))
                                ZeroLead(i);
                            break;
                        case SystemRV6:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.C5))
                                ZeroLead(i);
                            break;
                        case SystemRV7:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.C6))
                                ZeroLead(i);
                            break;
                        case SystemRV8:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.C7))
                                ZeroLead(i);
                            break;
                        case SystemRV9:
                            if (IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.C8))
                                ZeroLead(i);
                            break;
                    }

                    // Runs only while N is intact, after the standard rules, so a subclass can
                    // blank extra channels of its own.
                    ZeroSpecificLeads(subType, i);

                }
            }
        }

        protected virtual void ZeroSpecificLeads(CurveSubType curveSubType, int leadNumber) { }

        /// <summary>
        /// Sets the channel's break flag and overwrites its samples with zeros in place.
        /// </summary>
        protected void ZeroLead(int index)
        {
            leadBreaks[index] = true;
            for (int j = 0; j < OutBuffer[index].Length; j++)
            {
                OutBuffer[index][j] = 0.0f;
            }
        }

        #endregion
    }

    /// <summary>
    /// Thrown by the state checks (CheckActive, CheckNoActive, CheckNoTransmit) and by the
    /// MonitoringMode setter.
    /// </summary>
    public class ECGDeviceException : Exception
    {
        public ECGDeviceException(String message) : base(message) { }
    }

}
