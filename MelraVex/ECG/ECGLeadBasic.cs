/*
 * Holds the landmark positions of one ECG beat. QRSComplexInternalParameters records sample
 * indices and amplitudes for the P, Q, R, S and T waves, including second P, R and S waves. TWave
 * records one T wave on its own. Both types use -1 to mark an index that has not been set and 0
 * for an amplitude not measured. The only computed value is the P wave duration.
 */
namespace MelraVex.ECG
{
	internal class QRSComplexInternalParameters
	{
		public double isoline;
		public int pWaveBegin;
		public int pWaveVertex;
		public double pWaveAmplitude;
		public int pHumpVertex;
		public int additionalPWaveVertex;
		public double additionalPWaveAmplitude;
		public int pWaveEnd;
		public int beginQRS;
        public int qWaveBeginIndex;
        public int qWaveIndex;
        public int qWaveEndIndex;
		public double qWaveAmplitude;
        public int rWaveIndex;
        public int additionalRWaveIndex;
        public int rWaveBeginIndex;
        public int rWaveEndIndex;
        public int additionalRWaveBeginIndex;
        public int additionalRWaveEndIndex;
        public double rWaveAmplitude;
		public double additionalRWaveAmplitude;
        public bool isLittleRWave;
        public bool isLittleAdditionalRWave;
        public bool isBigAmplitudeRWave;
		public bool hasNegativeWave;
        public int negativeWaveIndex;
        public int sWaveBeginIndex;
        public int sWaveIndex;
        public int sWaveEndIndex;
        public double sWaveAmplitude;
        public int additionalSWaveBeginIndex;
        public int additionalSWaveIndex;
        public int additionalSWaveEndIndex;
        public double additionalSWaveAmplitude;
		public int endQRS;
		public int tWaveVertex;
		public int tWaveEnd;
		public double tWaveAmplitude;

        /// <summary>
        /// Counts samples inclusively, so pWaveBegin 10 and pWaveEnd 14 give 5. On an Empty
        /// instance both are -1, and the result is 1, not 0.
        /// </summary>
        public int pWaveDuration
        {
            get
            {
                return pWaveEnd - pWaveBegin + 1;
            }
        }

        /// <summary>
        /// Use this rather than a bare constructor. A bare constructor leaves every index at 0,
        /// which is a valid sample position and would read as a located wave. Here each index
        /// becomes -1, and each amplitude, flag and the isoline are cleared.
        /// </summary>
        public static QRSComplexInternalParameters Empty()
        {
			QRSComplexInternalParameters par = new QRSComplexInternalParameters();
			par.isoline = 0d;
			par.pWaveBegin = -1;
			par.pWaveVertex = -1;
			par.pWaveAmplitude = 0d;
			par.pHumpVertex = -1;
			par.additionalPWaveVertex = -1;
			par.additionalPWaveAmplitude = 0d;
			par.pWaveEnd = -1;
			par.beginQRS = -1;
            par.qWaveBeginIndex = -1;
            par.qWaveIndex = -1;
            par.qWaveEndIndex = -1;
			par.qWaveAmplitude = 0d;
            par.rWaveBeginIndex = -1;
            par.rWaveIndex = -1;
            par.rWaveEndIndex = -1;
			par.rWaveAmplitude = 0d;
            par.isLittleRWave = false;
            par.isLittleAdditionalRWave = false;
            par.isBigAmplitudeRWave = false;
			par.hasNegativeWave = false;
            par.negativeWaveIndex = -1;
            par.sWaveBeginIndex = -1;
            par.sWaveIndex = -1;
            par.sWaveAmplitude = 0d;
            par.sWaveEndIndex = -1;
            par.additionalRWaveBeginIndex = -1;
            par.additionalRWaveIndex = -1;
            par.additionalRWaveEndIndex = -1;
			par.additionalRWaveAmplitude = 0d;
            par.additionalSWaveBeginIndex = -1;
            par.additionalSWaveIndex = -1;
			par.additionalSWaveAmplitude = 0d;
            par.additionalSWaveEndIndex = -1;
			par.endQRS = -1;
			par.tWaveVertex = -1;
			par.tWaveAmplitude = 0d;
			par.tWaveEnd = -1;
			return par;
		}


    }

    internal class TWave
	{
		internal int index { get; set; }
		internal int begin { get; set; }
		internal int end { get; set; }
		internal int vertex { get; set; }
		internal float amplitude { get; set; }
		internal bool waveType { get; set; }

		/// <summary>
		/// Starts with index, begin, end and vertex at -1, the same unset marker as above,
		/// amplitude at 0 and waveType set to true.
		/// </summary>
		public TWave()
		{
			index = -1;
			begin = -1;
			end = -1;
			vertex = -1;
			amplitude = 0;
			waveType = true;
		}
	}

}
