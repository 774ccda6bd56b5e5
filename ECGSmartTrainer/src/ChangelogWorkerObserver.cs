using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.Lifecycle;
using AndroidX.Work;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Watches the work infos of the "dalnodex_changelog" unique work and raises
    /// workFinishedSuccessfully when one of them has succeeded, that is, when a changeset has
    /// reached the server.
    /// </summary>
    public class ChangelogWorkerObserver : Java.Lang.Object, IObserver
    {
        public event EventHandler workFinishedSuccessfully;

        public void OnChanged(Java.Lang.Object value)
        {
            var workInfos = value as IList<WorkInfo>;
            if (workInfos != null && workInfos.Any(w => w.GetState() == WorkInfo.State.Succeeded))
            {
                workFinishedSuccessfully?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
