/*
 * Holds the time positions and amplitudes of the P wave, the QRS complex (Q, R, S and the RA/SA
 * points) and the T wave of one ECG beat, plus an isoline level. Position properties start at -1,
 * meaning "not set", while amplitudes and widths start at 0. The [Serialize] and [DefaultValue]
 * attributes pair each persisted property with that starting value for the SimpleSerializedData
 * base. PDuration and QRSDuration derive widths from begin/end pairs, and MulParams rescales every
 * field in place by a time factor and an amplitude factor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

using MelraVex.Common;

namespace MelraVex.ECG
{
    [Serializable]
    public class QRSParams : SimpleSerializedData
    {
        /// <summary>
        /// PB, PE and the other positions use -1 as the unset marker. MulParams skips values that
        /// are not above zero, and the duration getters reject negatives, so any other negative
        /// value is treated the same way.
        /// </summary>
        [Serialize]
        [DefaultValue(-1)]
        public double PB { get; set; } = -1;
        /// <summary>
        /// PVertex, PAVertex, TVertex and TAVertex carry no [Serialize] attribute, unlike their
        /// neighbours, though MulParams still scales them.
        /// </summary>
        public double PVertex { get; set; } = -1;
        [Serialize]
        [DefaultValue(-1)]
        public double PHump { get; set; } = -1;
		public double PAVertex { get; set; } = -1;
        [Serialize]
		[DefaultValue(-1)]
		public double PE { get; set; } = -1;
        /// <summary>
        /// Amplitudes default to 0 and have no unset marker. MulParams multiplies them whatever
        /// their sign, so a negative amplitude stays negative.
        /// </summary>
        [Serialize]
		[DefaultValue(0)]
		public double PAmplitude { get; set; }
        [Serialize]
		[DefaultValue(0)]
		public double PHumpAmplitude { get; set; }
        [Serialize]
		[DefaultValue(0)]
		public double PAAmplitude { get; set; }
        /// <summary>
        /// Продолжительность зубца P.
        /// </summary>
        public double PDuration
        {
            // Returns 0 when either end is unset or the ends are out of order. For example, PB=100
            // and PE=180 gives 80, while PB=100 and PE=-1 gives 0.
            get { return PB >= 0 && PE >= 0 && PB < PE ? PE - PB : 0; }
        }

        [Serialize]
        [DefaultValue(-1)]
        public double QRSB { get; set; } = -1;
        [Serialize]
        [DefaultValue(-1)]
        public double QRSE { get; set; } = -1;

		/// <summary>
		/// Продолжительность комплекса QRS.
		/// </summary>
		public double QRSDuration
        {
            // Follows the same rule as PDuration. QRSB=400 and QRSE=490 gives 90, while QRSB equal
            // to QRSE gives 0 because the begin must be strictly earlier.
            get { return QRSB >= 0 && QRSE >= 0 && QRSB < QRSE ? QRSE - QRSB : 0; }
        }
        /// <summary>
        /// Q, R and S are single positions of each wave, stored separately from their Duration and
        /// Amplitude values. QDuration and the other widths default to 0, not -1.
        /// </summary>
        [Serialize]
        [DefaultValue(-1)]
        public double Q { get; set; } = -1;
        [Serialize]
        [DefaultValue(0)]
		public double QAmplitude { get; set; }
        [Serialize]
        [DefaultValue(0)]
		public double QDuration { get; set; }
        [Serialize]
        [DefaultValue(-1)]
        public double R { get; set; } = -1;
        [Serialize]
        [DefaultValue(0)]
		public double RAmplitude { get; set; }
        [Serialize]
        [DefaultValue(0)]
		public double RDuration { get; set; }
        [Serialize]
        [DefaultValue(-1)]
        public double S { get; set; } = -1;
        [Serialize]
        [DefaultValue(0)]
		public double SAmplitude { get; set; }
        [Serialize]
        [DefaultValue(0)]
		public double SDuration { get; set; }
        /// <summary>
        /// RA and SA are the positions paired with RAAmplitude/RADuration and
        /// SAAmplitude/SADuration, and they share the -1 default of R and S.
        /// </summary>
        [Serialize]
        [DefaultValue(-1)]
        public double RA { get; set; } = -1;
        [Serialize]
        [DefaultValue(-1)]
        public double SA { get; set; } = -1;
        [Serialize]
        [DefaultValue(0)]
		public double RAAmplitude { get; set; }
        [Serialize]
        [DefaultValue(0)]
		public double RADuration { get; set; }
        [Serialize]
        [DefaultValue(0)]
		public double SAAmplitude { get; set; }
        [Serialize]
        [DefaultValue(0)]
		public double SADuration { get; set; }
		public double TVertex { get; set; } = -1;
		public double TAVertex { get; set; } = -1;
        [Serialize]
		[DefaultValue(-1)]
		public double TE { get; set; } = -1;
        [Serialize]
        [DefaultValue(0)]
		public double TAmplitude { get; set; }
        [Serialize]
        [DefaultValue(0)]
		public double TAAmplitude { get; set; }
        /// <summary>
        /// MulParams scales Isoline together with the amplitudes, so it stays in the same vertical
        /// units.
        /// </summary>
        [Serialize]
        [DefaultValue(0)]
		public double Isoline { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int fECGRateDefault = 60;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double fQBNordef = -1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double fQxSNordefGrad = -1;

        public QRSParams()
        {
            return;
        }
        /// <summary>
        /// Конструктор для де(сериализации).
        /// </summary>
        protected QRSParams(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Deserialization is left entirely to the base constructor; nothing here fills or
            // checks the values it restores.
            return;
        }
        /// <summary>
        /// Масштабирование.
        /// </summary>
        /// <param name="timeCoeff">Коэффициент растяжения по времени.</param>
        /// <param name="ampCoeff">Коэффициент растяжения по вертикали.</param>
        public void MulParams(float timeCoeff, float ampCoeff)
        {
            // Both factors must be strictly positive. Zero or a negative value throws before any
            // field changes, so a failed call leaves the object untouched.
            if (timeCoeff <= 0 || ampCoeff <= 0)
                throw new Exception("Error!\r\nParams 'timeCoeff' and 'ampCoeff' have incorrect value, they have to be greater than zero!");
            // Only positive time values are scaled, so the -1 marker and 0 survive. For example,
            // with timeCoeff 1.5, PB=120 and PE=200 become 180 and 300 and PDuration goes from 80
            // to 120, while PB=-1 stays -1.
            if (this.PB > 0)
                this.PB *= timeCoeff;
            if (this.PVertex > 0)
                this.PVertex *= timeCoeff;
            if (this.PHump > 0)
                this.PHump *= timeCoeff;
            if (this.PAVertex > 0)
                this.PAVertex *= timeCoeff;
            if (this.PE > 0)
                this.PE *= timeCoeff;
            if (this.QRSB > 0)
                this.QRSB *= timeCoeff;
            if (this.QRSE > 0)
                this.QRSE *= timeCoeff;
            if (this.Q > 0)
                this.Q *= timeCoeff;
            if (this.QDuration > 0)
                this.QDuration *= timeCoeff;
            if (this.R > 0)
                this.R *= timeCoeff;
            if (this.RDuration > 0)
                this.RDuration *= timeCoeff;
            if (this.S > 0)
                this.S *= timeCoeff;
            if (this.SDuration > 0)
                this.SDuration *= timeCoeff;
            if (this.RA > 0)
                this.RA *= timeCoeff;
            if (this.RADuration > 0)
                this.RADuration *= timeCoeff;
            if (this.SA > 0)
                this.SA *= timeCoeff;
            if (this.SADuration > 0)
                this.SADuration *= timeCoeff;
            if (this.TVertex > 0)
                this.TVertex *= timeCoeff;
            if (this.TAVertex > 0)
                this.TAVertex *= timeCoeff;
            if (this.TE > 0)
                this.TE *= timeCoeff;

            // Amplitudes are multiplied without any check, so their sign is kept. For example,
            // QAmplitude -0.2 with ampCoeff 2 becomes -0.4.
            this.PAmplitude *= ampCoeff;
            this.PHumpAmplitude *= ampCoeff;
            this.PAAmplitude *= ampCoeff;
            this.QAmplitude *= ampCoeff;
            this.RAmplitude *= ampCoeff;
            this.SAmplitude *= ampCoeff;
            this.RAAmplitude *= ampCoeff;
            this.SAAmplitude *= ampCoeff;
            this.TAmplitude *= ampCoeff;
            this.TAAmplitude *= ampCoeff;
            this.Isoline *= ampCoeff;
        }
    }
}
