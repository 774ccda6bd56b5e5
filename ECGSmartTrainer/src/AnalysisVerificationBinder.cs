using Android.OS;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Binder handed to clients that bind in the same process; it gives them the service itself.
    /// </summary>
    public class AnalysisVerificationBinder : Binder
    {
        public AnalysisVerificationService Service { get; private set; }

        public AnalysisVerificationBinder(AnalysisVerificationService service)
        {
            Service = service;
        }
    }
}
