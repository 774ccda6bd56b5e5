#pragma warning disable 1591

namespace ECGSmartTrainer {
	
	
	/// <summary>
	///  Resource class
	///</summary>
	public partial class Resource {
		
		public partial class String {
			
			public const int abc_action_bar_home_description = 2131820544;
			
			public const int abc_action_bar_up_description = 2131820545;
			
			public const int abc_action_menu_overflow_description = 2131820546;
			
			public const int abc_action_mode_done = 2131820547;
			
			public const int abc_activity_chooser_view_see_all = 2131820548;
			
			public const int abc_activitychooserview_choose_application = 2131820549;
			
			public const int abc_capital_off = 2131820550;
			
			public const int abc_capital_on = 2131820551;
			
			public const int abc_menu_alt_shortcut_label = 2131820552;
			
			public const int abc_menu_ctrl_shortcut_label = 2131820553;
			
			public const int abc_menu_delete_shortcut_label = 2131820554;
			
			public const int abc_menu_enter_shortcut_label = 2131820555;
			
			public const int abc_menu_function_shortcut_label = 2131820556;
			
			public const int abc_menu_meta_shortcut_label = 2131820557;
			
			public const int abc_menu_shift_shortcut_label = 2131820558;
			
			public const int abc_menu_space_shortcut_label = 2131820559;
			
			public const int abc_menu_sym_shortcut_label = 2131820560;
			
			public const int abc_prepend_shortcut_label = 2131820561;
			
			public const int abc_search_hint = 2131820562;
			
			public const int abc_searchview_description_clear = 2131820563;
			
			public const int abc_searchview_description_query = 2131820564;
			
			public const int abc_searchview_description_search = 2131820565;
			
			public const int abc_searchview_description_submit = 2131820566;
			
			public const int abc_searchview_description_voice = 2131820567;
			
			public const int abc_shareactionprovider_share_with = 2131820568;
			
			public const int abc_shareactionprovider_share_with_application = 2131820569;
			
			public const int abc_toolbar_collapse_description = 2131820570;
			
			public const int analysis_verification_complete_text = 2131820571;
			
			public const int analysis_verification_header_text = 2131820572;
			
			public const int analysis_verification_records_count_text = 2131820573;
			
			public const int androidx_startup = 2131820574;
			
			public const int appbar_scrolling_view_behavior = 2131820576;
			
			public const int app_name = 2131820575;
			
			public const int arc_content_description = 2131820577;
			
			public const int attention_title = 2131820578;
			
			public const int borg_enterBorg = 2131820579;
			
			public const int borg_load_severity_assestment = 2131820580;
			
			public const int borg_rate_11 = 2131820581;
			
			public const int borg_rate_12 = 2131820582;
			
			public const int borg_rate_13 = 2131820583;
			
			public const int borg_rate_15 = 2131820584;
			
			public const int borg_rate_17 = 2131820585;
			
			public const int borg_rate_19 = 2131820586;
			
			public const int borg_rate_6 = 2131820587;
			
			public const int borg_rate_7 = 2131820588;
			
			public const int borg_rate_9 = 2131820589;
			
			public const int borg_rate_subtitle = 2131820590;
			
			public const int bottom_sheet_behavior = 2131820591;
			
			public const int bottomsheet_action_collapse = 2131820592;
			
			public const int bottomsheet_action_expand = 2131820593;
			
			public const int bottomsheet_action_expand_halfway = 2131820594;
			
			public const int bottomsheet_drag_handle_clicked = 2131820595;
			
			public const int bottomsheet_drag_handle_content_description = 2131820596;
			
			public const int bp_value_after = 2131820597;
			
			public const int bp_value_before = 2131820598;
			
			public const int btn_start_walking = 2131820599;
			
			public const int button_cancel = 2131820600;
			
			public const int button_choose_montage = 2131820601;
			
			public const int button_link_another_device = 2131820602;
			
			public const int button_link_course = 2131820603;
			
			public const int button_link_device = 2131820604;
			
			public const int button_open_extra_settings = 2131820605;
			
			public const int button_scan = 2131820606;
			
			public const int button_scan_dmcode = 2131820607;
			
			public const int button_scan_qr = 2131820608;
			
			public const int button_session_finished = 2131820609;
			
			public const int button_unlink_course = 2131820610;
			
			public const int call_notification_answer_action = 2131820611;
			
			public const int call_notification_answer_video_action = 2131820612;
			
			public const int call_notification_decline_action = 2131820613;
			
			public const int call_notification_hang_up_action = 2131820614;
			
			public const int call_notification_incoming_text = 2131820615;
			
			public const int call_notification_ongoing_text = 2131820616;
			
			public const int call_notification_screening_text = 2131820617;
			
			public const int changelog_worker_notif_send_course_data = 2131820618;
			
			public const int changelog_worker_notif_send_results = 2131820619;
			
			public const int changelog_worker_notif_starting = 2131820620;
			
			public const int changelog_worker_notif_title = 2131820621;
			
			public const int changelog_worker_notif_uploading_EDF = 2131820622;
			
			public const int character_counter_content_description = 2131820623;
			
			public const int character_counter_overflowed_content_description = 2131820624;
			
			public const int character_counter_pattern = 2131820625;
			
			public const int chat_bp_glucose_level = 2131820626;
			
			public const int chat_bp_item_text = 2131820627;
			
			public const int chat_edit_text_placeholder = 2131820628;
			
			public const int chat_empty_layout_placeholder = 2131820629;
			
			public const int chat_empty_layout_placeholder_subtext = 2131820630;
			
			public const int chat_empty_layout_placeholder_subtext_spo2_bp = 2131820631;
			
			public const int chat_message_text = 2131820632;
			
			public const int chat_spo2_item_text = 2131820633;
			
			public const int clear_text_end_icon_content_description = 2131820634;
			
			public const int com_google_firebase_crashlytics_mapping_file_id = 2131820635;
			
			public const int comment_custom_hint = 2131820636;
			
			public const int common_google_play_services_enable_button = 2131820637;
			
			public const int common_google_play_services_enable_text = 2131820638;
			
			public const int common_google_play_services_enable_title = 2131820639;
			
			public const int common_google_play_services_install_button = 2131820640;
			
			public const int common_google_play_services_install_text = 2131820641;
			
			public const int common_google_play_services_install_title = 2131820642;
			
			public const int common_google_play_services_notification_channel_name = 2131820643;
			
			public const int common_google_play_services_notification_ticker = 2131820644;
			
			public const int common_google_play_services_unknown_issue = 2131820645;
			
			public const int common_google_play_services_unsupported_text = 2131820646;
			
			public const int common_google_play_services_update_button = 2131820647;
			
			public const int common_google_play_services_update_text = 2131820648;
			
			public const int common_google_play_services_update_title = 2131820649;
			
			public const int common_google_play_services_updating_text = 2131820650;
			
			public const int common_google_play_services_wear_update_text = 2131820651;
			
			public const int common_open_on_phone = 2131820652;
			
			public const int common_signin_button_text = 2131820653;
			
			public const int common_signin_button_text_long = 2131820654;
			
			public const int connection_break = 2131820655;
			
			public const int connection_restored = 2131820656;
			
			public const int copy = 2131820657;
			
			public const int copy_toast_msg = 2131820658;
			
			public const int default_server_url = 2131820659;
			
			public const int default_web_client_id = 2131820660;
			
			public const int details_actual_time_interval = 2131820661;
			
			public const int details_average_hr = 2131820662;
			
			public const int details_pulse_in_range_percentage = 2131820663;
			
			public const int device_hs = 2131820664;
			
			public const int device_name_serial = 2131820665;
			
			public const int device_ps8 = 2131820666;
			
			public const int diary_body_weight = 2131820667;
			
			public const int diary_body_weight_placeholder = 2131820668;
			
			public const int diary_body_weight_unit = 2131820669;
			
			public const int diary_breath_shortness = 2131820670;
			
			public const int diary_breath_shortness_at_rest = 2131820671;
			
			public const int diary_breath_shortness_at_rest_question = 2131820672;
			
			public const int diary_breath_shortness_on_exertion = 2131820673;
			
			public const int diary_breath_shortness_on_exertion_question = 2131820674;
			
			public const int diary_check_data = 2131820675;
			
			public const int diary_comment = 2131820676;
			
			public const int diary_heart_pain_attack = 2131820677;
			
			public const int diary_heart_pain_attacks_number_question = 2131820678;
			
			public const int diary_intensity_1 = 2131820679;
			
			public const int diary_intensity_4 = 2131820680;
			
			public const int diary_intensity_7 = 2131820681;
			
			public const int diary_intensity_9 = 2131820682;
			
			public const int diary_not_bothered = 2131820683;
			
			public const int diary_pain_behind_chest = 2131820684;
			
			public const int diary_pain_behind_chest_question = 2131820685;
			
			public const int diary_rate_intensity = 2131820686;
			
			public const int diary_title = 2131820687;
			
			public const int distance_custom_hint = 2131820688;
			
			public const int dm_scan_hint = 2131820689;
			
			public const int ecg_time_unit = 2131820690;
			
			public const int ecg_value_unit = 2131820691;
			
			public const int edit_comment_text = 2131820692;
			
			public const int empty_value_placeholder = 2131820693;
			
			public const int enable_gps_for_tracking = 2131820694;
			
			public const int enter_pin_code = 2131820695;
			
			public const int error_a11y_label = 2131820696;
			
			public const int error_icon_content_description = 2131820697;
			
			public const int error_network_unreachable = 2131820698;
			
			public const int error_server_link_probably_not_dalnodex_on_other_side = 2131820699;
			
			public const int error_server_link_title = 2131820700;
			
			public const int error_server_link_too_many_requests = 2131820701;
			
			public const int error_server_link_unknown_error = 2131820702;
			
			public const int error_server_link_wrong_pin = 2131820703;
			
			public const int error_server_name_not_found = 2131820704;
			
			public const int error_server_network_error = 2131820705;
			
			public const int error_server_timeout = 2131820706;
			
			public const int error_uploading = 2131820707;
			
			public const int event_name_AF = 2131820708;
			
			public const int event_name_AVBlock = 2131820709;
			
			public const int event_name_AVBlockI = 2131820710;
			
			public const int event_name_Brad = 2131820711;
			
			public const int event_name_ElectrodeBreak = 2131820712;
			
			public const int event_name_FrequentExtrasystole = 2131820713;
			
			public const int event_name_LBBB = 2131820714;
			
			public const int event_name_LowHR = 2131820715;
			
			public const int event_name_PoseHorizontal = 2131820716;
			
			public const int event_name_PoseVertical = 2131820717;
			
			public const int event_name_SABclock = 2131820718;
			
			public const int event_name_STDepression = 2131820719;
			
			public const int event_name_STDepression_Low = 2131820720;
			
			public const int event_name_STElevation = 2131820721;
			
			public const int event_name_STElevation_Low = 2131820722;
			
			public const int event_name_SVExtrasystoleBeat = 2131820723;
			
			public const int event_name_SVTach = 2131820724;
			
			public const int event_name_SinusArrest = 2131820725;
			
			public const int event_name_UserEvent = 2131820726;
			
			public const int event_name_UserEvent_BPMValue = 2131820727;
			
			public const int event_name_UserEvent_TimeValue = 2131820728;
			
			public const int event_name_VExtrasystoleBeat = 2131820729;
			
			public const int event_name_VF = 2131820730;
			
			public const int event_name_VTach = 2131820731;
			
			public const int event_name_eventBP = 2131820732;
			
			public const int event_name_eventBodyTemp = 2131820733;
			
			public const int event_name_eventSpO2 = 2131820734;
			
			public const int event_name_eventText = 2131820735;
			
			public const int events_notification_channel_description = 2131820736;
			
			public const int events_notification_channel_name = 2131820737;
			
			public const int exit_string = 2131820738;
			
			public const int expand_button_title = 2131820739;
			
			public const int exposed_dropdown_menu_content_description = 2131820740;
			
			public const int fab_transformation_scrim_behavior = 2131820741;
			
			public const int fab_transformation_sheet_behavior = 2131820742;
			
			public const int fallback_menu_item_copy_link = 2131820743;
			
			public const int fallback_menu_item_open_in_browser = 2131820744;
			
			public const int fallback_menu_item_share_link = 2131820745;
			
			public const int fcm_fallback_notification_channel_label = 2131820746;
			
			public const int force_send = 2131820747;
			
			public const int found_devices_string = 2131820748;
			
			public const int fw_version_summary_placeholder = 2131820749;
			
			public const int gcm_defaultSenderId = 2131820750;
			
			public const int gcm_fallback_notification_channel_label = 2131820751;
			
			public const int go_to_settings_text = 2131820752;
			
			public const int google_api_key = 2131820753;
			
			public const int google_app_id = 2131820754;
			
			public const int google_crash_reporting_api_key = 2131820755;
			
			public const int google_storage_bucket = 2131820756;
			
			public const int hide_bottom_view_on_scroll_behavior = 2131820757;
			
			public const int hour_unit = 2131820758;
			
			public const int icon_content_description = 2131820759;
			
			public const int item_view_role_description = 2131820760;
			
			public const int label_bp = 2131820761;
			
			public const int label_spo2 = 2131820762;
			
			public const int lf_35hz_filter_string = 2131820763;
			
			public const int library_name = 2131820764;
			
			public const int link_course_hint_string = 2131820765;
			
			public const int link_course_title = 2131820766;
			
			public const int link_device_title = 2131820767;
			
			public const int link_divice_dialog_title = 2131820768;
			
			public const int m3_exceed_max_badge_text_suffix = 2131820769;
			
			public const int m3_ref_typeface_brand_medium = 2131820770;
			
			public const int m3_ref_typeface_brand_regular = 2131820771;
			
			public const int m3_ref_typeface_plain_medium = 2131820772;
			
			public const int m3_ref_typeface_plain_regular = 2131820773;
			
			public const int m3_sys_motion_easing_emphasized = 2131820774;
			
			public const int m3_sys_motion_easing_emphasized_accelerate = 2131820775;
			
			public const int m3_sys_motion_easing_emphasized_decelerate = 2131820776;
			
			public const int m3_sys_motion_easing_emphasized_path_data = 2131820777;
			
			public const int m3_sys_motion_easing_legacy = 2131820778;
			
			public const int m3_sys_motion_easing_legacy_accelerate = 2131820779;
			
			public const int m3_sys_motion_easing_legacy_decelerate = 2131820780;
			
			public const int m3_sys_motion_easing_linear = 2131820781;
			
			public const int m3_sys_motion_easing_standard = 2131820782;
			
			public const int m3_sys_motion_easing_standard_accelerate = 2131820783;
			
			public const int m3_sys_motion_easing_standard_decelerate = 2131820784;
			
			public const int material_clock_display_divider = 2131820785;
			
			public const int material_clock_toggle_content_description = 2131820786;
			
			public const int material_hour_24h_suffix = 2131820787;
			
			public const int material_hour_selection = 2131820788;
			
			public const int material_hour_suffix = 2131820789;
			
			public const int material_minute_selection = 2131820790;
			
			public const int material_minute_suffix = 2131820791;
			
			public const int material_motion_easing_accelerated = 2131820792;
			
			public const int material_motion_easing_decelerated = 2131820793;
			
			public const int material_motion_easing_emphasized = 2131820794;
			
			public const int material_motion_easing_linear = 2131820795;
			
			public const int material_motion_easing_standard = 2131820796;
			
			public const int material_slider_range_end = 2131820797;
			
			public const int material_slider_range_start = 2131820798;
			
			public const int material_slider_value = 2131820799;
			
			public const int material_timepicker_am = 2131820800;
			
			public const int material_timepicker_clock_mode_description = 2131820801;
			
			public const int material_timepicker_hour = 2131820802;
			
			public const int material_timepicker_minute = 2131820803;
			
			public const int material_timepicker_pm = 2131820804;
			
			public const int material_timepicker_select_time = 2131820805;
			
			public const int material_timepicker_text_input_mode_description = 2131820806;
			
			public const int meter_unit = 2131820807;
			
			public const int minute_unit = 2131820808;
			
			public const int montage_name_cr2_1_lead = 2131820809;
			
			public const int montage_name_cr2_2_leads = 2131820810;
			
			public const int montage_name_cr2_6_leads = 2131820811;
			
			public const int montage_name_cr2_waistcoat = 2131820812;
			
			public const int montage_name_ps8ex_12_leads = 2131820813;
			
			public const int montage_name_ps8ex_12_leads_breath = 2131820814;
			
			public const int montage_name_ps8ex_6_leads = 2131820815;
			
			public const int montage_select_title = 2131820816;
			
			public const int mtrl_badge_numberless_content_description = 2131820817;
			
			public const int mtrl_checkbox_button_icon_path_checked = 2131820818;
			
			public const int mtrl_checkbox_button_icon_path_group_name = 2131820819;
			
			public const int mtrl_checkbox_button_icon_path_indeterminate = 2131820820;
			
			public const int mtrl_checkbox_button_icon_path_name = 2131820821;
			
			public const int mtrl_checkbox_button_path_checked = 2131820822;
			
			public const int mtrl_checkbox_button_path_group_name = 2131820823;
			
			public const int mtrl_checkbox_button_path_name = 2131820824;
			
			public const int mtrl_checkbox_button_path_unchecked = 2131820825;
			
			public const int mtrl_checkbox_state_description_checked = 2131820826;
			
			public const int mtrl_checkbox_state_description_indeterminate = 2131820827;
			
			public const int mtrl_checkbox_state_description_unchecked = 2131820828;
			
			public const int mtrl_chip_close_icon_content_description = 2131820829;
			
			public const int mtrl_exceed_max_badge_number_content_description = 2131820830;
			
			public const int mtrl_exceed_max_badge_number_suffix = 2131820831;
			
			public const int mtrl_picker_a11y_next_month = 2131820832;
			
			public const int mtrl_picker_a11y_prev_month = 2131820833;
			
			public const int mtrl_picker_announce_current_range_selection = 2131820834;
			
			public const int mtrl_picker_announce_current_selection = 2131820835;
			
			public const int mtrl_picker_announce_current_selection_none = 2131820836;
			
			public const int mtrl_picker_cancel = 2131820837;
			
			public const int mtrl_picker_confirm = 2131820838;
			
			public const int mtrl_picker_date_header_selected = 2131820839;
			
			public const int mtrl_picker_date_header_title = 2131820840;
			
			public const int mtrl_picker_date_header_unselected = 2131820841;
			
			public const int mtrl_picker_day_of_week_column_header = 2131820842;
			
			public const int mtrl_picker_end_date_description = 2131820843;
			
			public const int mtrl_picker_invalid_format = 2131820844;
			
			public const int mtrl_picker_invalid_format_example = 2131820845;
			
			public const int mtrl_picker_invalid_format_use = 2131820846;
			
			public const int mtrl_picker_invalid_range = 2131820847;
			
			public const int mtrl_picker_navigate_to_current_year_description = 2131820848;
			
			public const int mtrl_picker_navigate_to_year_description = 2131820849;
			
			public const int mtrl_picker_out_of_range = 2131820850;
			
			public const int mtrl_picker_range_header_only_end_selected = 2131820851;
			
			public const int mtrl_picker_range_header_only_start_selected = 2131820852;
			
			public const int mtrl_picker_range_header_selected = 2131820853;
			
			public const int mtrl_picker_range_header_title = 2131820854;
			
			public const int mtrl_picker_range_header_unselected = 2131820855;
			
			public const int mtrl_picker_save = 2131820856;
			
			public const int mtrl_picker_start_date_description = 2131820857;
			
			public const int mtrl_picker_text_input_date_hint = 2131820858;
			
			public const int mtrl_picker_text_input_date_range_end_hint = 2131820859;
			
			public const int mtrl_picker_text_input_date_range_start_hint = 2131820860;
			
			public const int mtrl_picker_text_input_day_abbr = 2131820861;
			
			public const int mtrl_picker_text_input_month_abbr = 2131820862;
			
			public const int mtrl_picker_text_input_year_abbr = 2131820863;
			
			public const int mtrl_picker_today_description = 2131820864;
			
			public const int mtrl_picker_toggle_to_calendar_input_mode = 2131820865;
			
			public const int mtrl_picker_toggle_to_day_selection = 2131820866;
			
			public const int mtrl_picker_toggle_to_text_input_mode = 2131820867;
			
			public const int mtrl_picker_toggle_to_year_selection = 2131820868;
			
			public const int mtrl_switch_thumb_group_name = 2131820869;
			
			public const int mtrl_switch_thumb_path_checked = 2131820870;
			
			public const int mtrl_switch_thumb_path_morphing = 2131820871;
			
			public const int mtrl_switch_thumb_path_name = 2131820872;
			
			public const int mtrl_switch_thumb_path_pressed = 2131820873;
			
			public const int mtrl_switch_thumb_path_unchecked = 2131820874;
			
			public const int mtrl_switch_track_decoration_path = 2131820875;
			
			public const int mtrl_switch_track_path = 2131820876;
			
			public const int mtrl_timepicker_cancel = 2131820877;
			
			public const int mtrl_timepicker_confirm = 2131820878;
			
			public const int need_bt_permission_location = 2131820879;
			
			public const int need_bt_permission_message_template = 2131820880;
			
			public const int need_bt_permission_nerby_devices = 2131820881;
			
			public const int need_location_permission = 2131820882;
			
			public const int no_comment = 2131820883;
			
			public const int no_events = 2131820884;
			
			public const int no_found_devices_hint = 2131820885;
			
			public const int none = 2131820886;
			
			public const int none_found = 2131820887;
			
			public const int none_paired = 2131820888;
			
			public const int not_set = 2131820889;
			
			public const int not_uploaded_status_text = 2131820890;
			
			public const int notif_stop_walking_6mwt = 2131820891;
			
			public const int notification_channel_name = 2131820892;
			
			public const int notification_session_reminder = 2131820893;
			
			public const int offline_course_data_loss_threat_message = 2131820894;
			
			public const int offline_course_text = 2131820895;
			
			public const int ongoing_session_charge_level_text = 2131820896;
			
			public const int ongoing_session_subtitle_decrease_rate = 2131820897;
			
			public const int ongoing_session_subtitle_device_bluetooth_break = 2131820898;
			
			public const int ongoing_session_subtitle_device_break = 2131820899;
			
			public const int ongoing_session_subtitle_electrode_break = 2131820900;
			
			public const int ongoing_session_subtitle_raise_rate = 2131820901;
			
			public const int ongoing_session_title_default = 2131820902;
			
			public const int ongoing_session_title_device_bluetooth_break = 2131820903;
			
			public const int ongoing_session_title_device_break = 2131820904;
			
			public const int ongoing_session_title_electrode_break = 2131820905;
			
			public const int ongoing_session_title_red_stop = 2131820906;
			
			public const int paired_devices_string = 2131820907;
			
			public const int password_toggle_content_description = 2131820908;
			
			public const int path_password_eye = 2131820909;
			
			public const int path_password_eye_mask_strike_through = 2131820910;
			
			public const int path_password_eye_mask_visible = 2131820911;
			
			public const int path_password_strike_through = 2131820912;
			
			public const int postpone_custom_hint = 2131820913;
			
			public const int postpone_reason_busy = 2131820914;
			
			public const int postpone_reason_device_malfunction = 2131820915;
			
			public const int postpone_reason_feelbad = 2131820916;
			
			public const int pref_category_course_key = 2131820917;
			
			public const int pref_category_course_title = 2131820918;
			
			public const int pref_category_debug_key = 2131820919;
			
			public const int pref_category_debug_title = 2131820920;
			
			public const int pref_category_device_key = 2131820921;
			
			public const int pref_category_device_title = 2131820922;
			
			public const int pref_category_ecg_view_scales_key = 2131820923;
			
			public const int pref_category_ecg_view_scales_title = 2131820924;
			
			public const int pref_clear_course_key = 2131820925;
			
			public const int pref_clear_course_title = 2131820926;
			
			public const int pref_create_offline_course_key = 2131820927;
			
			public const int pref_create_offline_course_title = 2131820928;
			
			public const int pref_current_device_title = 2131820929;
			
			public const int pref_current_montage_key = 2131820930;
			
			public const int pref_current_montage_title = 2131820931;
			
			public const int pref_develop_mode_key = 2131820932;
			
			public const int pref_develop_mode_title = 2131820933;
			
			public const int pref_device_fw_version_key = 2131820934;
			
			public const int pref_device_fw_version_title = 2131820935;
			
			public const int pref_device_power_off_on_session_finish_key = 2131820936;
			
			public const int pref_device_power_off_on_session_finish_summary = 2131820937;
			
			public const int pref_device_power_off_on_session_finish_title = 2131820938;
			
			public const int pref_ecg_view_scale_x_key = 2131820939;
			
			public const int pref_ecg_view_scale_x_title = 2131820940;
			
			public const int pref_ecg_view_scale_y_key = 2131820941;
			
			public const int pref_ecg_view_scale_y_title = 2131820942;
			
			public const int pref_ecgdevice_vibrate_key = 2131820943;
			
			public const int pref_ecgdevice_vibrate_title = 2131820944;
			
			public const int pref_emulation_filename = 2131820945;
			
			public const int pref_enable_arrythmia_analysis_key = 2131820946;
			
			public const int pref_enable_arrythmia_analysis_title = 2131820947;
			
			public const int pref_enable_ecg_analysis_key = 2131820948;
			
			public const int pref_enable_ecg_analysis_title = 2131820949;
			
			public const int pref_enable_sounds_key = 2131820950;
			
			public const int pref_enable_sounds_title = 2131820951;
			
			public const int pref_enable_stsegment_analysis_key = 2131820952;
			
			public const int pref_enable_stsegment_analysis_title = 2131820953;
			
			public const int pref_ext_preferences_key = 2131820954;
			
			public const int pref_firebase_token_key = 2131820955;
			
			public const int pref_get_course_key = 2131820956;
			
			public const int pref_get_course_title = 2131820957;
			
			public const int pref_has_internet_connection_key = 2131820958;
			
			public const int pref_link_course_key = 2131820959;
			
			public const int pref_link_course_title = 2131820960;
			
			public const int pref_linked_course_key = 2131820961;
			
			public const int pref_linked_course_title = 2131820962;
			
			public const int pref_notification_timeout_key = 2131820963;
			
			public const int pref_notification_timeout_title = 2131820964;
			
			public const int pref_planned_session_id = 2131820965;
			
			public const int pref_questionnaire_key = 2131820966;
			
			public const int pref_recording_flag_key = 2131820967;
			
			public const int pref_reg_service_state = 2131820968;
			
			public const int pref_reset_default_preferences_key = 2131820969;
			
			public const int pref_reset_default_preferences_title = 2131820970;
			
			public const int pref_run_analysis_verification_key = 2131820971;
			
			public const int pref_run_analysis_verification_title = 2131820972;
			
			public const int pref_run_emulation_key = 2131820973;
			
			public const int pref_run_emulation_title = 2131820974;
			
			public const int pref_selected_device_address_key = 2131820975;
			
			public const int pref_selected_device_model_key = 2131820976;
			
			public const int pref_selected_device_name_key = 2131820977;
			
			public const int pref_selected_device_serial_key = 2131820978;
			
			public const int pref_selected_device_system_name_key = 2131820979;
			
			public const int pref_send_geolocation_key = 2131820980;
			
			public const int pref_send_geolocation_summary = 2131820981;
			
			public const int pref_send_geolocation_title = 2131820982;
			
			public const int pref_server_address_key = 2131820983;
			
			public const int pref_server_address_title = 2131820984;
			
			public const int pref_server_api_version = 2131820985;
			
			public const int pref_server_storage_method = 2131820986;
			
			public const int pref_show_impedance_numbers_key = 2131820987;
			
			public const int pref_show_impedance_numbers_title = 2131820988;
			
			public const int pref_test_button_key = 2131820989;
			
			public const int pref_test_button_title = 2131820990;
			
			public const int pref_title_extended_settings = 2131820991;
			
			public const int pref_unlink_course_key = 2131820992;
			
			public const int pref_unlink_course_title = 2131820993;
			
			public const int pref_upload_training_key = 2131820994;
			
			public const int pref_upload_training_success = 2131820995;
			
			public const int pref_upload_training_title = 2131820996;
			
			public const int pref_version_key = 2131820997;
			
			public const int pref_version_title = 2131820998;
			
			public const int preference_copied = 2131820999;
			
			public const int project_id = 2131821000;
			
			public const int questionnaire_btn_text = 2131821001;
			
			public const int questionnaire_form_url = 2131821002;
			
			public const int questionnaire_text = 2131821003;
			
			public const int reg_notification_channel_description = 2131821004;
			
			public const int reg_notification_channel_name = 2131821005;
			
			public const int request_location_permissions = 2131821006;
			
			public const int response_device_already_linked = 2131821007;
			
			public const int response_device_blocked = 2131821008;
			
			public const int response_missing_token = 2131821009;
			
			public const int response_unknown_error = 2131821010;
			
			public const int response_used_by_someone = 2131821011;
			
			public const int response_wrong_token = 2131821012;
			
			public const int reupload_ecg_text = 2131821013;
			
			public const int scanning = 2131821014;
			
			public const int search_menu_title = 2131821015;
			
			public const int searchbar_scrolling_view_behavior = 2131821016;
			
			public const int searchview_clear_text_content_description = 2131821017;
			
			public const int searchview_navigation_content_description = 2131821018;
			
			public const int select_device = 2131821019;
			
			public const int send_string = 2131821020;
			
			public const int session_finished_auto_comment = 2131821021;
			
			public const int session_finished_comment = 2131821022;
			
			public const int session_finished_storage_ran_out_comment = 2131821023;
			
			public const int session_too_short_comment = 2131821024;
			
			public const int sessions_upload_status = 2131821025;
			
			public const int settings_opened = 2131821026;
			
			public const int share_ecg_text = 2131821027;
			
			public const int side_sheet_accessibility_pane_title = 2131821028;
			
			public const int side_sheet_behavior = 2131821029;
			
			public const int smwt_text = 2131821030;
			
			public const int smwt_text_full = 2131821031;
			
			public const int spo2_value_after = 2131821032;
			
			public const int spo2_value_before = 2131821033;
			
			public const int status_active = 2131821034;
			
			public const int status_bar_notification_info_overflow = 2131821035;
			
			public const int status_inactive = 2131821036;
			
			public const int status_offline = 2131821037;
			
			public const int status_online = 2131821038;
			
			public const int steps_walked_number_string = 2131821039;
			
			public const int string_6mwt_description = 2131821040;
			
			public const int string_analysis_notification_title = 2131821041;
			
			public const int string_ask_for_location = 2131821042;
			
			public const int string_battery_level = 2131821043;
			
			public const int string_battery_low = 2131821044;
			
			public const int string_borg_header = 2131821045;
			
			public const int string_bp_spo2_header = 2131821046;
			
			public const int string_bp_spo2_header_finish = 2131821047;
			
			public const int string_button_close_course = 2131821048;
			
			public const int string_cancel = 2131821049;
			
			public const int string_cancel_header = 2131821050;
			
			public const int string_clear_course = 2131821051;
			
			public const int string_clear_course_confirmation = 2131821052;
			
			public const int string_comment_header = 2131821053;
			
			public const int string_comment_subtitle = 2131821054;
			
			public const int string_connection_failed = 2131821055;
			
			public const int string_contination_question = 2131821056;
			
			public const int string_continue = 2131821057;
			
			public const int string_course_closed_comment = 2131821058;
			
			public const int string_course_closed_header = 2131821059;
			
			public const int string_course_header_format = 2131821060;
			
			public const int string_course_not_linked = 2131821061;
			
			public const int string_course_token_lost = 2131821062;
			
			public const int string_date = 2131821063;
			
			public const int string_date_end = 2131821064;
			
			public const int string_date_start = 2131821065;
			
			public const int string_details_events_title = 2131821066;
			
			public const int string_device_connection = 2131821067;
			
			public const int string_distance_header = 2131821068;
			
			public const int string_distance_subtitle = 2131821069;
			
			public const int string_duration = 2131821070;
			
			public const int string_ecg_device_is_not_bound = 2131821071;
			
			public const int string_ecg_record = 2131821072;
			
			public const int string_efficiency_comment = 2131821073;
			
			public const int string_efficiency_header = 2131821074;
			
			public const int string_electrode_breaked = 2131821075;
			
			public const int string_enter_notification_delay = 2131821076;
			
			public const int string_episodes = 2131821077;
			
			public const int string_error_title = 2131821078;
			
			public const int string_event_bp = 2131821079;
			
			public const int string_event_bp_label = 2131821080;
			
			public const int string_event_diary = 2131821081;
			
			public const int string_event_glucose_level = 2131821082;
			
			public const int string_event_glucose_level_label = 2131821083;
			
			public const int string_event_glucose_level_text = 2131821084;
			
			public const int string_event_spo2 = 2131821085;
			
			public const int string_event_spo2_label = 2131821086;
			
			public const int string_event_temperature = 2131821087;
			
			public const int string_event_text = 2131821088;
			
			public const int string_exit_application = 2131821089;
			
			public const int string_extra_session_title = 2131821090;
			
			public const int string_extra_sessions_title = 2131821091;
			
			public const int string_filename = 2131821092;
			
			public const int string_geo_distance = 2131821093;
			
			public const int string_geolocation_disabled = 2131821094;
			
			public const int string_home_header = 2131821095;
			
			public const int string_hr = 2131821096;
			
			public const int string_impedance_check = 2131821097;
			
			public const int string_increase_pace = 2131821098;
			
			public const int string_link_another_course = 2131821099;
			
			public const int string_new_event = 2131821100;
			
			public const int string_next = 2131821101;
			
			public const int string_no = 2131821102;
			
			public const int string_no_sessions_available = 2131821103;
			
			public const int string_not_enough_free_space = 2131821104;
			
			public const int string_not_enough_free_space_for_edf_saving = 2131821105;
			
			public const int string_ok = 2131821106;
			
			public const int string_permission_rationale = 2131821107;
			
			public const int string_permission_rejected = 2131821108;
			
			public const int string_playback_finished = 2131821109;
			
			public const int string_point_camera_on_qr_code = 2131821110;
			
			public const int string_postpone = 2131821111;
			
			public const int string_postpone_header = 2131821112;
			
			public const int string_postpone_subtitle = 2131821113;
			
			public const int string_prep_ecgbattery = 2131821114;
			
			public const int string_prep_main_title = 2131821115;
			
			public const int string_prep_phonebattery = 2131821116;
			
			public const int string_prep_repeat_connect = 2131821117;
			
			public const int string_prep_status_badbattery = 2131821118;
			
			public const int string_prep_status_noconnection = 2131821119;
			
			public const int string_prep_status_ok = 2131821120;
			
			public const int string_prev = 2131821121;
			
			public const int string_proceed = 2131821122;
			
			public const int string_range_hr = 2131821123;
			
			public const int string_readsd_rationale = 2131821124;
			
			public const int string_reconnect_stopped = 2131821125;
			
			public const int string_reconnect_trial_failed = 2131821126;
			
			public const int string_reg_notification_content = 2131821127;
			
			public const int string_reg_notification_preparing = 2131821128;
			
			public const int string_reg_notification_session_finished = 2131821129;
			
			public const int string_reg_notification_title = 2131821130;
			
			public const int string_rehab_course_subtitle = 2131821131;
			
			public const int string_results = 2131821132;
			
			public const int string_results_smwt_time = 2131821133;
			
			public const int string_run_location_settings = 2131821134;
			
			public const int string_sdcard_not_available = 2131821135;
			
			public const int string_send = 2131821136;
			
			public const int string_sessions_title = 2131821137;
			
			public const int string_set_default = 2131821138;
			
			public const int string_set_default_confirmation = 2131821139;
			
			public const int string_single_session_course_subtitle = 2131821140;
			
			public const int string_slow_down_pace = 2131821141;
			
			public const int string_some_course_data_is_not_uploaded = 2131821142;
			
			public const int string_start_extra_preparing = 2131821143;
			
			public const int string_start_preparing = 2131821144;
			
			public const int string_start_preparing_6mwt = 2131821145;
			
			public const int string_start_preparing_API7 = 2131821146;
			
			public const int string_start_record = 2131821147;
			
			public const int string_start_training = 2131821148;
			
			public const int string_start_training_with_bad_contact = 2131821149;
			
			public const int string_status = 2131821150;
			
			public const int string_status_no_connection = 2131821151;
			
			public const int string_step_count = 2131821152;
			
			public const int string_step_rate = 2131821153;
			
			public const int string_stop_smwt_confirmation = 2131821154;
			
			public const int string_stop_smwt_title = 2131821155;
			
			public const int string_stop_training = 2131821156;
			
			public const int string_stop_training_confirmation = 2131821157;
			
			public const int string_stop_training_content = 2131821158;
			
			public const int string_stop_training_title = 2131821159;
			
			public const int string_success = 2131821160;
			
			public const int string_telemetry_course_subtitle = 2131821161;
			
			public const int string_training_comment = 2131821162;
			
			public const int string_training_continuation = 2131821163;
			
			public const int string_training_date = 2131821164;
			
			public const int string_training_duration_min = 2131821165;
			
			public const int string_training_finished_failed = 2131821166;
			
			public const int string_training_finished_success = 2131821167;
			
			public const int string_training_id = 2131821168;
			
			public const int string_training_status_canceled = 2131821169;
			
			public const int string_training_status_completed = 2131821170;
			
			public const int string_training_status_missed = 2131821171;
			
			public const int string_training_status_planned = 2131821172;
			
			public const int string_trainings_completed = 2131821173;
			
			public const int string_yes = 2131821174;
			
			public const int summary_collapsed_preference_list = 2131821175;
			
			public const int title_chat = 2131821176;
			
			public const int title_course = 2131821177;
			
			public const int title_details = 2131821178;
			
			public const int title_devices_list = 2131821179;
			
			public const int title_enter_settings_password = 2131821180;
			
			public const int title_ext_settings = 2131821181;
			
			public const int title_home = 2131821182;
			
			public const int title_settings = 2131821183;
			
			public const int title_training = 2131821184;
			
			public const int training_completed_string = 2131821185;
			
			public const int training_duration_unit_string = 2131821186;
			
			public const int training_finished_suggest_power_off = 2131821187;
			
			public const int training_full_duration_unit_string = 2131821188;
			
			public const int training_time_limit_reached = 2131821189;
			
			public const int trainings_text = 2131821190;
			
			public const int trend_filter_string = 2131821191;
			
			public const int user_event_created = 2131821192;
			
			public const int v7_preference_off = 2131821193;
			
			public const int v7_preference_on = 2131821194;
			
			public const int voice_bluetooth_lost = 2131821195;
			
			public const int voice_connection_restored = 2131821196;
			
			public const int voice_decrease_rate = 2131821197;
			
			public const int voice_device_battery_low = 2131821198;
			
			public const int voice_device_battery_very_low = 2131821199;
			
			public const int voice_device_lost = 2131821200;
			
			public const int voice_hr_too_high_soon = 2131821201;
			
			public const int voice_hr_too_low_soon = 2131821202;
			
			public const int voice_increase_rate = 2131821203;
			
			public const int voice_phone_battery_low = 2131821204;
			
			public const int voice_phone_battery_very_low = 2131821205;
			
			public const int voice_session_was_autostopped = 2131821206;
			
			public const int voice_stop_6mwt = 2131821207;
			
			public const int voice_stop_training = 2131821208;
			
			public const int voice_you_can_stop = 2131821209;
			
			public const int wrong_pin_code = 2131821210;
		}
	}
}
#pragma warning restore 1591
