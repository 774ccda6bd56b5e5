using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;



//#######################################################################
namespace MelraVex.DalvaLix.PneumoDetector.Mobile.Common
{
    /// <summary>
    /// Дискретный фильтр последовательностей отсчетов ограниченной длины с задержкой G.
    /// </summary>
    public interface IOneSampleOnlineFilter
    {
        /// <summary>
        /// Получает задержку фильтра.
        /// </summary>
        double Delay { get; }
        /// <summary>
        /// Осуществляет фильтрацию одного значения fx[n] (обрабатывает очередной отсчет последовательности {x[n]}).
        /// </summary>
        /// <param name="value">Входное значение fx[n].</param>
        /// <returns>Значение fy[n] (если доступно), иначе null.</returns>
        float? DoFilter(float value);
    }
}
//#######################################################################
namespace MelraVex.DalvaLix.PneumoDetector.Mobile.Common
{
    /// <summary>
    /// Adapts a block IIR filter to one-sample-at-a-time use. Delay is taken from the filter and is
    /// summed with the medians' delays in seconds.
    /// </summary>
    class OneSampleOnlineIIRFilterSequenceAdapter : IOneSampleOnlineFilter
    {
        protected OnlineIIRFilter_Float Filter { get; }
        protected float[] FilterOut { get; }
        public double Delay { get; }
        private readonly double samplingRate;
        public OneSampleOnlineIIRFilterSequenceAdapter(double samplingRate, double[][] coefs)
        {
            this.samplingRate = samplingRate;
            // The single-element output buffer is reused on every call, so the returned value must
            // be read before the next call.
            Filter = new OnlineIIRFilter_Float(coefs, 0);
            Delay = Filter.TimeDelay;
            FilterOut = new float[1];
        }
        public float? DoFilter(float value)
        {
            // Gives null whenever the block filter writes no output for this input.
            return Filter.DoFilter(new float[] { value }, FilterOut, 0, 1) > 0 ? FilterOut[0] : (float?)null;
        }
    }
}
//#######################################################################
namespace MelraVex.DalvaLix.PneumoDetector.Mobile.Common
{
    /// <summary>
    /// Фильтр медиана для дискретных последовательностей отсчетов ограниченной длины
    /// (объем обрабатываемого массива = 2 * LwndRadius + 1) с задержкой LwndRadius / SamplingRate.
    /// </summary>
    class OnlineMedianFilter : IOneSampleOnlineFilter
    {
        /// <summary>
        /// Получает задержку фильтра.
        /// </summary>
        public double Delay { get; }
        /// <summary>
        /// Получает радиус окна [отсчеты].
        /// </summary>
        protected int LwndRadius { get; }
        /// <summary>
        /// Values sorted in ascending order. Each is tagged with its arrival number, so the oldest
        /// can be found for eviction.
        /// </summary>
        protected SortedWindow SWindow;
        /// <summary>
        /// Инициализирует новый экземпляр класса OnlineMedianFilter.
        /// </summary>
        /// <param name="samplingRate">Частота дискретизации [Гц].</param>
        /// <param name="radius">Радиус окна [чис. откс.].</param>
        public OnlineMedianFilter(double samplingRate, int radius)
        {
            // The centred median lags by the radius. Example: radius 6 at 25 Hz gives 0.24 s.
            Delay = radius / samplingRate;
            LwndRadius = radius;
            SWindow = new SortedWindow(2 * LwndRadius + 1);
        }
        /// <summary>
        /// Осуществляет нерекурсивную фильтрацию одного значения fx[n] (обрабатывает очередной отсчет последовательности {x[n]}).
        /// </summary>
        /// <param name="value">Входное значение fx[n].</param>
        /// <returns>Значение fy[n] (если доступно), иначе null.</returns>
        public float? DoFilter(float value)
        {
            // Once the window is full, the element at index radius is the middle one of the 2r + 1
            // values, which is the median. Before that it returns null.
            return SWindow.Write(value) ? SWindow[LwndRadius] : (float?)null;
        }
        /// <summary>
        /// Представляет упорядоченное окно ограниченной ширины для значений типа Single.
        /// </summary>
        internal class SortedWindow
        {
            protected LinkedList<Tuple<long, float>> Buffer { get; }
            protected long SamplesCount { get; private set; }
            /// <summary>
            /// Получает значение по указанному номеру /
            /// индексу (в порядке с первого по последний) в упорядоченном окне.
            /// </summary>
            /// <param name="index">Номер /индекс.</param>
            /// <returns>Значение по указанному номеру /индексу.</returns>
            public float this[int index] { get { return Buffer.ElementAt(index).Item2; } }
            /// <summary>
            /// Получает глубину окна [чис. откс.].
            /// </summary>
            public int WindowSize { get; }
            /// <summary>
            /// Инициализирует новый экземпляр класса OnlineMedianFilter.SortedWindow.
            /// </summary>
            /// <param name="windowSize">Глубина окна [чис. откс.].</param>
            public SortedWindow(int windowSize)
            {
                WindowSize = windowSize;
                Buffer = new LinkedList<Tuple<long, float>>();
                SamplesCount = 0;
            }
            /// <summary>
            /// Осуществляет запись указанного значения в окно.
            /// </summary>
            /// <param name="value">Записываемое значение.</param>
            /// <returns>true, если после записи окно заполнено, иначе - false.</returns>
            public bool Write(float value)
            {
                // The arrival number, not the value, decides which element is evicted.
                var t = new Tuple<long, float>(SamplesCount, value);
                SamplesCount++;
                // Appending at the tail covers the empty window and any new maximum.
                if (Buffer.Count == 0 || t.Item2 > Buffer.Last.Value.Item2)
                    Buffer.AddLast(t);
                else
                {
                    LinkedListNode<Tuple<long, float>> rNode = Buffer?.First;
                    // Stops at the first value that is not smaller, so an equal value is placed
                    // before the existing equal values.
                    while (rNode != null && t.Item2 > rNode.Value.Item2)
                        rNode = rNode.Next;
                    if (rNode != null)
                        Buffer.AddBefore(rNode, t);
                }
                // Eviction happens after insertion, so the window briefly holds WindowSize + 1
                // elements.
                RemoveFirst();
                // Reports true from the moment the window first fills, and on every call after
                // that.
                return Buffer.Count >= WindowSize;
            }
            /// <summary>
            /// Удаляет элемент окна с наименьшим номером (самый ранний).
            /// </summary>
            private void RemoveFirst()
            {
                if (Buffer.Count > WindowSize)
                {
                    LinkedListNode<Tuple<long, float>> rNode = Buffer.First;
                    // Linear search for the smallest arrival number, because the list is ordered
                    // by value rather than by age.
                    for (LinkedListNode<Tuple<long, float>> ctrlNode = rNode.Next; ctrlNode != null; ctrlNode = ctrlNode.Next)
                    {
                        if (ctrlNode.Value.Item1 < rNode.Value.Item1)
                            rNode = ctrlNode;
                    }
                    Buffer.Remove(rNode);
                }
            }
        }
    }
}
//#######################################################################
namespace MelraVex.DalvaLix.PneumoDetector.Mobile.Common
{
    /// <summary>
    /// Инициализирует новый экземпляр класса SequenceOneSampleOnlineFilter для одиночного отсчета
    /// и выполняет оеперации по обработке непрерывного сигнала (к обрабатываемой последовательности
    /// применяется набор фильтров, образующих "конвейер").
    /// </summary>
    public class SequenceOneSampleOnlineFilter : IOneSampleOnlineFilter
    {
        /// <summary>
        /// Получает задержку фильтра.
        /// </summary>
        public double Delay { get; }
        /// <summary>
        /// Получает последовательность применяемых фильтров.
        /// </summary>
        protected IOneSampleOnlineFilter[] Filters { get; }
        private readonly double samplingRate;
        /// <summary>
        /// Инициализирует новый экземпляр класса SequenceOneSampleOnlineFilter для одиночного отсчета.
        /// </summary>
        /// <param name="samplingRate">Частота дискретизации [Гц].</param>
        /// <param name="filters">Последовательность применяемых фильтров.</param>
        public SequenceOneSampleOnlineFilter(double samplingRate, IOneSampleOnlineFilter[] filters)
        {
            this.samplingRate = samplingRate;
            // A shallow copy of the array: later changes to the caller's array do not change the
            // chain, but the filter objects themselves are shared.
            Filters = (IOneSampleOnlineFilter[])filters.Clone();
            // The chain's delay is the sum of its stages' delays in seconds, which the detector
            // converts to its sample offset.
            Delay = Filters.Sum(x => x.Delay);
        }
        /// <summary>
        /// Осуществляет фильтрацию одного значения fx[n] (обрабатывает очередной отсчет последовательности {x[n]}).
        /// </summary>
        /// <param name="value">Входное значение fx[n].</param>
        /// <returns>Значение fy[n] (если доступно), иначе null.</returns>
        public float? DoFilter(float value)
        {
            float? result = null;
            for (int i = 0; i < Filters.Length; i++)
            {
                // Each stage takes the previous stage's output, so the order of the array defines
                // the pipeline.
                result = Filters[i].DoFilter(value);
                // A null from any stage ends the pass and the whole chain returns null for this
                // sample. Later stages do not advance on that sample.
                if (result.HasValue)
                    value = result.Value;
                else
                    break;
            }
            return result;
        }
    }
}
//#######################################################################
namespace MelraVex.DalvaLix.PneumoDetector.Mobile.Common
{
    /// <summary>
    /// Исследует сигнальные значения при онлайн-воссоздании.
    /// </summary>
    /// <typeparam name="T">Тип сигнального значения.</typeparam>
    public abstract class OnlineAnalyzer1D<T>
    {
        /// <summary>
        /// One reused portion buffer. Analyze must not keep a reference to it, because it is
        /// overwritten after the call.
        /// </summary>
        private T[] buffer;
        //размер обрабатываемого сигнального массива при анализе (кол-во отсчетов измерений)
        /// <summary>
        /// Выполняет работу анализатора.
        /// </summary>
        /// <param name="package">Пакет значений.</param>
        protected abstract void Analyze(T[] package);
        int _bufIndex;
        /// <summary>
        /// Получает или задает объем пакета при анализе [отсчеты].
        /// </summary>
        protected int PortionSize { get; }
        /// <summary>
        /// Допустимое время для запаздывних фильтров, чтобы не генерировались сигнальные артефакты на 
        /// левом конце пакета [отсчеты].
        /// </summary>
        protected int IgnoreSamplesCount { get; }
        /// <summary>
        /// Инициализирует новый экземпляр класса OnlineAnalyzer.
        /// </summary>
        /// <param name="portionSize">Объем обрабатываемого пакета [чис. откс.].</param>
        /// <param name="ignoreSamplesCount">Допустимое время для запаздывних фильтров, чтобы не
        /// генерировались сигнальные артефакты на левом конце пакета [чис. откс.].</param>
        protected OnlineAnalyzer1D(int portionSize, int ignoreSamplesCount = 0)
        {
            PortionSize = portionSize;
            IgnoreSamplesCount = ignoreSamplesCount;
            // portionSize must be positive, or the index never equals PortionSize and the buffer
            // write goes out of range.
            buffer = new T[portionSize];
        }
        /// <summary>
        /// Получает объем обработанной (отсчетов) на данный момент исходной последовательности (с учетом фильтров IOnlineFilter).
        /// </summary>
        protected long Count { get; private set; }
        /// <summary>
        /// Проводит добавление пакета значений на вход анализатора (объем добавляемого пакета может отличаться от объема
        /// обрабатываемого пакета).
        /// </summary>
        /// <param name="package">Пакет значений.</param>
        public virtual void AppendPackage(T[] package)
        {
            for (int i = 0; i < package.Length; i++)
            {
                // Count starts at 0, so the first ignoreSamplesCount + 1 samples are dropped.
                // Example: 50 drops samples 0 to 50.
                if (Count > IgnoreSamplesCount)
                {
                    buffer[_bufIndex] = package[i];
                    _bufIndex++;
                    if (_bufIndex == PortionSize)
                    {
                        // Analyze is called once for every PortionSize accepted samples, possibly
                        // several times within one AppendPackage call.
                        Analyze(buffer);
                        _bufIndex = 0;
                    }
                }
                Count++;
            }
        }
        /// <summary>
        /// Проводит добавление пакета значений на вход анализатора (объем добавляемого пакета может отличаться от объема
        /// обрабатываемого пакета).
        /// </summary>
        /// <param name="package">Пакет значений.</param>
        /// <param name="index">Индекс в исходном пакете значений, с которого требуется начать добавление данных.</param>
        /// <param name="count">Количество значений, которые необходимо добавить.</param>
        public virtual void AppendPackage(T[] package, int index, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Uses the same skip rule and counter as the single-array overload, so the two can
                // be mixed on one stream.
                if (Count > IgnoreSamplesCount)
                {
                    buffer[_bufIndex] = package[i + index];
                    _bufIndex++;
                    if (_bufIndex == PortionSize)
                    {
                        Analyze(buffer);
                        _bufIndex = 0;
                    }
                }
                Count++;
            }
        }
        /// <summary>
        /// Останавливает работу анализатора и обрабатывает оставшиеся данные.
        /// </summary>
        public virtual void Stop()
        {
            // Passes the partial tail as a shorter, separate copy. Count is left unchanged, so
            // appending after Stop continues the same stream.
            if (_bufIndex > 0)
            {
                T[] lastPackage = new T[_bufIndex];
                Array.Copy(buffer, 0, lastPackage, 0, _bufIndex);
                Analyze(lastPackage);
                _bufIndex = 0;
            }
        }
    }
}
//#######################################################################
namespace MelraVex.DalvaLix.PneumoDetector.Mobile.Common
{
    /// <summary>
    /// Исследует сигнальные значения при онлайн-воссоздании с изменением частоты дискретизации.
    /// </summary>
    public abstract class OnlineAnalyzer1DR_Float : OnlineAnalyzer1D<float>
    {
        /// <summary>
        /// Получает исходную частоту дискретизации (до преобразования).
        /// </summary>
        protected double SourceSamplingRate { get; }
        /// <summary>
        /// Получает частоту дискретизации после преобразования (до которой осуществлена передискретизация).
        /// </summary>
        protected double SamplingRate { get; }
        RudimentaryLinearResampler_Float resampler;
        float[] resampledPackageBuffer;
        /// <summary>
        /// Инициализирует новый экземпляр класса OnlineAnalyzer1DR.
        /// </summary>
        /// <param name="samplingRate">Исходная частота дискретизации (до преобразования).</param>
        /// <param name="newSamplingRate">Частота дискретизации до которой осуществляется передискретизация.</param>
        /// <param name="portionSize">Объем обрабатываемого пакета [чис. откс.].</param>
        /// <param name="ignoreSamplesCount">Допустимое время для запаздывних фильтров, чтобы не
        /// генерировались сигнальные артефакты на левом конце пакета [чис. откс.].</param>
        /// <param name="resamplerBufferSize">Объем буфера фильтра реконструкции.</param>
        protected OnlineAnalyzer1DR_Float(double samplingRate, double newSamplingRate, int portionSize,
            int ignoreSamplesCount = 0, int resamplerBufferSize = 65536)
            : base(portionSize, ignoreSamplesCount)
        {
            SourceSamplingRate = samplingRate;
            SamplingRate = newSamplingRate;
            // Resampling is skipped when the rates are equal, and packages then go straight to the
            // base class.
            if (Math.Abs(samplingRate - newSamplingRate) > float.Epsilon)
            {
                // The ratio is source over target. For example, 100 Hz to 25 Hz gives 4.
                resampler = new RudimentaryLinearResampler_Float((Rational)(SourceSamplingRate / SamplingRate));
                resampledPackageBuffer = new float[resamplerBufferSize];
            }
        }
        /// <summary>
        /// Проводит добавление пакета значений на вход анализатора (объем добавляемого пакета может отличаться от объема
        /// обрабатываемого пакета).
        /// </summary>
        /// <param name="package">Пакет значений.</param>
        public override void AppendPackage(float[] package)
        {
            if (resampler != null)
            {
                // The output buffer only grows, sized to the resampler's worst case for this input
                // length.
                int outLength = resampler.GetSufficientDstLength(package.Length);
                if (outLength > resampledPackageBuffer.Length)
                    Array.Resize(ref resampledPackageBuffer, outLength);
                // Only the outCount produced samples are forwarded. The rest of the buffer keeps
                // stale data.
                int outCount = resampler.DoFilter(package, resampledPackageBuffer, 0, 0, package.Length);
                if (outCount > 0)
                    base.AppendPackage(resampledPackageBuffer, 0, outCount);
            }
            else
                base.AppendPackage(package);
        }
        /// <summary>
        /// Проводит добавление пакета значений на вход анализатора (объем добавляемого пакета может отличаться от объема
        /// обрабатываемого пакета).
        /// </summary>
        /// <param name="package">Пакет значений.</param>
        /// <param name="index">Индекс в исходном пакете значений, с которого требуется начать добавление данных.</param>
        /// <param name="count">Количество значений, которые необходимо добавить.</param>
        public override void AppendPackage(float[] package, int index, int count)
        {
            if (resampler != null)
            {
                int outLength = resampler.GetSufficientDstLength(count);
                if (outLength > resampledPackageBuffer.Length)
                    Array.Resize(ref resampledPackageBuffer, outLength);
                int outCount = resampler.DoFilter(package, resampledPackageBuffer, index, 0, count);
                if (outCount > 0)
                    base.AppendPackage(resampledPackageBuffer, 0, outCount);
            }
            else
                base.AppendPackage(package, index, count);
        }
    }
}
