namespace MelraVex.DalvaLix.PneumoDetector.Mobile
{
	using MelraVex.MathLib;
	using MelraVex.MathLib.Filters;
	using MelraVex.MathLib.Resampling;

	using System.Collections.Generic;

	public delegate void RespDetectEvent(object sender, RDEventArgs e);

	/// <summary>
	/// Класс, реализующий детектор вдохов.
	/// </summary>
    public   class RespDetectorOnLineMobile
    {
        /// <summary>
        /// Метод, вызываемый для каждого обнаруженного вдоха.
        /// </summary>
        public event RespDetectEvent OnRespDetectEvent;



        #region Class variables
        // Частота реального сигнала (после фильтрации)
        private float frequency; // Частота квантования 
        /// <summary>
        /// Частота сигнала (не выше 100 Гц).
        /// </summary>
        private float normFreq; // "стандартная частота квантования" - не выше 100 Гц
        // Параметры фильтра
        private float lowHz; // Нижняя граница
        private float hiHz; // Верхняя граница
        // Задержка появления вдоха, определяемого детектором
        private int respDelay;
        // Уровень шумов
        private float amplNoise;

        /// <summary>
        /// Число циклов для расчета амплитуды дыхания.
        /// </summary>
        private int breathCycleNumber; // Число циклов дыхания, по которым определяется
                                  // усредненное значение амплитуды дыхания		 
        int count = 0;
        int countDicim = 0;
        /// <summary>
        /// Время обновления.
        /// </summary>
        private float refreshTime; // Время обновления для данных о вдохах и выдохах

        private float[] buffer; // Буфер для данных о вдохах и выдохах
        private float[] bufferDicim; // Буфер для детектирования (децимированные отсчеты)
        private int maxStep; // Кол-во децимированных отсчетов для однократного поиска


        int prevmax = 0, prevmin = 0; // Предыдущие глобальные экстремумы
        int tick = 0; // Отметка времени последнего очищения буфера
        float maxAmplVal = 0.0f;
        float[] ampls = null; // Буфер амплитуд дыхания
        int currAmplIndex; // Счетчик циклов

        // Текущее значение амплитуды дыхания
        // (можно выводить для индикации)
        float baseAmpl = 0.0f;
        float[] periods = null;
        float basePeriod = 0.0f;
        float minRespAmpl = 0.0f;// Минимальная амплитуда обнаруваемого вдоха
        /// <summary>
        /// Имеется ли контроль пропадания сигнала.
        /// </summary>
        bool IsAlarm; // Контроль пропадания сигнала
        float AlarmTime; // Время пропадания сигнала
        bool AlarmOn; // Канал оборвался - пропало дыхание

        OnLineStepwiseSignalResampler resampler = null; // Ресемплер: Частота дыхания -> Нормальная частота
        OnlineIIRFilter_Float onlineFilter;
		private RespirationDetectorType type;// Тип детектора

		#endregion // Class variables





		#region Constructors

		/// <summary>
		/// Конструктор, ничего не умеющий по умолчанию
		/// </summary>
		/// <param name="Frequency">частота сэмплирования</param>
		/// <param name="RespDelay">задержка подтвержения</param>
		/// <param name="type">Тип детектора</param>
		public RespDetectorOnLineMobile(float Frequency, int RespDelay, RespirationDetectorType type)
		{
			// Defaults: 0.2–1.5 Hz band, no minimum amplitude, noise level 0.2, 10 cycles for
			// averaging, 0.1 s refresh, no signal-loss alarm.
			this.Constructor(Frequency, 0.2f, 1.5f, 0.0f, 0.2f, 10, RespDelay, 0.1f, false, 0.0f, type);
		}

		~RespDetectorOnLineMobile()
		{
		}

		/// <summary>
		/// Инициализация параметров детектора
		/// </summary>
		/// <param name="Frequency">Тактовая частота входного сигнала (Гц)</param>
		/// <param name="LowHz">Нижняя граница диапазона частот дыхания (Гц)</param>
		/// <param name="HiHz">Верхняя граница диапазона частот дыхания (Гц)</param>
		/// <param name="minRespAmpl">Минимальная амплитуда обнаруживаемых вдохов</param>
		/// <param name="AmplNoise">Уровень шумов, относительно которого вырабатывается решающее правило о начале дыхания.</param>
		/// <param name="BreathCycleNumber">Число циклов дыхания, на котором расчитывается текущее значение усредненной амплитуды дыхания.</param>
		/// <param name="RespDelay">Задержка обнаружения вдоха в циклах (0 - никаких задержек).</param>
		/// <param name="RefreshTime">Время обновления данных о вдохах и выдохах (с).</param>
		/// <param name="IsAlarm">Имеется ли контроль пропадания сигнала.</param>
		/// <param name="AlarmTime">Время пропадания сигнала (с).</param>
		/// <param name="type">Тип детектора</param>
		private void Constructor(float Frequency, 
									float LowHz, 
									float HiHz, 
									float minRespAmpl,
									float AmplNoise,									
									int BreathCycleNumber,
									int RespDelay,
									float RefreshTime,
									bool IsAlarm,
									float AlarmTime,
									RespirationDetectorType type)
		{

			// Проверки 
			if (LowHz < 0.0f) 
			{
				throw new System.Exception("Нижняя граница частоты дыхания не может быть отрицательной!");
			}
			if (HiHz <= LowHz) 
			{
				throw new System.Exception("Верхняя граница частоты дыхания не может меньше или равна нижней границе!");
			}
			// The sampling rate must be at least twice the highest breath frequency.
			if (Frequency < 2 * HiHz) 
			{
				throw new System.Exception("Частота квантования не может быть меньше, чем удвоенная максимальная частота дыхания!");
			}
			if (AmplNoise < 0.0f || AmplNoise > 1.0f) 
			{
				throw new System.Exception("Недопустимые значения уровня шумов!");
			}
			if (BreathCycleNumber < 1) 
			{
				throw new System.Exception("Число циклов дыхания, по которым рассчитывается текущая амплитуда дыхания, не может быть меньше 1!");
			}
			if (RespDelay < 0) 
			{
				throw new System.Exception("Задержка детектора во вдохах не может быть отрицательной!");
			}
			if (RefreshTime < 0.0f) 
			{
				throw new System.Exception("Время обновления данных о вдохах и выдохах не может быть отрицательным!");
			}

			this.minRespAmpl = minRespAmpl;
			if (this.minRespAmpl < 0)
				this.minRespAmpl = 0;

			// Присваивание
			amplNoise = AmplNoise;		
			lowHz = LowHz;// Нижняя граница
			// Raises the upper bound by 5%, e.g. 1.5 Hz becomes 1.575 Hz. It widens the windows
			// derived from it.
			hiHz = 1.05f * HiHz; //левый край буфера + 1/F
			breathCycleNumber = BreathCycleNumber;
			respDelay = RespDelay;
			frequency = Frequency;			
			refreshTime = RefreshTime;						

			// Буфер амплитуд дыхания
			ampls = new float[breathCycleNumber];
			periods = new float[breathCycleNumber];

			currAmplIndex = 0;
			tick = 0;

			AlarmOn = false;
			this.AlarmTime = AlarmTime;
			this.IsAlarm = IsAlarm;

			count = 0;
			countDicim = 0;


			this.normFreq = 100.0f;
			if (Frequency < this.normFreq)
				this.normFreq = Frequency;


			// Рассчитывается число новых отсчетов из фильтра,
			// которые должны накопиться перед очередным обновлением поверхности
			this.buffer = new float[System.Convert.ToInt32(2 * RefreshTime * Frequency)];
			// Trimming starts above 118 s of normFreq samples, and each step appends at most
			// maxStep, which is 1 s. Since normFreq never exceeds Frequency, 120 s at Frequency
			// always leaves room.
			this.bufferDicim = new float[System.Convert.ToInt32(120 * Frequency)];
			

			// На каждую секунду накладывается максимум 100 точек
			this.maxStep = System.Convert.ToInt32(1 * this.normFreq);


			this.resampler = new OnLineStepwiseSignalResampler(this.frequency, this.normFreq);


			this.type = type;
			// Создание фильтра
            double[][] CoeffsForStd =
				ButterworthIIRF_Designing.GetCoefficients_1_Standard(FilterType.BandPass, 2, 1, Frequency, 0.05);
			this.onlineFilter = new OnlineIIRFilter_Float(CoeffsForStd, 0.0);
		}

		#endregion // Constructors

		#region Methods
       public void DoDetect(float[] source)
       {
            // Контроль пустого входа
			if (source == null || source.Length == 0)
				return;


			// Фильтрация
			float[] filtredData = new float[source.Length];
			this.onlineFilter.DoFilter(source, filtredData);


			// Добавка

         

			if (this.buffer.Length < this.count + source.Length)
			{
				// Input larger than the buffer grows it, keeping what was already gathered.
				System.Array.Resize<float>(ref this.buffer, this.count + source.Length);
			}
			System.Array.Copy(filtredData, 0, this.buffer, this.count, source.Length);
			this.count += source.Length;
            

			// Периодический вызов расчета
            if (this.count > this.refreshTime * this.frequency)
            {
                SearchBreathStep2(this.buffer, this.count);
                this.count = 0;
            }
            
       }

        private void SearchBreathStep2(float[] source, int count)
        {
            float[] input = source;
            if (this.normFreq < this.frequency)
            {
                // Resampling happens only above 100 Hz, and count then becomes the resampled
                // length.
                input = this.resampler.Resample(source, count);
                count = input.Length;
            }

            if (count > this.maxStep)
            {
                // Кол-во циклов, необходимых для обработки всего массива отсчетов
                int forCount = count / this.maxStep;

                // Цикл для пошагового обнаружения вдохов
                for (int jj = 0; jj < forCount; jj++)
                {
                    this.SearchBreathStep3(input, jj * this.maxStep, this.maxStep);
                }
                // When count is an exact multiple of maxStep, this call adds no samples and only
                // repeats the search.
                this.SearchBreathStep3(input, forCount * this.maxStep,count - forCount * this.maxStep);
            }
            else
            {
                this.SearchBreathStep3(input, 0, count);
            }
        }

        private  void SearchBreathStep3(float[] source, int index, int count)
        {
            // Децимация
            System.Array.Copy(source, index, this.bufferDicim, this.countDicim, count);
            this.countDicim += count;

            // Обнаружение всплесков
            // Выбор порога для обнаружения всплесков величиной 10 % от
            // текущего значения амплитуды дыхания

            float baseVal = this.amplNoise * this.baseAmpl;

            List<int> max;
            List<int> min;

            // The whole decimated buffer is searched again on every step, so peaks already
            // reported are found again. GenerateBreathEvents skips them by comparing each peak
            // with prevmax.
            BasicWithoutIPP.FindPeaksOR(this.bufferDicim, 0, this.countDicim, baseVal, PeaksArroundType.around_20,
                            true, out max, out min);

            if (max.Count > 0)
            {
                this.TestWindow(this.bufferDicim, this.countDicim, max, min);
                // Проверка минимума амплитуды обнаруживаемых вдохов дыхания
                this.RemoveTooSmallRespiration(this.bufferDicim, max, min);

                #region Сигналы "Обрыв канала"
                if (IsAlarm == true && AlarmOn == false)
                {
                    int realTick = this.prevmax;
                    if (max.Count > 0)
                    {
                        realTick = this.tick + max[max.Count - 1];
                    }

                    // The gap since the last peak is counted in normFreq samples. AlarmTime 10 s
                    // at 100 Hz gives 1000.
                    if ((this.tick + this.countDicim - realTick) > this.AlarmTime * this.normFreq)
                    {
                        // Пропал канал дыхания - тревога!
                        if (OnRespDetectEvent != null)
                        {
                            OnRespDetectEvent(this, new RDEventArgs(RDEventType.breakChanelAlarmOn,
                                (float)realTick / this.normFreq, 0.0f));
                        }
                        AlarmOn = true; // Подана тревога по выключению канала
                    }
                }
                else
                {
                    if (max.Count > 0)
                    {
                        int realTick = this.prevmax;
                        if (max.Count > 0)
                        {
                            realTick = this.tick + max[max.Count - 1];
                        }

                        if ((this.tick + this.countDicim - realTick) < this.AlarmTime * this.normFreq)
                        {
                            // Пропавший канал дыхания - восстановился
                            if (OnRespDetectEvent != null)
                            {
                                OnRespDetectEvent(this, new RDEventArgs(RDEventType.breakChanelAlarmOff,
                                    (float)(this.tick + this.countDicim) / this.normFreq, 0.0f));
                            }
                            AlarmOn = false; // Кончилась тревога					
                        }
                    }
                }
                #endregion
				
                this.removeUnreliablePeaks(this.bufferDicim, max, min, this.frequency);

                if (max.Count > 0 && this.respDelay > 0)
				{
					for (int jj = 0, kk = max.Count - 1; kk >= 0; kk--)
					{
						if (jj < this.respDelay)
						{
							max.RemoveAt(kk);
							// The newest respDelay peaks are held back from this pass. Because the
							// buffer is searched again, they are reported on a later step once
							// later peaks confirm them.
							min.RemoveAt(kk + 1);
							jj++;
						}
						else 
							break;
					}
				}

                // Расчет амплитуды дыхания
                this.GenerateBreathEvents(this.bufferDicim, max, min);
            }

            // Проверка на переполнение буфера
            if (this.countDicim > 118 * this.normFreq)
            {
                // Сброс первых отсчетов буфера
				int reserve = System.Convert.ToInt32(30 * this.normFreq); // 60 - не нужно - дыхания - редкие, 2 RRmax задержка
				// This drops 30 s and keeps the rest. At 100 Hz, trimming starts above 11800
				// samples and removes 3000.
				System.Array.Copy(this.bufferDicim, reserve, this.bufferDicim, 0, this.countDicim - reserve);
				// tick counts the samples dropped from the front, so tick plus a buffer index is
				// an absolute sample number at normFreq. Event times divide it by normFreq to give
				// seconds.
				this.tick = this.tick + reserve;
				this.countDicim = this.countDicim - reserve;
            }
        }

		/// <summary>
		/// This is skipped when minRespAmpl is 0, which is what the public constructor passes.
		/// </summary>
		private void RemoveTooSmallRespiration(float[] source, List<int> max, List<int> min)
		{
			// Контроль пустых курв 
			if (max == null || max.Count == 0 || this.minRespAmpl == 0.0f)
				return;

			// Цикл по всплескам
			for (int iii = max.Count - 1; iii >= 0; iii--)
			{
				float ampl1 = source[max[iii]];
				float val1 = source[min[iii]];
				// min[i] and min[i+1] bracket max[i], so min is expected to hold one more entry
				// than max. Every removal drops one peak and one minimum to keep that pairing.
				float val2 = source[min[iii + 1]];
				// Если оба размаха амплитуды слишком малы,
				// то соответствующий всплеск удаляется
				if (ampl1 - val1 < this.minRespAmpl && ampl1 - val2 < this.minRespAmpl)
				{
					max.RemoveAt(iii);
					// Of the two minima around a removed peak, the higher one is dropped and the
					// deeper one is kept as the boundary between the surrounding cycles.
					if (val1 < val2)
					{
						min.RemoveAt(iii + 1);
					}
					else
					{
						min.RemoveAt(iii);
					}
				}
			}
		}

        private void removeUnreliablePeaks(float[] source, List<int> max, List<int> min, 
			float frequency)
		{
			// Удаление всплесков, в которых они минимальны при их некоторых условиях
			const int offsetBeg = 1;
			// Each test compares a peak with the previous peak and minimum, so the first peak is
			// never tested and the loop stops before the last one.
			int maxIndex = offsetBeg;
			int minIndex = offsetBeg;
			// Удаление всплесков
			while (maxIndex < max.Count - offsetBeg)
			{
				// проход по всем всплескам
				bool isNeedDelete = this.bigMinOrLitleMax(source, max, min, frequency,
					maxIndex, minIndex);
				
				//Стираем ненадежные всплески
				if (isNeedDelete)
				{
					// After a removal the indices stay put, so the next peak moves into this slot
					// and is tested against the same predecessor.
					max.RemoveAt(maxIndex);
					int neededMinIndex = (source[min[minIndex]] > source[min[minIndex + 1]]) 
						? minIndex : minIndex + 1;
					min.RemoveAt(neededMinIndex);
				}
				else
				{
					maxIndex++;
					minIndex++;
				}
			}
		}

		private bool bigMinOrLitleMax(float[] source, List<int> max, List<int> min,
			float frequency, int maxIndex, int minIndex)
		{
			// Какие условия считаем ненадежным всплеском
			float lengthOfII = min[minIndex] - min[minIndex - 1];
			float lengthOfIII = min[minIndex + 1] - min[minIndex];
			bool III_is_too_small = (lengthOfIII < lengthOfII / 3);

			// 1. Слишком маленький минимум
			bool condition_1 = (
				(source[max[maxIndex - 1]] / 10 > source[max[maxIndex]] && III_is_too_small) ||
				(source[max[maxIndex - 1]] / 20 > source[max[maxIndex]])
				);

			bool condition_2 = (
				(source[min[minIndex - 1]] / 10 < source[min[minIndex]] && III_is_too_small) ||
				(source[min[minIndex - 1]] / 20 < source[min[minIndex]])
				);

			// 2. Шумовая голова
			float min1 = (source[min[minIndex]] > source[min[minIndex + 1]])
							? source[min[minIndex]] : source[min[minIndex + 1]];
			// The current rise from the higher adjacent minimum must exceed 1/11 of the previous
			// peak's rise. A previous rise of 110 requires more than 10.
			bool condition_3 =
				((source[max[maxIndex - 1]] - source[min[minIndex - 1]]) / 11
				> source[max[maxIndex]] - min1)
				;

			// 3. Близкие друг к другу всплески
			int len = System.Convert.ToInt32(frequency / 2);
			int dis = max[maxIndex - 1] - min[minIndex - 1];
			if (dis < len)
			{
				len = dis;
			}

			// The limit is half of frequency in samples, capped at the previous peak's rise
			// length. A rise that short also needs a peak below a quarter of the previous one to
			// count as unreliable.
			bool condition_4 = (max[maxIndex] - min[minIndex]) < len &&
								source[max[maxIndex]] < source[max[maxIndex - 1]] / 4;

			bool result = (condition_1 || condition_2 || condition_3 || condition_4);
			return result;
		}

		private void TestWindow(float[] source, int count, List<int> max, List<int> min)
		{
			if (max == null || max.Count == 0)
				return;
			// "Стираем" всплески которые не в правильном интервале
			int len = System.Convert.ToInt32(0.8f * this.normFreq / this.hiHz);
			int maxMaxVal;
			int minMinVla;
			//  Цикл по всплескам
			for (int iii = max.Count - 1; iii >= 0; iii--)
			{
				// Пересчет
				int maxAroundIndex = max[iii] - len;
				if (maxAroundIndex < 0)
				{
					maxAroundIndex = 0;
				}
				int maxToAroundLen = len + len;
				if (maxAroundIndex + maxToAroundLen > count)
				{
					maxToAroundLen = count - maxAroundIndex;
				}
				BasicWithoutIPP.CalcMinMax(source, maxAroundIndex, maxToAroundLen,
											out minMinVla, out maxMaxVal);
				//Стирание
				if (maxMaxVal != max[iii])
				{
					max.RemoveAt(iii);
					if (source[min[iii]] < source[min[iii + 1]])
					{
						min.RemoveAt(iii + 1);
					}
					else
					{
						min.RemoveAt(iii);
					}
				}
			}
		}

        private void GenerateBreathEvents( float[] source, List<int> max, List<int> min)
        {
            // Генерация события вдоха
			int minTick, maxExhail;
			if (max == null || max.Count == 0)
				return;
			// Задержка для сдвига по времени середины между prevmax и текущим вдохом,
			// соответствующая минимальному временному интервалу между вдохами
			float minD = (float)(this.prevmax - this.tick) + (this.normFreq / this.hiHz);

            for (int ii = 0; ii < max.Count; ii++)
            {
                if (max[ii] > minD || this.prevmax == 0)
                {
					if (!this.TestRespCycleCommonWithRespDelay(source, min[ii], max[ii], min[ii + 1])) continue;

                    float[] minMaxmaxAll = new float[max.Count + min.Count];

                    for (int jj = 0; jj < min.Count; jj++)
                        minMaxmaxAll[(2 * jj) + 0] = source[min[jj]];
                    for (int jj = 0; jj < max.Count; jj++)
                        minMaxmaxAll[(2 * jj) + 1] = source[max[jj]];

                    if (this.OnRespDetectEvent != null)
                    {
                        // Высылать event типа RESP_DETECT_BREATH о найденном вдохе

                        // ! High speed freq -> normFreq
                        this.OnRespDetectEvent(this, new RDEventArgs(RDEventType.breath,
							(float)(this.tick + max[ii]) / this.normFreq, source[max[ii]]));
                    }
                    minTick = 0;
					if (this.prevmax > 0)
					{
						// maxExhail first holds the search start, the previous peak clamped to 0
						// if it was trimmed away, and is then overwritten by the output.
						maxExhail = this.prevmax - this.tick;
						if (maxExhail < 0) 
						{
							maxExhail = 0;
						}
						BasicWithoutIPP.CalcMinMax(source, maxExhail, max[ii] - maxExhail, 
							out minTick, out maxExhail);

						if (this.OnRespDetectEvent != null)
						{
							this.OnRespDetectEvent(this, new RDEventArgs(RDEventType.outbreath,
								(float)(this.tick + minTick) / this.normFreq, source[minTick]));
						}
					}
					else
					{
						int oldMinTick;
						BasicWithoutIPP.CalcMinMax(source, 0, max[ii],
							out minTick, out maxExhail);

						if (minTick > 0)
						{
							BasicWithoutIPP.CalcMinMax(source, 0, minTick,
								out oldMinTick, out maxExhail);
							// For the first breath, the minimum before the peak is reported only
							// if the swing before it is at least 15% of the rise. A rise of 10
							// needs 1.5.
							if (source[maxExhail] - source[oldMinTick] < 
								0.15 * (source[max[ii]] - source[minTick]))
							{// Экстремум оказался очень маленьким,
								// поэтому его не следует выдавать в качестве окончания вдоха
								minTick = 0;
							}
							else
							{
								if (this.OnRespDetectEvent != null)
								{
									this.OnRespDetectEvent(this, new RDEventArgs(RDEventType.outbreath,
										(float)(this.tick + minTick) / this.normFreq, source[minTick]));
								}
							}
						}

					}

                    // Рассчет текущей амплитуды для индикции
                    if (this.prevmin > 0 &&
                        (this.prevmax - this.tick) > 0 && 
						(this.prevmin - this.tick) > 0)
                    {
                        // This is the mean of the rise from the previous minimum to the previous
                        // peak and the fall from that peak to the new minimum. For example, values
                        // 2, 10, 4 give 0.5*(20-2-4) = 7, the mean of 8 and 6. It needs both old
                        // points still inside the buffer.
                        ampls[this.currAmplIndex] = 0.5f * (2 * source[this.prevmax - this.tick] - source[this.prevmin - this.tick] - source[minTick]);
                        periods[this.currAmplIndex] = (this.tick + max[ii] - this.prevmax) / this.normFreq;

                        // Опять текущая амплитуда будет идти в самый первый элемент.
                        this.currAmplIndex++;
                        if (this.currAmplIndex > breathCycleNumber - 1)
                        {
                            this.currAmplIndex = 0;
                        }

                        // Если буфер заполнен, то рассчитать значение амплитуды
                        if (ampls[this.breathCycleNumber - 1] != 0.0f)
                        {
                            // Averaging starts only after the last ring slot has been written,
                            // i.e. after breathCycleNumber cycles. Until then baseAmpl and
                            // basePeriod stay 0, which keeps the threshold at 0 and skips the
                            // adaptive checks in TestRespCycleCommonWithRespDelay.
                            this.baseAmpl = this.CalcBaseValue(this.ampls, this.breathCycleNumber, this.baseAmpl);
                            this.basePeriod = CalcBasePeriod(this.periods);

                            // maxAmplVal only ever grows, so it holds the largest average
                            // amplitude seen since construction.
                            if (this.maxAmplVal < this.baseAmpl)
                            {
                                this.maxAmplVal = this.baseAmpl;
                            }
                        }
                    }

                    // These are stored as absolute sample numbers so they stay valid after the
                    // buffer is trimmed.
                    this.prevmax = this.tick + max[ii];
                    this.prevmin = this.tick + minTick;
                }
            }
        }

        private static float CalcBasePeriod(float[] periods)
        {
            float criticalLevel;
            if (periods == null || periods.Length == 0)
                return 0.0f;

            // If no mode is found, the mean of the periods is used.
            bool isFound = BasicWithoutIPP.ModeValue(periods, 1.0f, 20.0f, 1.0f, out criticalLevel);
            if (isFound == false)
                criticalLevel = BasicWithoutIPP.AverageValue(periods); // берется среднее

            return criticalLevel;
        }

        private float CalcBaseValue(float[] values, int count)
        {
            float sigma, medium;
            BasicWithoutIPP.StdDevAndMid(values, out medium, out sigma);

            float summ = 0.0f;
            int acceptCount = 0;
            float criticalLevel;
            for (int ii = 0; ii < count; ii++)
            {
                if (System.Math.Abs(values[ii] - medium) < 2 * sigma)
                {
                    summ += values[ii];
                    acceptCount++;
                }
            }

            criticalLevel = 0.0f;
            if (acceptCount > 0)
            {
                criticalLevel = summ / acceptCount;
            }
            // If fewer than 20% of values lie within 2 sigma, the plain mean is used instead. With
            // 10 values, that means 0 or 1 accepted.
            if ((float)acceptCount / count < 0.2)
                criticalLevel = BasicWithoutIPP.AverageValue(values, 0, count);

            return criticalLevel;
        }

        private float CalcBaseValue(float[] values, int count, float prevValue)
        {
            float res = this.CalcBaseValue(values, count);
            // Growth is limited: with prevValue 10, a result of 13 becomes 12, while 12.4 passes
            // unchanged. Decreases are not limited.
            if (res > 1.25 * prevValue && prevValue > 0)
                res = 1.2f * prevValue;
            return res;
        }

		private bool TestRespCycleCommonWithRespDelay(float[] source, int prevmin,
			int max, int min)
		{
			float ampl1 = source[max] - source[prevmin];
			float ampl2 = source[max] - source[min];
			float respAmpl = 0.5f * (ampl1 + ampl2);

			float period1 = (max - prevmin) / this.normFreq;
			float period2 = (min - max) / this.normFreq;
			float respPeriod = period1 + period2;

			// Cycles longer than 120 s are never accepted.
			if (respPeriod > 120) // > 30 - нормально
				return false;

			// Автоадаптивный шумовой детектор ===================================================================

			// Автоадаптивный шумовой детектор для CVP  ==========
			if (this.basePeriod > 0)
			{
				if (this.type == RespirationDetectorType.CVP)
				{
					// lowHz*respPeriod > 1 means the cycle is longer than 1/lowHz. With lowHz 0.2
					// this rejects cycles over 5 s for CVP and over 3.5 s (0.7 limit) otherwise,
					// but only once basePeriod exists.
					if (lowHz * respPeriod > 1)
					{ // частота во вдохах больше установленной нижней границы
						return false;
					}
				}
				else
					if (lowHz * respPeriod > 0.7)
					{ // частота во вдохах больше установленной нижней границы
						return false;
					}				
			}

			if (baseAmpl > 0.0f && basePeriod > 0.0f && maxAmplVal > 0.0f)
			{
				// Добавка от 19.09.2009, как сторож от
				// мелкого дыхания, когда ведущее стерто

                float kooA = 0.4f;
                float koA = -2.0f * kooA / maxAmplVal; // 0.4/maxAmplVal;

                // maxAmplVal is never below baseAmpl, so vr runs from 0.6 when baseAmpl equals the
                // maximum up towards 1.4 for weak breathing. For example, amplNoise 0.2 with
                // baseAmpl equal to maxAmplVal 10 gives a criterion of 1.2, above the 0.5 floor.
                float vr = koA * baseAmpl + 1.0f + kooA;

                float criterion = this.amplNoise * vr * baseAmpl;
				if (criterion < 0.05 * maxAmplVal)
				{ // 0.3
					criterion = 0.05f * maxAmplVal;
				}

				// A cycle passes if both halves reach 80% of the criterion or their mean reaches
				// it.
				if (!(ampl1 >= 0.8 * criterion && ampl2 >= 0.8 * criterion ||
					respAmpl >= criterion))
				{
					return false;
				}

				// Стирание мелких респов с длинным периодом
				if (respAmpl * respPeriod /
					(this.baseAmpl * this.basePeriod) < 0.15 && respPeriod < 1.3)
				{
					return false;
				}

				if (period1 > 2 * period2 && ampl1 > 3 * ampl2 && ampl2 < 0.4 * this.baseAmpl)
				{
					return false;
				}

				//Если амплитуда макстмальная за побежный интервал меньше 0.05 * maxAmplVal - стираем
				if (respAmpl < 0.05 * maxAmplVal)
				{
					return false;
				}

				if (respPeriod > 2 * this.basePeriod && respAmpl < 0.035 * maxAmplVal)
				{
					return false;
				}

				if (source[max] < 0.01 * maxAmplVal && respPeriod > 2 * this.basePeriod && respPeriod > 3)
				{
					return false;
				}

				// The minima around a peak must be at least 0.65 s apart, e.g. 65 samples at 100
				// Hz.
				int mindistmax = System.Convert.ToInt32(0.65 * this.normFreq);
				if (min - prevmin < mindistmax) // сравнение с 0.8-1.0 опт.
				{
					return false;
				}

				float ratio = ampl1 / this.baseAmpl;
				if (ratio < 0.5 && period1 > 3 * this.basePeriod)
				{
					int beg = System.Convert.ToInt32(0.5 * (max + prevmin));
					float incampl = BasicWithoutIPP.Amplitude(source, beg, max - beg);
					if (incampl < criterion)
						return false;
				}
				ratio = ampl2 / this.baseAmpl;
				if (ratio < 0.5 && period2 > 3 * this.basePeriod)
				{
					int end = System.Convert.ToInt32(0.5 * (max + min));
					float excampl = BasicWithoutIPP.Amplitude(source, max, end - max);
					if (excampl < criterion)
						return false;
				}

				// Автоадаптивный шумовой детектор ===================================================================

				// Добапвка ==========================================
				if (respPeriod > 4 * this.basePeriod && period1 > this.basePeriod && period2 > this.basePeriod)
				{
					float aver1;
					float aver2;
					// The outputs come as mean and then deviation, so aver2 is the mean and aver1
					// the standard deviation.
					BasicWithoutIPP.StdDevAndMid(source, prevmin, min - prevmin,
						out aver2, out aver1);
					if (aver1 < 0.5 * criterion && aver2 < 0.5 * criterion)
					{
						// For a flat, very long cycle, a swing of at least the criterion is
						// required within one base period on each side of the peak.
						int bg = System.Convert.ToInt32(max - this.basePeriod * this.normFreq);
						int end = System.Convert.ToInt32(max + this.basePeriod * this.normFreq);
						if (bg < prevmin)
						{
							bg = prevmin;
						}
						if (end > min)
						{
							end = min;
						}
						float aBeg = BasicWithoutIPP.Amplitude(source, bg, max - bg);
						float aEnd = BasicWithoutIPP.Amplitude(source, max, end - max);
						if (aBeg < criterion || aEnd < criterion)
						{
							return false;
						}
					}
				}
				// Добпавка ==============
			}

			if (ampl2 > 5 * ampl1)
			{
				// Strongly asymmetric cycles are rejected when they are long on one side and the
				// steeper slope is on the other.
				float minderi = DerivationMaxAbs(source, prevmin, max - prevmin, this.normFreq);
				float maxderi = DerivationMaxAbs(source, max, min - max, this.normFreq);
				if (period1 > 3 * period2 && period1 > 4 && minderi + minderi < maxderi)
				{
					return false;
				}
			}
			if (ampl1 > 5 * ampl2)
			{
				float minderi = DerivationMaxAbs(source, prevmin, max - prevmin, this.normFreq);
				float maxderi = DerivationMaxAbs(source, max, min - max, this.normFreq);
				if (period2 > 3 * period1 && period2 > 4 && minderi < 2.5 * maxderi)
				{
					return false;
				}
			}
			return true;
		}

		private static float DerivationMaxAbs(float[] source, int index, int count, float freq)
		{
			if (source == null)
			{
				throw new System.Exception("Массив отсчетов кривой не создан!");
			}
			if (freq <= 0.0f)
			{
				throw new System.Exception("Частота квантования не может быть меньше или равна нулю!");
			}
			if (source.Length < 2)
			{
				return 0;
			}
			if (index < 0 || index > source.Length - 1)
			{
				throw new System.Exception("Начальный индекс выходит за границы массива!");
			}
			if (index + count > source.Length)
			{
				count = source.Length - index;
			}
			if (count < 0)
			{
				throw new System.Exception("Число обрабатываемых отсчетов не может быть меньше нуля!");
			}
			if (count <= 1)
			{ // Системная ошибка
				return 0;
			}

			int count2 = index + count;
			int max = source.Length - 1;
			float derMax = 0.0f;
			for (int ii = index; ii < count2; ii++)
			{
				int left = ii - 1;
				if (left < 0) left = 0;
				int right = ii + 1;
				if (right > max) right = max;
				// This is a central difference scaled to units per second, one-sided at the array
				// ends. Neighbours 1.0 and 1.2 at 100 Hz give 10.
				float der = System.Math.Abs(freq * (source[right] - source[left]) / (right - left));
				if (der > derMax)
					derMax = der;
			}

			return derMax;
		}
		#endregion // Methods
	}
}
