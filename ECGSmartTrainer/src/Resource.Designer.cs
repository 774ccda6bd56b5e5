#pragma warning disable 1591

namespace ECGSmartTrainer {

	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		public partial class Color {
			static Color() { Android.Runtime.ResourceIdManager.UpdateIdValues (); }
			private Color() { }

			public const int ColorNeutral = 2131099648;
			
			public const int ColorNigthMain = 2131099649;
			
			public const int ColorNigthOrange = 2131099650;
			
			public const int ColorNigthRed = 2131099651;
			
			public const int ColorRed = 2131099652;
			
			public const int ColorTextPrimary = 2131099653;
			
			public const int ColorWhite = 2131099654;
			
			public const int ColorYellow = 2131099655;
			
			public const int MaskedEditText_TextPrimaryUnderline = 2131099656;
			
			public const int achievedGoal = 2131099657;
			
			public const int colorCornflower = 2131099658;
			
			public const int colorGrey = 2131099659;
			
			public const int colorHRLineChartArea = 2131099660;
			
			public const int colorPrimary = 2131099661;
			
			public const int colorTangaroa = 2131099662;
			
			public const int dalnodexNotificationColor = 2131099663;
			
			public const int grayBlueTrainingText = 2131099664;
			
			public const int green_primary = 2131099665;
			
			public const int notAchievedGoal = 2131099666;
			
			public const int red = 2131099667;
			
			public const int scaleElementBackgroundPressed = 2131099668;
			
			public const int scaleElementText = 2131099669;
			
			public const int scaleElementTextPressed = 2131099670;
			
			public const int toggle_button_text_normal = 2131099671;
			
			public const int toggle_button_text_pressed = 2131099672;
			
			public const int transparent = 2131099673;
		}

		public partial class Dimension {
			static Dimension() { Android.Runtime.ResourceIdManager.UpdateIdValues (); }
			private Dimension() { }

			public const int chat_message_button_0_padding = 2131165184;
			
			public const int chat_message_button_1_padding = 2131165185;
			
			public const int chat_message_button_2_padding = 2131165186;
			
			public const int chat_message_button_3_padding = 2131165187;
			
			public const int ecg_share_drop_distance = 2131165188;
			
			public const int ecg_upload_drop_distance = 2131165189;
			
			public const int edit_comment_drop_distance = 2131165190;
			
			public const int rv_item_decorator_height = 2131165191;
			
			public const int showWriteData = 2131165192;
			
			public const int showWriteSpO2Data = 2131165193;
		}

		public partial class Drawable {
			static Drawable() { Android.Runtime.ResourceIdManager.UpdateIdValues (); }
			private Drawable() { }

			public const int ECG_comb_CML1_blue = 2131230720;
			
			public const int ECG_comb_CML5_blue = 2131230721;
			
			public const int ECG_comb_III_blue = 2131230722;
			
			public const int ECG_comb_II_blue = 2131230723;
			
			public const int ECG_comb_I_blue = 2131230724;
			
			public const int ECG_comb_V1_blue = 2131230725;
			
			public const int ECG_comb_V2_blue = 2131230726;
			
			public const int ECG_comb_V3_blue = 2131230727;
			
			public const int ECG_comb_V4_blue = 2131230728;
			
			public const int ECG_comb_V5_blue = 2131230729;
			
			public const int ECG_comb_V6_blue = 2131230730;
			
			public const int ECG_comb_aVF_blue = 2131230731;
			
			public const int ECG_comb_aVL_blue = 2131230732;
			
			public const int ECG_comb_aVR_blue = 2131230733;
			
			public const int battery_low = 2131230734;
			
			public const int bright_button_background_drawable = 2131230735;
			
			public const int btn_blue = 2131230736;
			
			public const int btn_grey = 2131230737;
			
			public const int btn_round_red = 2131230738;
			
			public const int btn_round_white = 2131230739;
			
			public const int button_small = 2131230740;
			
			public const int button_small_inactive = 2131230741;
			
			public const int buttons = 2131230742;
			
			public const int electrodes_CR2 = 2131230743;
			
			public const int electrodes_CR2_1lead = 2131230744;
			
			public const int electrodes_CR2_6lead = 2131230745;
			
			public const int electrodes_PS8EX_12 = 2131230746;
			
			public const int electrodes_PS8EX_6 = 2131230747;
			
			public const int electrodes_waistcoat = 2131230748;
			
			public const int grey_flat_button = 2131230749;
			
			public const int ic_add_bold_new = 2131230750;
			
			public const int ic_close_circle = 2131230751;
			
			public const int ic_stat_notification_ecg = 2131230752;
			
			public const int icon_battery_2_white = 2131230753;
			
			public const int icon_battery_3_white = 2131230754;
			
			public const int icon_battery_4_white = 2131230755;
			
			public const int icon_battery_empty_white = 2131230756;
			
			public const int icon_battery_full_white = 2131230757;
			
			public const int icon_error = 2131230758;
			
			public const int icon_menu_open = 2131230759;
			
			public const int icon_music_off = 2131230760;
			
			public const int icon_music_on = 2131230761;
			
			public const int icon_success = 2131230762;
			
			public const int logo = 2131230763;
			
			public const int main_menu_icon = 2131230764;
			
			public const int notification_img = 2131230765;
			
			public const int rounded_rect_green = 2131230766;
			
			public const int search = 2131230767;
			
			public const int splash_active = 2131230768;
			
			public const int splash_normal = 2131230769;
			
			public const int success = 2131230770;
		}

		public partial class Id {
			static Id() { Android.Runtime.ResourceIdManager.UpdateIdValues (); }
			private Id() { }

			public const int diaryBreathAtRestScale = 2131374080;

			public const int diaryBreathOnExertionScale = 2131374081;

			public const int diaryHeartPainToggle = 2131374082;

			public const int diaryHeartPainAttacksNumber = 2131374083;

			public const int diaryPainBehindChestScale = 2131374084;

			public const int diaryBodyWeight = 2131374085;

			public const int diaryComment = 2131374086;

			public const int diarySendButton = 2131374087;

			public const int paired_devices = 2131365888;

			public const int DiastolicEdit = 2131361792;
			
			public const int DiastolicInput = 2131361793;
			
			public const int DistanceEdit = 2131361794;
			
			public const int DistanceLayout = 2131361795;
			
			public const int Header = 2131361796;
			
			public const int OK = 2131361797;
			
			public const int SMWT_Distance = 2131361798;
			
			public const int SMWT_training_state = 2131361799;
			
			public const int Spo2Edit = 2131361800;
			
			public const int Spo2Input = 2131361801;
			
			public const int StepsNumber = 2131361802;
			
			public const int SystolicEdit = 2131361803;
			
			public const int SystolicInput = 2131361804;
			
			public const int addDataBtn = 2131361805;
			
			public const int addDiaryRecordBtn = 2131361806;
			
			public const int addUserEventBtn = 2131361807;
			
			public const int analysisProgress = 2131361808;
			
			public const int arcShapeBreakDevice = 2131361809;
			
			public const int arcShapeBreakElectrode = 2131361810;
			
			public const int arcShapeDecreaseRate = 2131361811;
			
			public const int arcShapeDefault = 2131361812;
			
			public const int arcShapeIncreaseRate = 2131361813;
			
			public const int arcShapeRedStop = 2131361814;
			
			public const int breaksDevice = 2131361815;
			
			public const int breaksHeader = 2131361816;
			
			public const int btStartTraining = 2131361817;
			
			public const int btnCancel = 2131361818;
			
			public const int btnOK = 2131361819;
			
			public const int btnOk = 2131361820;
			
			public const int btnPostpone = 2131361821;
			
			public const int btnStartSession = 2131361822;
			
			public const int btnStartSmwt = 2131361823;
			
			public const int btn_start_extra_smwt = 2131361824;
			
			public const int btn_start_extra_training = 2131361825;
			
			public const int buttonNo = 2131361826;
			
			public const int buttonStartWalking = 2131361827;
			
			public const int buttonStopTraining = 2131361828;
			
			public const int buttonYes = 2131361829;
			
			public const int cancel = 2131361830;
			
			public const int cancelbtn = 2131361831;
			
			public const int chargeLevel = 2131361832;
			
			public const int commentEditText = 2131361833;
			
			public const int controlButtonsLayout = 2131361834;
			
			public const int course_days_left = 2131361835;
			
			public const int course_end_date = 2131361836;
			
			public const int curveViewer = 2131361837;
			
			public const int decreaseRateHeader = 2131361838;
			
			public const int defaultHeader = 2131361839;
			
			public const int details_AvHR_value = 2131361840;
			
			public const int details_HR_proportion = 2131361841;
			
			public const int details_HR_range = 2131361842;
			
			public const int details_chart = 2131361843;
			
			public const int details_comment = 2131361844;
			
			public const int details_date = 2131361845;
			
			public const int details_distance = 2131361846;
			
			public const int details_distance_title = 2131361847;
			
			public const int details_duration = 2131361848;
			
			public const int details_events_layout = 2131361849;
			
			public const int details_geo_distance = 2131361850;
			
			public const int details_id = 2131361851;
			
			public const int details_no_comment = 2131361852;
			
			public const int details_period = 2131361853;
			
			public const int details_pulse_in_range_layout = 2131361854;
			
			public const int details_range_layout = 2131361855;
			
			public const int details_stepquantity = 2131361856;
			
			public const int deviceBattery = 2131361857;
			
			public const int deviceBatteryLevel = 2131361858;
			
			public const int dialog_message = 2131361859;
			
			public const int dialog_ok_btn = 2131361860;
			
			public const int dialog_title = 2131361861;
			
			public const int eEnteredPassword = 2131361862;
			
			public const int eLinkQR = 2131361863;
			
			public const int eOKButton = 2131361864;
			
			public const int ePasswordText = 2131361865;
			
			public const int edit_comment_btn = 2131361866;
			
			public const int edit_comment_view = 2131361867;
			
			public const int emptyLayout = 2131361868;
			
			public const int emptyLayoutSubtitle = 2131361869;
			
			public const int eventBtn = 2131361870;
			
			public const int event_time = 2131361871;
			
			public const int event_title = 2131361872;
			
			public const int events_list = 2131361873;
			
			public const int exit = 2131361874;
			
			public const int fragment_container = 2131361875;
			
			public const int fragment_frame = 2131361876;
			
			public const int fragment_preferences = 2131361877;
			
			public const int fragment_preferences_ext = 2131361878;
			
			public const int geo_distance_layout = 2131361879;
			
			public const int glucoseLevelInput = 2131361880;
			
			public const int header = 2131361881;
			
			public const int impedanceView = 2131361882;
			
			public const int increaseRateHeader = 2131361883;
			
			public const int item_comment = 2131361884;
			
			public const int iwBatteryStatus = 2131361885;
			
			public const int iwConnectionStatus = 2131361886;
			
			public const int iwImpedanceStatus = 2131361887;
			
			public const int layoutPrepBattery = 2131361888;
			
			public const int layoutPrepImpedance = 2131361889;
			
			public const int layoutTrainingParent = 2131361890;
			
			public const int lf35HzFilterToggleButton = 2131361891;
			
			public const int linSeparator = 2131361892;
			
			public const int linearlayout_nav = 2131361893;
			
			public const int menu_btn = 2131361894;
			
			public const int messageText = 2131361895;
			
			public const int messageToSend = 2131361896;
			
			public const int montageslist = 2131361897;
			
			public const int navigation = 2131361898;
			
			public const int navigation_chat = 2131361899;
			
			public const int navigation_course = 2131361900;
			
			public const int navigation_home = 2131361901;
			
			public const int navigation_settings = 2131361902;
			
			public const int okbtn = 2131361903;
			
			public const int outgoingMessageText = 2131361904;
			
			public const int outgoingTimeText = 2131361905;
			
			public const int phoneBattery = 2131361906;
			
			public const int phoneBatteryLevel = 2131361907;
			
			public const int prepECGBatteryValue = 2131361908;
			
			public const int prepHeader = 2131361909;
			
			public const int prepPhoneBatteryValue = 2131361910;
			
			public const int prepStatusBlock = 2131361911;
			
			public const int prepStatusImage = 2131361912;
			
			public const int progressBar = 2131361913;
			
			public const int progressBarBreakDevice = 2131361914;
			
			public const int progressBarBreaksElectrode = 2131361915;
			
			public const int progressBarDecreaseRate = 2131361916;
			
			public const int progressBarIncreaseRate = 2131361917;
			
			public const int progressBarRedStop = 2131361918;
			
			public const int radioGr = 2131361919;
			
			public const int reason_feel_unwell = 2131361920;
			
			public const int reason_no_time = 2131361921;
			
			public const int reason_other = 2131361922;
			
			public const int recordDuration = 2131361923;
			
			public const int recordsCount = 2131361924;
			
			public const int recyclerView = 2131361925;
			
			public const int redStopHeader = 2131361926;
			
			public const int reupload_ecg_btn = 2131361927;
			
			public const int rlNoConnection = 2131361928;
			
			public const int scaleInfoX = 2131361929;
			
			public const int scaleInfoY = 2131361930;
			
			public const int scaleXdown = 2131361931;
			
			public const int scaleXup = 2131361932;
			
			public const int scaleYdown = 2131361933;
			
			public const int scaleYup = 2131361934;
			
			public const int sendMessage = 2131361935;
			
			public const int sendResult = 2131361936;
			
			public const int serialNumberIcon = 2131361937;
			
			public const int serialNumberValue = 2131361938;
			
			public const int sessionTime = 2131361939;
			
			public const int share_ecg_btn = 2131361940;
			
			public const int share_ecg_view = 2131361941;
			
			public const int soundsBtn = 2131361942;
			
			public const int spo2DialogTitle = 2131361943;
			
			public const int swipeRefresh = 2131361944;
			
			public const int tabLayout = 2131361945;
			
			public const int textView = 2131361946;
			
			public const int textView1 = 2131361947;
			
			public const int textView11 = 2131361948;
			
			public const int textView11Label = 2131361949;
			
			public const int textView12 = 2131361950;
			
			public const int textView12Label = 2131361951;
			
			public const int textView13 = 2131361952;
			
			public const int textView13Label = 2131361953;
			
			public const int textView14 = 2131361954;
			
			public const int textView14Label = 2131361955;
			
			public const int textView15 = 2131361956;
			
			public const int textView15Label = 2131361957;
			
			public const int textView16 = 2131361958;
			
			public const int textView16Label = 2131361959;
			
			public const int textView17 = 2131361960;
			
			public const int textView17Label = 2131361961;
			
			public const int textView18 = 2131361962;
			
			public const int textView18Label = 2131361963;
			
			public const int textView19 = 2131361964;
			
			public const int textView19Label = 2131361965;
			
			public const int textView1Label = 2131361966;
			
			public const int textView2 = 2131361967;
			
			public const int textView20 = 2131361968;
			
			public const int textView20Label = 2131361969;
			
			public const int textView21 = 2131361970;
			
			public const int textView21Label = 2131361971;
			
			public const int textView22 = 2131361972;
			
			public const int textView22Label = 2131361973;
			
			public const int textView2Label = 2131361974;
			
			public const int textView3 = 2131361975;
			
			public const int textView3Label = 2131361976;
			
			public const int textViewBreakHeader = 2131361977;
			
			public const int textViewDecreaseRateHeader = 2131361978;
			
			public const int textViewDeviceBreakSubtitle = 2131361979;
			
			public const int textViewDeviceBreakTitle = 2131361980;
			
			public const int textViewDuration = 2131361981;
			
			public const int textViewDurationBreaks = 2131361982;
			
			public const int textViewDurationDecreaseRate = 2131361983;
			
			public const int textViewDurationDeviceBreaks = 2131361984;
			
			public const int textViewDurationRaiseRate = 2131361985;
			
			public const int textViewDurationRed = 2131361986;
			
			public const int textViewHeader = 2131361987;
			
			public const int textViewPrepStatus = 2131361988;
			
			public const int textViewRaiseRateHeader = 2131361989;
			
			public const int textViewRedHeaderReason = 2131361990;
			
			public const int timeText = 2131361991;
			
			public const int toastMessage = 2131361992;
			
			public const int toast_text = 2131361993;
			
			public const int trainingDate = 2131361994;
			
			public const int trainingNotUploadedStatus = 2131361995;
			
			public const int trainingStatus = 2131361996;
			
			public const int trainingTime = 2131361997;
			
			public const int training_duration_icon = 2131361998;
			
			public const int training_duration_value = 2131361999;
			
			public const int training_fragment_layout = 2131362000;
			
			public const int training_state = 2131362001;
			
			public const int trandFilterToggleButton = 2131362002;
			
			public const int tvDoExtraSession = 2131362003;
			
			public const int tvSpO2Title = 2131362004;
			
			public const int tvStatusOffline = 2131362005;
			
			public const int tv_trainings_couter_format = 2131362006;
			
			public const int txMeasurementElemDescription = 2131362007;
			
			public const int txMeasurementElemValue = 2131362008;
			
			public const int txtBP = 2131362009;
			
			public const int txtBPLabel = 2131362010;
			
			public const int txtData = 2131362011;
			
			public const int txtDiastolicBP = 2131362012;
			
			public const int txtMessage = 2131362013;
			
			public const int txtSpO2 = 2131362014;
			
			public const int txtSpO2Label = 2131362015;
			
			public const int txtSystolicBP = 2131362016;
			
			public const int upload_ecg_view = 2131362017;
			
			public const int verificationCompleteText = 2131362018;
			
			public const int viewPager = 2131362019;
			
			public const int view_center_weight = 2131362020;
			
			public const int view_nav_weight = 2131362021;
			
			public const int view_navhome_weight = 2131362022;
			
			public const int wrireSpO2DataBtn = 2131362023;
			
			public const int writeBPDataBtn = 2131362024;
			
			public const int writeBPDataLabel = 2131362025;
			
			public const int writeDataBtn = 2131362026;
			
			public const int writeDiaryDataLabel = 2131362027;
			
			public const int writeGlucoseLevelDataBtn = 2131362028;
			
			public const int writeGlucoseLevelDataLabel = 2131362029;
			
			public const int writeSpO2DataLabel = 2131362030;
			
			public const int start_training_container = 2131378176;
			
			public const int start_smwt_container = 2131378177;
			
			public const int textViewHR = 2131369984;
			
			public const int chartView = 2131369985;
			
			public const int textViewEfficiency = 2131369986;
			
			public const int textViewSmwt = 2131369987;
			
			public const int textViewPowerOff = 2131369988;
			
			public const int emulationFilesList = 2131369989;
		}

		public partial class Layout {
			static Layout() { Android.Runtime.ResourceIdManager.UpdateIdValues (); }
			private Layout() { }

			public const int activity_diary = 2131570688;

			public const int PreparingActivity = 2131558400;
			
			public const int PreparingFragment = 2131558401;
			
			public const int PreparingImpendanceFragment = 2131558402;
			
			public const int activity_borg = 2131558403;
			
			public const int activity_main = 2131558404;
			
			public const int activity_monitoring_curve_veiwer_controls = 2131558405;
			
			public const int activity_training = 2131558406;
			
			public const int analysis_verification_progress_layout = 2131558407;
			
			public const int bpspo2distance = 2131558408;
			
			public const int connect_to_server = 2131558409;
			
			public const int content_cancelpostponereason = 2131558410;
			
			public const int course_view = 2131558411;
			
			public const int custom_toast = 2131558412;
			
			public const int days_divider_chat_layout = 2131558413;
			
			public const int detailsActivity = 2131558414;
			
			public const int details_fragment = 2131558415;
			
			public const int dialog_editcomment_layout = 2131558416;
			
			public const int dialog_enter_bp = 2131558417;
			
			public const int dialog_enter_comment = 2131558418;
			
			public const int dialog_enter_spo2 = 2131558419;
			
			public const int enter_pincode_or_QR = 2131558420;
			
			public const int enter_simple_password = 2131558421;
			
			public const int events_item = 2131558422;
			
			public const int fragment_chat = 2131558423;
			
			public const int fragment_design_preferences = 2131558424;
			
			public const int fragment_holder = 2131558425;
			
			public const int fragment_training = 2131558426;
			
			public const int incoming_message_chat_layout = 2131558427;
			
			public const int layout_chat_dialog_bp = 2131558428;
			
			public const int layout_chat_dialog_glucose_level = 2131558429;
			
			public const int layout_chat_dialog_spo2 = 2131558430;
			
			public const int montage_list_item = 2131558431;
			
			public const int montageslist = 2131558432;
			
			public const int outgoing_blood_pressure_chat_layout = 2131558433;
			
			public const int outgoing_diary_chat_layout = 2131558434;
			
			public const int outgoing_glucose_level_chat_layout = 2131558435;
			
			public const int outgoing_message_chat_layout = 2131558436;
			
			public const int outgoing_special_chat_layout = 2131558437;
			
			public const int progress_dialog = 2131558438;
			
			public const int scale_view_elem = 2131558439;
			
			public const int start_smwt_fragment = 2131558440;
			
			public const int start_training_fragment = 2131558441;
			
			public const int toast = 2131558442;
			
			public const int tooglable_buttons_view = 2131558443;
			
			public const int trainig_list_item = 2131558444;
			
			public const int home_fragment = 2131574784;
			
			public const int activity_device_list = 2131562496;
			
			public const int device_list_item = 2131562497;
			
			public const int TrainingInfoFragment = 2131566592;
			
			public const int activity_training_finished = 2131566593;
			
			public const int activity_course_closed = 2131566594;
			
			public const int activity_emulation = 2131566595;
		}

		public partial class Menu {
			public const int navigation = 2131640320;
		}

		public partial class String {

			public const int DIARY_INTENSITY_1 = 2131832832;

			public const int DIARY_INTENSITY_2 = 2131832833;

			public const int DIARY_INTENSITY_3 = 2131832834;

			public const int DIARY_INTENSITY_4 = 2131832835;
			public const int AccessProvider = 2131821211;
			
			public const int BluetoothIsDisabled = 2131821212;
			
			public const int ConnectionIsLost = 2131821213;
			
			public const int ConnectionRestored = 2131821214;
			
			public const int DEVICE_ADDRESS_PREF = 2131821215;
			
			public const int DEVICE_TYPE_PREF = 2131821216;
			
			public const int DIARY_NONE = 2131821217;
			
			public const int DIARY_QUESTION_1 = 2131821218;
			
			public const int DIARY_QUESTION_2 = 2131821219;
			
			public const int DIARY_QUESTION_3 = 2131821220;
			
			public const int DIARY_QUESTION_5 = 2131821221;
			
			public const int DIARY_QUESTION_6 = 2131821222;
			
			public const int DIARY_QUESTION_6_UNIT = 2131821223;
			
			public const int DIARY_QUESTION_7 = 2131821224;
			
			public const int DoubleKickMessage = 2131821225;
			
			public const int EMULATION_RECORD_FILE_PATH_PREF = 2131821226;
			
			public const int EndOf6minWalkManual = 2131821227;
			
			public const int ErrorTextReconnF = 2131821228;
			
			public const int EventDescriptionEpisodeDetected = 2131821229;
			
			public const int EventDescriptionHRTooHigh = 2131821230;
			
			public const int EventDescriptionHRTooLow = 2131821231;
			
			public const int HRDBatteryIsAlmostDepleted = 2131821232;
			
			public const int HRDBatteryIsLow = 2131821233;
			
			public const int HeartRate = 2131821234;
			
			public const int HeartbeatDetected = 2131821235;
			
			public const int LowBatteryPhoneToBeCharged = 2131821236;
			
			public const int PREFS_FORCE_UPDATE_FW = 2131821237;
			
			public const int PrepareStartTraining = 2131821238;
			
			public const int RePairDevice = 2131821239;
			
			public const int SERVICE_STATE_PREF = 2131821240;
			
			public const int SOUND_NOTIFICATIONS_ENABLED_KEY = 2131821241;
			
			public const int SixMWT_STOP_WALKING = 2131821242;
			
			public const int SpO2Title = 2131821243;
			
			public const int TABatteryLow = 2131821244;
			
			public const int TrainingFragment_smwt_end_body = 2131821245;
			
			public const int TrainingFragment_smwt_end_title = 2131821246;
			
			public const int TrainingFragment_stopTraining_alert_body = 2131821247;
			
			public const int TrainingFragment_stopTraining_alert_title = 2131821248;
			
			public const int TrainingFragment_training_end_alert_body = 2131821249;
			
			public const int WARNING = 2131821250;
			
			public const int actionOk = 2131821251;
			
			public const int active_training_id_key = 2131821252;
			
			public const int allowDisconnectPrefKey = 2131821253;
			
			public const int appVersionPrefKey = 2131821254;
			
			public const int app_cancel = 2131821255;
			
			public const int app_needs_to_make_session = 2131821256;
			
			public const int bleservice_isrecording = 2131821257;
			
			public const int bondedDeviceDisplayNamePrefKey = 2131821258;
			
			public const int bondedDeviceDisplaySerialPrefKey = 2131821259;
			
			public const int bondedDeviceSystemNamePrefKey = 2131821260;
			
			public const int bp_spo2_edit_data = 2131821261;
			
			public const int bp_spo2_value = 2131821262;
			
			public const int breakdevice_subtitle_bluetooth_disabled = 2131821263;
			
			public const int breakdevice_subtitle_disconnected = 2131821264;
			
			public const int breakdevice_title_bluetooth_disabled = 2131821265;
			
			public const int breakdevice_title_disconnected = 2131821266;
			
			public const int btnActions_Cancel = 2131821267;
			
			public const int btnActions_OK = 2131821268;
			
			public const int butonDiscardCS = 2131821269;
			
			public const int cancelButtonCaption = 2131821270;
			
			public const int cancel_button = 2131821271;
			
			public const int changes_not_uploaded_message = 2131821272;
			
			public const int chat_empty_print_text = 2131821273;
			
			public const int chat_empty_text = 2131821274;
			
			public const int clearCoursePrefKey = 2131821275;
			
			public const int common_cancel = 2131821276;
			
			public const int common_ok = 2131821277;
			
			public const int confirmation = 2131821278;
			
			public const int connectivity = 2131821279;
			
			public const int courseIsClosed = 2131821280;
			
			public const int coursePrefKey = 2131821281;
			
			public const int course_label_date_not_actual = 2131821282;
			
			public const int course_label_end_indefinite = 2131821283;
			
			public const int course_label_end_single = 2131821284;
			
			public const int course_label_end_until = 2131821285;
			
			public const int course_label_end_x_value = 2131821286;
			
			public const int course_label_format_trainings_value = 2131821287;
			
			public const int course_label_message_courselost = 2131821288;
			
			public const int course_label_status_offline = 2131821289;
			
			public const int course_label_status_remained_value = 2131821290;
			
			public const int createOfflineCoursePrefKey = 2131821291;
			
			public const int current_device_type = 2131821292;
			
			public const int dalnodex_api_key = 2131821293;
			
			public const int dalnodex_api_version_key = 2131821294;
			
			public const int dashboard_no_more_sessions = 2131821295;
			
			public const int deleteSelectedCourse = 2131821296;
			
			public const int detail_distance_6MWT = 2131821297;
			
			public const int device_mr = 2131821298;
			
			public const int device_search = 2131821299;
			
			public const int do_update = 2131821300;
			
			public const int ecg_upload_error = 2131821301;
			
			public const int ecg_upload_success = 2131821302;
			
			public const int electrodes_are_switched_off = 2131821303;
			
			public const int electrods_impedance_all_at_normal = 2131821304;
			
			public const int endOfSession = 2131821305;
			
			public const int enter_spo2 = 2131821306;
			
			public const int exit_button = 2131821307;
			
			public const int extPrefEnterPassword = 2131821308;
			
			public const int extPrefHasBeenOpened = 2131821309;
			
			public const int extPrefKey = 2131821310;
			
			public const int fcm_token_pref = 2131821311;
			
			public const int hardshell_send_test_message = 2131821312;
			
			public const int heartRateHigh = 2131821313;
			
			public const int heartRateLow = 2131821314;
			
			public const int heartRateMovesDown = 2131821315;
			
			public const int heartRateMovesUp = 2131821316;
			
			public const int httpResponseFailed = 2131821317;
			
			public const int impedance_show_digital_settings = 2131821318;
			
			public const int incoming_message = 2131821319;
			
			public const int istraining = 2131821320;
			
			public const int key_firebase_token = 2131821321;
			
			public const int key_montage = 2131821322;
			
			public const int key_reset_media_server = 2131821323;
			
			public const int key_selected_device = 2131821324;
			
			public const int key_track_location = 2131821325;
			
			public const int label_message = 2131821326;
			
			public const int label_ok = 2131821327;
			
			public const int last_connected_device = 2131821328;
			
			public const int main_KMin = 2131821329;
			
			public const int main_KMm = 2131821330;
			
			public const int main_exit_alert = 2131821331;
			
			public const int main_fiActivityBigBef = 2131821332;
			
			public const int main_fiActivityBigNormal = 2131821333;
			
			public const int main_fiActivityBradir = 2131821334;
			
			public const int main_fiActivityDno = 2131821335;
			
			public const int main_fiActivityElWithNarrowQRS = 2131821336;
			
			public const int main_fiActivityElWithWQRS = 2131821337;
			
			public const int main_fiActivityElectrodeBreakDetected = 2131821338;
			
			public const int main_fiActivityHeartRateDecrease = 2131821339;
			
			public const int main_fiActivityJump = 2131821340;
			
			public const int main_fiActivityPairsQRS = 2131821341;
			
			public const int main_fiActivityPolytopeQRS = 2131821342;
			
			public const int main_fiActivitySTachicardia = 2131821343;
			
			public const int main_fiActivitySh = 2131821344;
			
			public const int main_fiActivityTrig = 2131821345;
			
			public const int main_fiActivityTripletsQRS = 2131821346;
			
			public const int main_fiActivityVTachicardia = 2131821347;
			
			public const int main_fiActivityVTachicardiaMultiforma = 2131821348;
			
			public const int main_fiCSDeppression = 2131821349;
			
			public const int main_fiCSElevation = 2131821350;
			
			public const int main_fiEventBP = 2131821351;
			
			public const int main_fiEventBodyTemp = 2131821352;
			
			public const int main_fiEventSpO2 = 2131821353;
			
			public const int main_fiEventText = 2131821354;
			
			public const int main_fiReconnected = 2131821355;
			
			public const int main_fiSignalBreak = 2131821356;
			
			public const int messageNotUploadedCS = 2131821357;
			
			public const int messageNotUploadedTrainings = 2131821358;
			
			public const int monitoring_poseSensorHorizontalPosition = 2131821359;
			
			public const int monitoring_poseSensorVerticalPosition = 2131821360;
			
			public const int monitoring_userEvent = 2131821361;
			
			public const int monitoring_userEventAdded = 2131821362;
			
			public const int montageCR2_1Lead = 2131821363;
			
			public const int montageCR2_2Leads = 2131821364;
			
			public const int montageCR2_6Leads = 2131821365;
			
			public const int montageCR2_WaistCute = 2131821366;
			
			public const int montagePS8EX_12Leads = 2131821367;
			
			public const int montagePS8EX_12Leads_Breath = 2131821368;
			
			public const int montagePS8EX_6Leads = 2131821369;
			
			public const int montagePrefKey = 2131821370;
			
			public const int need_permission = 2131821371;
			
			public const int need_permission_btn_OpenAppSettings = 2131821372;
			
			public const int need_permission_location = 2131821373;
			
			public const int need_permission_locationForSendLocation = 2131821374;
			
			public const int need_permission_messageTemplate = 2131821375;
			
			public const int need_permission_notification = 2131821376;
			
			public const int notificationLabel_Error = 2131821377;
			
			public const int offlineCourse = 2131821378;
			
			public const int option_curveXscaleIndex_key = 2131821379;
			
			public const int option_curveYscaleIndex_key = 2131821380;
			
			public const int pass_steps_message = 2131821381;
			
			public const int permission_location_services_disabled = 2131821382;
			
			public const int permission_settings = 2131821383;
			
			public const int pinErrorMessageTitle = 2131821384;
			
			public const int pinIsAbsent = 2131821385;
			
			public const int pinIsInvalid = 2131821386;
			
			public const int pinIsWrong = 2131821387;
			
			public const int pincodeEnterText = 2131821388;
			
			public const int polyspectrum8ex_send_test_message = 2131821389;
			
			public const int power_off_on_session_filish_key = 2131821390;
			
			public const int pref_apikey_course = 2131821391;
			
			public const int pref_default_ecgdevice_fw_version = 2131821392;
			
			public const int pref_default_server_address = 2131821393;
			
			public const int pref_device_device_time = 2131821394;
			
			public const int pref_device_last_video = 2131821395;
			
			public const int pref_key_auto_upload_changesets = 2131821396;
			
			public const int pref_key_autoupdate_course = 2131821397;
			
			public const int pref_key_check_analysis = 2131821398;
			
			public const int pref_key_device_category_address = 2131821399;
			
			public const int pref_key_device_category_connected = 2131821400;
			
			public const int pref_key_device_category_list = 2131821401;
			
			public const int pref_key_ecgdevice_fw_version = 2131821402;
			
			public const int pref_key_enable_ext_settings = 2131821403;
			
			public const int pref_key_force_offline = 2131821404;
			
			public const int pref_key_log_last_data_frames = 2131821405;
			
			public const int pref_key_run_emulation = 2131821406;
			
			public const int pref_key_server_address = 2131821407;
			
			public const int pref_key_set_default = 2131821408;
			
			public const int pref_key_tutorial = 2131821409;
			
			public const int pref_serveraddress = 2131821410;
			
			public const int pref_set_default_settings = 2131821411;
			
			public const int pref_set_default_title = 2131821412;
			
			public const int prefsServerUrl = 2131821413;
			
			public const int prod_server_address = 2131821414;
			
			public const int questionnaireURL = 2131821415;
			
			public const int save_session_content = 2131821416;
			
			public const int save_session_storage_settings = 2131821417;
			
			public const int save_session_title = 2131821418;
			
			public const int selectedDeviceAddressPrefKey = 2131821419;
			
			public const int selectedDevicePrefKey = 2131821420;
			
			public const int sendLocationPrefKey = 2131821421;
			
			public const int sessionInfoFormat = 2131821422;
			
			public const int sessions_distance_meters = 2131821423;
			
			public const int show_bloodpressure_title = 2131821424;
			
			public const int show_saturation_title = 2131821425;
			
			public const int show_sugar_title = 2131821426;
			
			public const int sound_enabled_key = 2131821427;
			
			public const int srError_CourseWasNotLinked = 2131821428;
			
			public const int srError_TrainingNotForEmulation = 2131821429;
			
			public const int start_new_session_text = 2131821430;
			
			public const int subscriberStringFormat = 2131821431;
			
			public const int subscriber_none_selected = 2131821432;
			
			public const int teitle_training_events = 2131821433;
			
			public const int textview_AvHR = 2131821434;
			
			public const int textview_BPAfter = 2131821435;
			
			public const int textview_BPBefore = 2131821436;
			
			public const int textview_BorgScale = 2131821437;
			
			public const int textview_HR_proportion = 2131821438;
			
			public const int textview_SaturationAfter = 2131821439;
			
			public const int textview_SaturationBefore = 2131821440;
			
			public const int textview_comment = 2131821441;
			
			public const int textview_date = 2131821442;
			
			public const int textview_duration = 2131821443;
			
			public const int textview_period = 2131821444;
			
			public const int textview_share_ecg_text = 2131821445;
			
			public const int textview_step_count = 2131821446;
			
			public const int textview_step_rate = 2131821447;
			
			public const int textview_training_HR = 2131821448;
			
			public const int time_limit_reached = 2131821449;
			
			public const int trainingID_textview = 2131821450;
			
			public const int trainingStatus_absent = 2131821451;
			
			public const int trainingStatus_complited = 2131821452;
			
			public const int trainingStatus_planed = 2131821453;
			
			public const int training_can_be_closed = 2131821454;
			
			public const int training_dataFormat = 2131821455;
			
			public const int training_description_smwt = 2131821456;
			
			public const int training_duration_number = 2131821457;
			
			public const int training_duration_number_no_goal = 2131821458;
			
			public const int training_label_reject_all_changes = 2131821459;
			
			public const int training_preparation_start = 2131821460;
			
			public const int tsPostponeReasonHeader = 2131821461;
			
			public const int tssCancelReasonHeader = 2131821462;
			
			public const int typeSport6minWalk = 2131821463;
			
			public const int unlinkCoursePrefKey = 2131821464;
			
			public const int userEventSent = 2131821465;
			
			public const int verification_records_count = 2131821466;
			
			public const int vibration_enabled_key = 2131821467;
			
			public const int youCanStopTraining = 2131821468;
			
			public const int ANALYSIS_VERIFICATION_FOLDER_PREF = 2131836928;
			
			public const int string_no_edf_files = 2131828736;
		}

		public partial class Style {
			public const int AlertDialogTheme = 2131886080;
			
			public const int AppTheme = 2131886081;
			
			public const int MaterialAlertDialogStyle = 2131886082;
			
			public const int ThemeOverlay_App_MaterialAlertDialog = 2131886083;
			
			public const int ViewDropShadowStyle = 2131886084;
		}

		public partial class Xml {
			public const int preferences = 2132017155;
			
			public const int preferences_ext = 2132017156;
		}
	}
}
#pragma warning restore 1591
