using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;



namespace MelraVex.DalvaLix.PneumoDetector.Mobile
{
    /// <summary>
    /// Детектор дыхания в остром периоде (по реальному потоку СПАП, 25 Гц).
    /// </summary>
    public class RespDetectorOnLineMobile_Extended : Common.OnlineAnalyzer1D<float>
    {
        /// <summary>
        /// Breath events kept for the rate estimate; only the last 50 s (by shifted event time) are
        /// kept once a recalculation runs.
        /// </summary>
        private List<RDEventArgs> brList;
        private double breathRate;
        private RespDetectorOnLineMobile respDetector;
        /// <summary>
        /// Converts the incoming stream from SamplingRate to the fixed 25 Hz rate that the filters
        /// and the inner detector run at.
        /// </summary>
        private RudimentaryLinearResampler_Float resampler;
        /// <summary>
        /// Обработчик события детектора дыхания.
        /// </summary>
        public event RespDetectEvent OnRespDetectEvent;
        /// <summary>
        /// Текущие значения ЧД [/мин].
        /// </summary>
        private double BreathRate
        {
            set { breathRate = value; }
        }
        protected Common.SequenceOneSampleOnlineFilter SequenceFilter { get; private set; }
        protected float[] SignalBuffer { get; private set; }
        protected int SamplesDelay { get; private set; }
        protected float SamplingRate { get; private set; }
        protected float[] ResampledPackageBuffer { get; private set; }
        protected int FilteredCount { get; private set; }
        /// <summary>
        /// Filtered 25 Hz curve, led by SamplesDelay zeros so that index i lines up with the event
        /// time i / 25 s.
        /// </summary>
        public List<float> FCurve;
        /// <summary>
        /// Извлекает фильтр последовательностей отсчетов.
        /// </summary>
        /// <param name="frequency">Частота дискретизации сигнала [Гц].</param>
        /// <returns>Фильтр последовательностей отсчетов.</returns>
        protected virtual Common.SequenceOneSampleOnlineFilter GetSequenceFilter(float frequency)
        {
            // The design is done for the frequency passed in, which Init always gives as 25.
            double[][] coefs = ButterworthIIRF_Designing.GetCoefficients_1_Standard(FilterType.LowPass, 1, 1, frequency, 0.05);
            Common.IOneSampleOnlineFilter[] filters = new Common.IOneSampleOnlineFilter[]
            {
                new Common.OnlineMedianFilter(frequency, 6),
                new Common.OneSampleOnlineIIRFilterSequenceAdapter(frequency, coefs)
            };
            return new Common.SequenceOneSampleOnlineFilter(frequency, filters);
        }
        /// <summary>
        /// Инициализация полей.
        /// </summary>
        protected void Init()
        {
            brList = new List<RDEventArgs>();
            // SamplingRate must already be set, so the constructor assigns it before calling Init.
            // For example, 100 Hz input gives a ratio of 4.
            resampler = new RudimentaryLinearResampler_Float((Rational)(double)(SamplingRate / 25f));
            // respDetector must be created before Init, or this subscription fails.
            respDetector.OnRespDetectEvent += RespDetector_OnRespDetectEvent;
            SignalBuffer = new float[4096];
            // Holds one resampled package. The package is at most PortionSize input samples, so
            // its output length stays well under 4096 when input is at or above 25 Hz.
            ResampledPackageBuffer = new float[4096];
            FilteredCount = 0;
            // Called from Init, which runs inside the base-class constructor chain, so a subclass
            // override must not rely on its own instance fields.
            SequenceFilter = GetSequenceFilter(25);
            // Time in seconds of the input samples the base analyzer drops at the start. At 100 Hz
            // that is 50 / 100 = 0.5 s.
            float td = IgnoreSamplesCount / SamplingRate;
            // Total lag, expressed in 25 Hz samples, between an event and the input that caused
            // it. Example: 0.24 s median delay plus 0.5 s skip plus the IIR delay d gives (int)(25
            // × (0.74 + d)), truncated.
            SamplesDelay = (int)(25 * (SequenceFilter.Delay + td));
            FCurve = new List<float>();
            // Math.Abs keeps the zero padding non-negative even if the summed filter delay is
            // negative.
            for (int i = 0; i < Math.Abs(SamplesDelay); i++)
                FCurve.Add(0);
        }
        /// <summary>
        /// Рассчитывает текущие значения ЧД.
        /// </summary>
        /// <param name="e">Аргументы последнего события дыхательного ритма.</param>
        double lastBrRecalcTime = -1;
        /// <summary>
        /// Derives the rate from the mean interval between breath events. Other event types are
        /// ignored.
        /// </summary>
        protected virtual void UpdateBreathRate(RDEventArgs e)
        {
            if (e.EventType == RDEventType.breath)
            {
                brList.Add(e);
                // Recalculates at most once per 5 s of event time and needs at least two breaths.
                // The first breath after construction always passes, because lastBrRecalcTime
                // starts at -1.
                if (brList.Count > 1 && (brList.Last().Time - lastBrRecalcTime > 5))
                {
                    lastBrRecalcTime = brList.Last().Time;
                    if (brList.Count == 0) { return; }
                    double lastCloudTime = brList.Last().Time;
                    double lastTime = lastCloudTime - 50;
                    // Drops events older than 50 s before the newest one, but always keeps at
                    // least one event.
                    while (brList.Count > 1)
                    {
                        if (brList[0].Time < lastTime) brList.RemoveAt(0);
                        else break;
                    }
                    if (brList.Count > 1)
                    {
                        double avg = 0;
                        // The mean interval equals (last − first) / (n − 1). Example: breaths at
                        // 0, 4 and 8 s give an average of 4 s and a rate of 60 / 4 = 15 per
                        // minute.
                        for (int i = 1; i < brList.Count; i++)
                        {
                            avg += brList[i].Time - brList[i - 1].Time;
                        }
                        avg /= brList.Count - 1;
                        double res = 60 / avg;
                        BreathRate = res;

                    }
                }
            }
        }
        /// <summary>
        /// Обработчик события детектора.
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший событие.</param>
        /// <param name="e">Аргументы события.</param>
        private void RespDetector_OnRespDetectEvent(object sender, RDEventArgs e)
        {
            // Moves the event from detector time to input time by the whole filter chain and skip
            // delay, converted at 25 Hz.
            float td = SamplesDelay / 25f;
            RDEventArgs ea = new RDEventArgs(e.EventType, e.Time + td, e.Amplitude);
            // The rate is updated from the shifted event before subscribers are notified, so
            // handlers see a rate that already includes this event.
            UpdateBreathRate(ea);
            OnRespDetectEvent?.Invoke(sender, ea);
        }
        /// <summary>
        /// Проводит анализ указанного массива данных.
        /// </summary>
        /// <param name="respSignal">Массив данных.</param>
        protected override void Analyze(float[] respSignal)
        {
            if (respSignal.Length == 0)
                return;
            // Resamples to 25 Hz. outCount can be 0 when the package is too short to produce a
            // resampled sample.
            int outCount = resampler.DoFilter(respSignal, ResampledPackageBuffer, 0, 0, respSignal.Length);
            if (outCount > 0)
            {
                float[] rPackage = new float[outCount];
                Array.Copy(ResampledPackageBuffer, 0, rPackage, 0, outCount);
                for (int i = 0; i < rPackage.Length; i++)
                {
                    // Returns null while any filter stage is still filling its window, so the
                    // first samples after start produce no output.
                    float? result = SequenceFilter.DoFilter(rPackage[i]);
                    if (result.HasValue)
                    {
                        // Filtered samples build up across calls until more than 25 (over 1 s) are
                        // available.
                        SignalBuffer[FilteredCount] = result.Value;
                        FilteredCount++;
                    }
                }
                // The inner detector is only fed batches of at least 26 samples. Anything smaller
                // waits for the next package.
                if (FilteredCount > 25)
                {
                    float[] package = new float[FilteredCount];
                    Array.Copy(SignalBuffer, 0, package, 0, FilteredCount);
                    // A fresh copy is passed because SignalBuffer is overwritten on the next
                    // batch.
                    respDetector.DoDetect(package);
                    FilteredCount = 0;

                    for (int i = 0; i < package.Length; i++)
                        FCurve.Add(package[i]);
                }
            }
        }
        /// <summary>
        /// Инициализирует новый экземпляр класса RespDetectorOnLineMobile_Extended.
        /// </summary>
        /// <param name="frequency">Частота дискретизации сигнала [Гц].</param>
        /// <param name="respDelay">Задержка базы данных [сек].</param>
        /// <param name="type">Тип сигнала [опорный/нетипичный].</param>

        public RespDetectorOnLineMobile_Extended(float frequency, int respDelay, RespirationDetectorType type)
            : base((int)frequency / 4, (int)frequency / 2)
        {
            // The inner detector always works at 25 Hz, whatever the input rate.
            respDetector = new RespDetectorOnLineMobile(25, respDelay, type);
            SamplingRate = frequency;
            Init();
        }
    }
}
//#######################################################################

//#######################################################################
namespace MelraVex.DalvaLix.PneumoDetector.Mobile.Common.Detectors
{
    public enum ActivityType
    {
        Static = 0,
        Dynamic = 1
    }

    /// <summary>
    /// Classifies each analysed portion as Static or Dynamic from its mean value, and keeps a
    /// bounded, time-stamped history of those decisions.
    /// </summary>
    public class ActivityDetector : Common.OnlineAnalyzer1DR_Float
    {
        private double updateTime;
        private LinkedList<Tuple<double, ActivityType>> history;
        protected ActivityType Mode { get; set; }
        protected long CurrentSamplesCount { get; private set; }
        protected int HistorySize { get; set; }
        public double ActivityThreshold { get; protected set; }
        /// <summary>
        /// Получить режим детектора в заданное время.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public ActivityType GetMode(double time)
        {
            // Returns the mode of the history entry closest in time. On ties the earliest entry
            // wins, and an empty history gives Static.
            double best = double.MaxValue;
            Tuple<double, ActivityType> bestR = null;
            foreach (var r in history)
            {
                double dist = Math.Abs(r.Item1 - time);
                if (dist < best)
                {
                    best = dist;
                    bestR = r;
                }
            }
            return bestR?.Item2 ?? ActivityType.Static;
        }
        protected double UpdateTime { set { updateTime = value; } }
        protected void AddToHistory()
        {
            // The timestamp is the end of the portion, in seconds at the resampled rate.
            history.AddLast(new Tuple<double, ActivityType>(CurrentSamplesCount / SamplingRate, Mode));
            // Only the newest HistorySize entries are kept, so older times map to the oldest entry
            // that remains.
            if (history.Count > HistorySize)
                history.RemoveFirst();
        }
        /// <summary>
        /// Инициализирует новый экземпляр класса ActivityDetector.
        /// </summary>
        /// <param name="samplingRate">Исходная частота дискретизации (до преобразования).</param>
        /// <param name="resamplingRate">Частота дискретизации до которой осуществляется передискретизация.</param>
        /// <param name="activityThreshold">Порог активности.</param>
        /// <param name="updateTime">Время обновления.</param>
        /// <param name="historySize">Размер хранимой истории (в полуминутах).</param>
        public ActivityDetector(double samplingRate, double resamplingRate, double activityThreshold, double updateTime = 1.0, int historySize = 60):
            base(samplingRate, resamplingRate, (int)resamplingRate, 0, 65536)
        {
            HistorySize = historySize;
            UpdateTime = updateTime;
            ActivityThreshold = activityThreshold;
            Mode = ActivityType.Static;
            history = new LinkedList<Tuple<double, ActivityType>>();
        }
        /// <summary>
        /// Проводит анализ указанного массива данных.
        /// </summary>
        /// <param name="package">Массив данных.</param>
        protected override void Analyze(float[] package)
        {
            CurrentSamplesCount += package.Length;
            // Plain mean, not an absolute or squared value, so negative samples lower the
            // activity. The package is never empty, because Stop only analyses a partial portion
            // when it holds data.
            float activity = package.Sum() / package.Length;
            // Strictly above the threshold counts as Dynamic, so a value equal to the threshold
            // stays Static.
            Mode = activity > ActivityThreshold ? ActivityType.Dynamic : ActivityType.Static;
            AddToHistory();
        }
    }

}
namespace MelraVex.DalvaLix.PneumoDetector.Mobile.Common.Detectors
{
using MelraVex.MathLib.Filters;
    /// <summary>
    /// Детектор дыхания в остром периоде (по реальному потоку СПАП, 25 Гц) для динамического режима (много движений, шум).
    /// </summary>
    public class RespDetectorDynamicMode : RespDetectorOnLineMobile_Extended
    {
        /// <summary>
        /// Извлекает фильтр последовательностей отсчетов.
        /// </summary>
        /// <param name="frequency">Частота дискретизации сигнала [Гц].</param>
        /// <returns>Фильтр последовательностей отсчетов.</returns>
        protected override Common.SequenceOneSampleOnlineFilter GetSequenceFilter(float frequency)
        {
            // The dynamic chain adds a wider median (radius 14) between the low-pass and high-pass
            // stages. All four delays add into SamplesDelay, so this mode shifts events later.
            double[][] coefsL = ButterworthIIRF_Designing.GetCoefficients_1_Standard(FilterType.LowPass, 1, 1, frequency, 0.1);
            double[][] coefsH = ButterworthIIRF_Designing.GetCoefficients_1_Standard(FilterType.HighPass, 1, 2, frequency, 0.7);
            Common.IOneSampleOnlineFilter[] filters = new Common.IOneSampleOnlineFilter[]
            {
                new Common.OnlineMedianFilter(frequency, 2),
                new Common.OneSampleOnlineIIRFilterSequenceAdapter(frequency, coefsL),
                new Common.OnlineMedianFilter(frequency, 14),
                new Common.OneSampleOnlineIIRFilterSequenceAdapter(frequency, coefsH)
            };
            return new Common.SequenceOneSampleOnlineFilter(frequency, filters);
        }
        /// <summary>
        /// Инициализирует новый экземпляр класса RespDetectorDynamicMode.
        /// </summary>
        /// <param name="frequency">Частота дискретизации сигнала [Гц].</param>
        /// <param name="respDelay">Задержка базы данных [сек].</param>
        /// <param name="type">Тип сигнала [опорный/нетипичный].</param>
        public RespDetectorDynamicMode(float frequency, int respDelay, RespirationDetectorType type): base(frequency, respDelay, type)
        {
        }
    }//class
}
namespace MelraVex.DalvaLix.PneumoDetector.Mobile.Common.Detectors
{
    /// <summary>
    /// Детектор дыхания в остром периоде (по реальному потоку СПАП, 25 Гц) для статического режима.
    /// </summary>
    public class RespDetectorStaticMode : RespDetectorOnLineMobile_Extended
    {
        /// <summary>
        /// Извлекает фильтр последовательностей отсчетов.
        /// </summary>
        /// <param name="frequency">Частота дискретизации сигнала [Гц].</param>
        /// <returns>Фильтр последовательностей отсчетов.</returns>
        protected override Common.SequenceOneSampleOnlineFilter GetSequenceFilter(float frequency)
        {
            // The static chain uses a higher low-pass cutoff and only a short median, so it has
            // less delay than the dynamic chain.
            double[][] coefsL = ButterworthIIRF_Designing.GetCoefficients_1_Standard(FilterType.LowPass, 1, 1, frequency, 0.25);
            double[][] coefsH = ButterworthIIRF_Designing.GetCoefficients_1_Standard(FilterType.HighPass, 1, 2, frequency, 1.5);
            Common.IOneSampleOnlineFilter[] filters = new Common.IOneSampleOnlineFilter[]
            {
                new Common.OnlineMedianFilter(frequency, 3),
                new Common.OneSampleOnlineIIRFilterSequenceAdapter(frequency, coefsL),
                new Common.OneSampleOnlineIIRFilterSequenceAdapter(frequency, coefsH)
            };
            return new Common.SequenceOneSampleOnlineFilter(frequency, filters);
        }
        /// <summary>
        /// Инициализирует новый экземпляр класса RespDetectorStaticMode.
        /// </summary>
        /// <param name="frequency">Частота дискретизации сигнала [Гц].</param>
        /// <param name="respDelay">Задержка базы данных [сек].</param>
        /// <param name="type">Тип сигнала [опорный/нетипичный].</param>
        public RespDetectorStaticMode(float frequency, int respDelay, RespirationDetectorType type) : base(frequency, respDelay, type)
        {
        }
    }
}
