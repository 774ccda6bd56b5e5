#pragma warning disable 1591

namespace ECGSmartTrainer {
	
	
	/// <summary>
	///  Class containing all the designer generated IDs for tagged resources
	///  used in the project
	/// </summary>
	public partial class Resource {

		public partial class Styleable {

			private Styleable() {
			}
		}
		
		public partial class Xml {
			public const int file_path = 2132017152;
			
			public const int image_share_filepaths = 2132017153;
			
			public const int xamarin_essentials_fileprovider_file_paths = 2132017154;
			
			static Xml() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
