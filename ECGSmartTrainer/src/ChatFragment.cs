/*
 * Shows the chat screen: a message list backed by ChatViewAdapter, a text box with a send button,
 * and an expandable menu whose entries open value dialogs for blood pressure, SpO2 and glucose or
 * start the diary activity. Each path that produces a message hands it to the adapter's
 * SendMessage. All of them except the diary result then scroll to the last item. OnViewCreated
 * must run before any handler, because it finds the views, builds the adapter and fills the list
 * that ExpandMenu and HideMenu walk. Scrolling and resuming both go through
 * DebouncedMarkMessagesAsRead, which waits for 500 ms of quiet before the adapter marks the
 * visible range as read.
 */
using Android.Text;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Microcharts.Droid;
using Newtonsoft.Json;
using SkiaSharp;
using System.Collections.Generic;
using System.Globalization;
using System;
using Android.Util;
using Android.Content;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Google.Android.Material.Snackbar;
using Google.Android.Material.Dialog;
using AndroidX.AppCompat.App;
using Android.Views.InputMethods;
using Android.Graphics;
using Microcharts;
using System.Threading.Tasks;
using System.Threading;
using Android.App;
using Android.Runtime;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace ECGSmartTrainer
{
    public class ChatFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Request code for the diary activity; OnActivityResult reacts only to results that carry
        /// this code.
        /// </summary>
        const int DIARY_RESULT = 1500;

        LinearLayout _emptyLayout;

        RecyclerView _recyclerView;
        ChatViewAdapter _viewAdapter;
        LinearLayoutManager _layoutManager;

        ViewScrollListener _scrollListener;

        RelativeLayout _writeSpO2DataLabel;
        RelativeLayout _writeBPDataLabel;
        RelativeLayout _writeGlucoseLevelDataLabel;
        RelativeLayout _writeDiaryDataLabel;

        TextView _emptyLayoutSubtitle;

        EditText _messageToSend;
        ImageButton _sendMessageBtn;
        ImageButton _addDataBtn;

        Button _writeSpO2DataBtn;
        Button _writeBPDataBtn;
        Button _writeGlucoseLevelDataBtn;
        Button _addDiaryRecordBtn;

        /// <summary>
        /// True while the menu labels are shown; AddData_Click reads it to choose between expanding
        /// and collapsing.
        /// </summary>
        bool _menuExpanded = false;

        /// <summary>
        /// Both flags default to true, and a fragment built with the parameterless constructor and
        /// no arguments keeps those values.
        /// </summary>
        bool _showHeader = true;
        bool _showActions = true;

        /// <summary>
        /// Pairs each menu label with the dimension resource that gives how far it rises when the
        /// menu opens; filled at the end of OnViewCreated.
        /// </summary>
        List<(View, int)> _additionalActionsList = new List<(View, int)>();

        /// <summary>
        /// Token source of the most recent pending mark-as-read wait; each debounced call swaps in
        /// a fresh one and cancels the one it replaces.
        /// </summary>
        CancellationTokenSource throttleCts = new CancellationTokenSource();

        /// <summary>
        /// The bundle keys come from nameof of the parameters, so they are "showHeader" and
        /// "showActions"; OnCreate reads the same literals, and renaming a parameter here would
        /// break that match.
        /// </summary>
        public ChatFragment(bool showHeader, bool showActions)
        {
            _showHeader = showHeader;
            _showActions = showActions;
            Arguments = new Bundle();
            Arguments.PutBoolean(nameof(showHeader), showHeader);
            Arguments.PutBoolean(nameof(showActions), showActions);
        }

        /// <summary>
        /// Leaves both flags at true; OnCreate then takes the real values from Arguments if any
        /// were set.
        /// </summary>
        public ChatFragment()
        {

        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The flags are read back from the arguments, which the system keeps for a fragment
            // it recreates through the parameterless constructor.
            _showHeader = Arguments?.GetBoolean("showHeader", true) ?? true;
            _showActions = Arguments?.GetBoolean("showActions", true) ?? true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_chat, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _emptyLayout = view.FindViewById<LinearLayout>(Resource.Id.emptyLayout);

            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _layoutManager = new LinearLayoutManager(Context);
            // Stacking from the end keeps items anchored at the bottom, next to the input row,
            // when the list is shorter than the screen.
            _layoutManager.StackFromEnd = true;
            _recyclerView.SetLayoutManager(_layoutManager);
            _viewAdapter = new ChatViewAdapter();
            _recyclerView.SetAdapter(_viewAdapter);

            // Subscribed before Init, so a count change raised during the first load already
            // toggles the empty placeholder.
            _viewAdapter.MessageNumberUpdated += ViewAdapter_MessageNumberUprated;

            _viewAdapter.Init();

            _scrollListener = new ViewScrollListener(this);
            _recyclerView.AddOnScrollListener(_scrollListener);

            _messageToSend = view.FindViewById<EditText>(Resource.Id.messageToSend);
            _writeBPDataLabel = view.FindViewById<RelativeLayout>(Resource.Id.writeBPDataLabel);
            _writeSpO2DataLabel = view.FindViewById<RelativeLayout>(Resource.Id.writeSpO2DataLabel);
            _writeGlucoseLevelDataLabel = view.FindViewById<RelativeLayout>(Resource.Id.writeGlucoseLevelDataLabel);
            _writeDiaryDataLabel = view.FindViewById<RelativeLayout>(Resource.Id.writeDiaryDataLabel);

            _writeSpO2DataBtn = view.FindViewById<Button>(Resource.Id.wrireSpO2DataBtn);
            _writeSpO2DataBtn.Click += WriteSpO2DataBtn_Click;

            _writeBPDataBtn = view.FindViewById<Button>(Resource.Id.writeBPDataBtn);
            _writeBPDataBtn.Click += WriteBPDataBtn_Click;

            _addDataBtn = view.FindViewById<ImageButton>(Resource.Id.addDataBtn);
            _addDataBtn.Click += AddData_Click;

            _writeGlucoseLevelDataBtn = view.FindViewById<Button>(Resource.Id.writeGlucoseLevelDataBtn);
            _writeGlucoseLevelDataBtn.Click += WriteGlucoseLevelDataBtn_Click;

            _sendMessageBtn = view.FindViewById<ImageButton>(Resource.Id.sendMessage);
            _sendMessageBtn.Click += SendMessage_Click;

            _addDiaryRecordBtn = view.FindViewById<Button>(Resource.Id.addDiaryRecordBtn);
            _addDiaryRecordBtn.Click += AddDiaryRecordBtn_Click;

            if (!_showHeader)
            {
                var header = view.FindViewById(Resource.Id.header);
                header.Visibility = ViewStates.Gone;
            }

            _emptyLayoutSubtitle = view.FindViewById<TextView>(Resource.Id.emptyLayoutSubtitle);

            // Without actions the placeholder gets a different string, matching the mode in which
            // the add button is hidden.
            _emptyLayoutSubtitle.Text = GetString(_showActions? Resource.String.chat_empty_text : Resource.String.chat_empty_print_text);

            // With actions, the text listener swaps the add and send buttons as text appears;
            // without them the add button is removed, the send button stays visible and no
            // listener is attached.
            if (_showActions)
            {
                _messageToSend.AfterTextChanged += MessageToSend_AfterTextChanged;
            }
            else 
            {
                _addDataBtn.Visibility = ViewStates.Gone;
                _sendMessageBtn.Visibility = ViewStates.Visible;
            }

            // Each label uses its own offset resource, so the four entries end up at different
            // heights when translated upward.
            _additionalActionsList.Add((_writeBPDataLabel, Resource.Dimension.chat_message_button_3_padding));
			_additionalActionsList.Add((_writeSpO2DataLabel, Resource.Dimension.chat_message_button_0_padding));
            _additionalActionsList.Add((_writeGlucoseLevelDataLabel, Resource.Dimension.chat_message_button_1_padding));
			_additionalActionsList.Add((_writeDiaryDataLabel, Resource.Dimension.chat_message_button_2_padding));
			
        }

        private void AddDiaryRecordBtn_Click(object sender, EventArgs e)
        {
            // Every menu action collapses the menu first, so it is closed by the time the dialog
            // or activity appears.
            HideMenu();

            Intent activity = new Intent(Context, typeof(DiaryActivity));
            
            // This method starts the activity but so that it returns a result.
            StartActivityForResult(activity, DIARY_RESULT);
        }

        private void WriteGlucoseLevelDataBtn_Click(object sender, EventArgs e)
        {
            HideMenu();

            AlertDialog.Builder dialogBuilder = new MaterialAlertDialogBuilder(Context, Resource.Style.AlertDialogTheme);

            View dialogView = LayoutInflater.Inflate(Resource.Layout.layout_chat_dialog_glucose_level, null);
            dialogBuilder.SetView(dialogView);

            InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);

            EditText glucoseLevel = dialogView.FindViewById<EditText>(Resource.Id.glucoseLevelInput);
            // The same input filter with the same arguments is applied to the SpO2 field.
            glucoseLevel.SetFilters(new IInputFilter[] { new DecimalDigitsInputFilter(2, 1) });

            // Show is called before InitEnterValueDialog because the helper attaches a dismiss
            // handler to the live dialog and focuses a view inside it.
            var dlg = dialogBuilder.Show();
            InitEnterValueDialog(dialogView, glucoseLevel, dlg, (a, e) =>
            {
                string glucoseLevelStr = glucoseLevel.Text;

                imm.HideSoftInputFromWindow(dialogView.WindowToken, 0);

                // On empty or unparsable input the handler returns early and the dialog stays open
                // for correction. The parse only acts as a check: the text as typed, not the
                // parsed number, becomes the message content.
                if (string.IsNullOrWhiteSpace(glucoseLevelStr)) { return; }
                if (!double.TryParse(glucoseLevelStr.Replace('.', ','), out double glucoseLevelValue)) { return; }

                _viewAdapter.SendMessage(glucoseLevelStr.ToString(), ChatMessageType.GlucoseLevel);

                _recyclerView.ScrollToPosition(_recyclerView.GetAdapter().ItemCount - 1);

                dlg?.Dismiss();
            });
        }

        /// <summary>
        /// Shows the empty placeholder only when the adapter reports zero messages.
        /// </summary>
        private void ViewAdapter_MessageNumberUprated(object sender, MessageNumberUpdatedEventArgs e)
        {
            _emptyLayout.Visibility = e.MessageNumber > 0 ? ViewStates.Gone : ViewStates.Visible;
        }

        private void WriteBPDataBtn_Click(object sender, EventArgs e)
        {
            HideMenu();

            AlertDialog.Builder dialogBuilder = new MaterialAlertDialogBuilder(Context, Resource.Style.AlertDialogTheme);

            View dialogView = LayoutInflater.Inflate(Resource.Layout.layout_chat_dialog_bp, null);
            dialogBuilder.SetView(dialogView);

            EditText systolicText = dialogView.FindViewById<EditText>(Resource.Id.SystolicInput);
            EditText diastolicText = dialogView.FindViewById<EditText>(Resource.Id.DiastolicInput);

            InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);

            var dlg = dialogBuilder.Show();
            InitEnterValueDialog(dialogView, systolicText, dlg, (a, e) =>
            {
                imm.HideSoftInputFromWindow(dialogView.WindowToken, 0);

                // When both boxes are empty the handler returns at once. When only one is filled,
                // the other fails int.TryParse and the dialog likewise stays open. With 120 and 80
                // the message content is "120/80".
                if (string.IsNullOrWhiteSpace(systolicText.Text) && string.IsNullOrWhiteSpace(diastolicText.Text)) { return; }
                if (!int.TryParse(systolicText.Text, out int systolicValue)) { return; }
                if (!int.TryParse(diastolicText.Text, out int diastolicValue)) { return; }

                _viewAdapter.SendMessage($"{systolicValue}/{diastolicValue}", ChatMessageType.BloodPressure);

                _recyclerView.ScrollToPosition(_recyclerView.GetAdapter().ItemCount - 1);

                dlg?.Dismiss();
            });
        }

        private void WriteSpO2DataBtn_Click(object sender, EventArgs e)
        {
            HideMenu();

            var dialogBuilder = new MaterialAlertDialogBuilder(Context, Resource.Style.AlertDialogTheme);

            View dialogView = LayoutInflater.Inflate(Resource.Layout.layout_chat_dialog_spo2, null);
            dialogBuilder.SetView(dialogView);

            dialogView.FindViewById<TextView>(Resource.Id.spo2DialogTitle).SetText(Resource.String.enter_spo2);

            EditText spo2Text = dialogView.FindViewById<EditText>(Resource.Id.Spo2Input);
            spo2Text.SetFilters(new IInputFilter[] { new DecimalDigitsInputFilter(2, 1) });

            InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);

            var dlg = dialogBuilder.Show();
            InitEnterValueDialog(dialogView, spo2Text, dlg, (a, e) =>
            {
                imm.HideSoftInputFromWindow(dialogView.WindowToken, 0);

                if (string.IsNullOrWhiteSpace(spo2Text.Text)) { return; }
                // Either separator is read as the decimal point in every culture. Unlike glucose,
                // the parsed double is sent, so its formatting follows the current culture, e.g.
                // "97.5" may become "97,5".
                if (!double.TryParse(spo2Text.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double spo2Value)) { return; }

                _viewAdapter.SendMessage($"{spo2Value}", ChatMessageType.SpO2);

                _recyclerView.ScrollToPosition(_recyclerView.GetAdapter().ItemCount - 1);

                dlg?.Dismiss();
            });            
        }

        /// <summary>
        /// Binds the layout's own write button to the caller's action and hides the keyboard
        /// whenever the dialog is dismissed, by any route. It focuses the given field and asks for
        /// the keyboard 200 ms later through a callback posted on that view. The action itself
        /// decides when to dismiss, so rejected input leaves the dialog up.
        /// </summary>
        private void InitEnterValueDialog(View dialogView, EditText editTextView, AlertDialog dlg, EventHandler positiveAction)
        {
            InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);

            var wrireDataButton = dialogView.FindViewById<Button>(Resource.Id.writeDataBtn);
            // The action is attached to a button inside the custom layout rather than a builder
            // button, so pressing it does not close the dialog by itself.
            wrireDataButton.Click += positiveAction;

            dlg.DismissEvent += (sender, e) =>
            {
                imm.HideSoftInputFromWindow(editTextView.WindowToken, HideSoftInputFlags.NotAlways);
            };

            editTextView.FocusableInTouchMode = true;
            editTextView.RequestFocus();
            editTextView.PostDelayed(() =>
            {
                imm.ShowSoftInput(editTextView, 0);
            }, 200);
        }

        private void AddData_Click(object sender, EventArgs e)
        {
            if (_menuExpanded)
            {
                HideMenu();
            }
            else
            {
                ExpandMenu();
            }
        }

        /// <summary>
        /// Makes every label visible and animates it to full opacity while moving it up by its
        /// paired dimension; the add icon switches to the close image.
        /// </summary>
        private void ExpandMenu()
        {
            _menuExpanded = true;

            _addDataBtn.SetImageResource(Resource.Drawable.ic_close_circle);

            _additionalActionsList.ForEach(actionView =>
            {
                actionView.Item1.Visibility = ViewStates.Visible;

                actionView.Item1.Animate().Alpha(1.0f);
                actionView.Item1.Animate().TranslationY(-Resources.GetDimension(actionView.Item2));
            });
        }

        /// <summary>
        /// Reverses ExpandMenu: clears the flag, restores the add icon, animates the labels back to
        /// their rest position and to transparency, then sets them Gone. Calling it while already
        /// collapsed just reapplies the same state.
        /// </summary>
        private void HideMenu()
        {
            _menuExpanded = false;

            _addDataBtn.SetImageResource(Resource.Drawable.ic_add_bold_new);

            _additionalActionsList.ForEach(actionView =>
            {
                actionView.Item1.Animate().TranslationY(0);
                actionView.Item1.Animate().Alpha(0f);
                actionView.Item1.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Runs after every edit. Any text hides the add button, shows send and collapses the menu.
        /// Empty text brings the add button back only in action mode and hides send.
        /// </summary>
        private void MessageToSend_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (e.Editable.Length() > 0)
            {
                if (_addDataBtn != null) {
                    _addDataBtn.Visibility = ViewStates.Gone;
                }

                if (_sendMessageBtn != null) {
                    _sendMessageBtn.Visibility = ViewStates.Visible;
                }

                HideMenu();
            }
            else
            {
                if (_addDataBtn != null && _showActions) {
                    _addDataBtn.Visibility = ViewStates.Visible;
                }

                if (_sendMessageBtn != null) {
                    _sendMessageBtn.Visibility = ViewStates.Gone;
                }
            }
        }

        private void MessageToSend_FocusChange(object sender, View.FocusChangeEventArgs e)
        {

        }

        /// <summary>
        /// Being async void, the lifecycle call returns before the adapter finishes checking for
        /// new messages; the scroll and mark-as-read steps run once that check completes.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();

            await _viewAdapter.CheckForNewMessages();

            _recyclerView.ScrollToPosition(_recyclerView.GetAdapter().ItemCount - 1);

            LinearLayoutManager layout = _recyclerView.GetLayoutManager() as LinearLayoutManager;
            // After the scroll to the end, everything from item 0 to the last fully visible one is
            // marked. FindLastCompletelyVisibleItemPosition returns -1 (RecyclerView.NoPosition)
            // when no item is fully visible.
            int lastVisibleItemPos = layout.FindLastCompletelyVisibleItemPosition();

            await DebouncedMarkMessagesAsRead(0, lastVisibleItemPos).ConfigureAwait(false);
        }

        /// <summary>
        /// Each call replaces and cancels the previous wait, so a burst of calls yields one
        /// mark-as-read for the range of the last call. For example, scroll events at 0, 100 and
        /// 200 ms cancel one another, and only the one from 200 ms reaches MarkMessagesRead, at
        /// about 700 ms.
        /// </summary>
        public async Task DebouncedMarkMessagesAsRead(int firstVisible, int lastVisible)
        {
            // A cancelled delay leaves the continuation cancelled, so awaiting it throws; the
            // empty catch absorbs that and any other error, and the method simply ends.
            try
            {
                //Canceling previous task in the queue
                Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();

                //Adding new task to the queue. Here we wait for 500 ms. If during that time a new task will not be added then we execute our method
                await Task.Delay(TimeSpan.FromMilliseconds(500), throttleCts.Token).ContinueWith(async task => {
                    // The continuation runs only if the delay ran to completion, and on the
                    // captured synchronization context, so the adapter is called on the thread
                    // that started the debounce.
                    await MarkMessagesRead(firstVisible, lastVisible);
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());

            }
            catch { }
        }

        private async Task MarkMessagesRead(int firstVisible, int lastVisible)
        {
            await _viewAdapter.MarkMessagesAsRead(firstVisible, lastVisible);
        }
        
        private void SendMessage_Click(object sender, EventArgs e)
        {
            // Empty text sends nothing. Clearing the field afterwards fires AfterTextChanged,
            // which switches the buttons back for empty input.
            if (string.IsNullOrEmpty(_messageToSend.Text)) { return; }
            
            _viewAdapter.SendMessage(_messageToSend.Text, ChatMessageType.Text);

            _messageToSend.Text = "";

            _recyclerView.ScrollToPosition(_recyclerView.GetAdapter().ItemCount - 1);
        }

        /// <summary>
        /// Public entry for outside callers: reloads every message in the adapter and scrolls to
        /// the end.
        /// </summary>
        public void RefreshChat()
        {
            _viewAdapter.ReloadAllMessages();

            _recyclerView.ScrollToPosition(_recyclerView.GetAdapter().ItemCount - 1);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {

            base.OnActivityResult(requestCode, resultCode, data);

			if (requestCode == DIARY_RESULT) 
            {
				// Only an OK result with a non-empty "diary_json" extra becomes a Diary message,
				// with the JSON string sent unchanged as its content.
				if (resultCode == (int)Result.Ok)
                {
                    string diaryJson = data.GetStringExtra("diary_json");

                    if (string.IsNullOrEmpty(diaryJson)) { return; }

                    _viewAdapter.SendMessage(diaryJson, ChatMessageType.Diary);
				}
			}
		}

        /// <summary>
        /// Reports the first and last fully visible positions after every scroll movement, and the
        /// debounce turns that stream of calls into one mark-as-read for the final range. It keeps
        /// the fragment to reach that method.
        /// </summary>
        private class ViewScrollListener : RecyclerView.OnScrollListener
        {
            ChatFragment parent;

            public ViewScrollListener(ChatFragment parent)
            {
                this.parent = parent;
            }
            public override async void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                base.OnScrolled(recyclerView, dx, dy);

                LinearLayoutManager layout = recyclerView.GetLayoutManager() as LinearLayoutManager;
                int lastVisibleItemPos = layout.FindLastCompletelyVisibleItemPosition();
                int firstVisibleItemPos = layout.FindFirstCompletelyVisibleItemPosition();

                await parent.DebouncedMarkMessagesAsRead(firstVisibleItemPos, lastVisibleItemPos).ConfigureAwait(false);
            }
        }
    }
}
