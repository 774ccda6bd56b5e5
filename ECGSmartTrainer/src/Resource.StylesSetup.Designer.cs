#pragma warning disable 1591

namespace ECGSmartTrainer {
	public partial class Resource {
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
	#pragma warning restore 1591
}
#pragma warning restore 1591
