namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Online float filter that can be switched off; what an inactive filter outputs is up to
    /// the derived filter.
    /// </summary>
    public abstract class Filter : OnlineFilter<float, float>
    {
        protected bool active = true;

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// Output delay in whole samples; the same value as TimeDelay.
        /// </summary>
        protected int phaseDelay
        {
            get { return (int)TimeDelay; }
            set { TimeDelay = value; }
        }
    }
}
