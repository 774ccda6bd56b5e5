/*
 * Holds one time-stamped marker on a curve, tagged either with a CurvePointType or with a
 * free-text name. Clone shifts the marker by a start offset, which CurveSet uses to place incoming
 * markers on its timeline. GetName prefers an explicit name over the label derived from the type.
 */
namespace ECGSmartTrainer.Curves
{
    public class CurvePoint
    {
        private CurvePointType type;
        private double time;
        private string name;

        public CurvePoint(CurvePointType type, double time)
        {
            this.type = type;
            this.time = time;
        }

        /// <summary>
        /// Points built from a name get type Unknown, so GetName returns that name unless SetName
        /// later sets it to null.
        /// </summary>
        public CurvePoint(double time, string name)
        {
            this.type = CurvePointType.Unknown;
            this.time = time;
            this.name = name;
        }

        public double GetTime()
        {
            return time;
        }

        public void SetTime(double value)
        {
            time = value;
        }

        /// <summary>
        /// Hides object.GetType for calls made on a CurvePoint reference; a call through an object
        /// reference still returns the runtime System.Type.
        /// </summary>
        public CurvePointType GetType()
        {
            return type;
        }

        /// <summary>
        /// The copy's time is startTime plus this point's time, e.g. 0.25 with startTime 10.0 gives
        /// 10.25; this point is left unchanged.
        /// </summary>
        public CurvePoint Clone(double startTime)
        {
            CurvePoint curvePoint = new CurvePoint(type, time);
            curvePoint.SetTime(startTime + time);
            curvePoint.name = name;
            return curvePoint;
        }

        public string GetName()
        {
            if (name != null) {
                return name;
            }
            // QRS returns an empty label, and so does any type not listed here, including Unknown.
            switch (type) {
                case CurvePointType.QRS:
                    return "";
                case CurvePointType.Pb:
                    return "p>";
                case CurvePointType.Pe:
                    return "<p";
                case CurvePointType.QRSb:
                    return "qrs>";
                case CurvePointType.QRSe:
                    return "<qrs";
                case CurvePointType.ST1:
                    return "st1";
                case CurvePointType.Te:
                    return "<t";
            }
            return "";
        }

        public void SetName(string value)
        {
            name = value;
        }
    }
}
