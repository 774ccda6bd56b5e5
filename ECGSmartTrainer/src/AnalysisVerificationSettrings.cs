/*
 * Holds two flags, fixed at construction, that the controller passes to the ECG analyzer to enable
 * arrhythmia and ST calculation.
 */
namespace ECGSmartTrainer
{
    public class AnalysisVerificationSettrings
    {
        public bool CalculateArrythmias { get; private set; }
        public bool CalculateST { get; private set; }

        public AnalysisVerificationSettrings(bool calculateArrythmias, bool calculateST)
        {
            this.CalculateArrythmias = calculateArrythmias;
            this.CalculateST = calculateST;
        }
    }
}
