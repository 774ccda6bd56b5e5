using System;

namespace ECGSmartTrainer
{
    public partial class Resource
    {
        public partial class String
        {
            static String()
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private String()
            {
            }
        }
    }
}
