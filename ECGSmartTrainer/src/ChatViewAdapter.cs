/*
 * Displays the local chat history in a RecyclerView and sends new messages through a background
 * upload. GetChatMessages reads every message from Repository and rebuilds the adapter's list,
 * inserting a dated divider wherever the calendar day changes; it then raises
 * MessageNumberUpdated. SendMessage saves a new unsent message, reloads the list and enqueues
 * ChatWorker to upload it. MarkMessagesAsRead takes a visible range of positions, marks unread
 * incoming messages there as read, saves them, cancels their notifications and PATCHes the server.
 * Binding turns measurement and diary messages into readable text using string resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;

namespace ECGSmartTrainer
{
    class ChatViewAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Counts every row, day dividers included, so it is larger than the number of messages
        /// whenever any divider exists.
        /// </summary>
        public override int ItemCount => messages.Count;

        /// <summary>
        /// Replaced as a whole on each reload. All positions passed in by the RecyclerView and by
        /// callers index into this list, dividers included.
        /// </summary>
        List<ChatViewItem> messages = new List<ChatViewItem>();

        /// <summary>
        /// Created lazily from the context of the first parent passed to OnCreateViewHolder, then
        /// reused.
        /// </summary>
        LayoutInflater layoutInflater;

        public ChatViewAdapter() : base()
        {
        }
        
        public delegate void MessageNumberUpdatedHandler(object sender, MessageNumberUpdatedEventArgs e);
        /// <summary>
        /// Raised after each reload with ItemCount, which includes dividers.
        /// </summary>
        public event MessageNumberUpdatedHandler MessageNumberUpdated;

        /// <summary>
        /// The constructor leaves the list empty, so ItemCount stays 0 until Init or
        /// ReloadAllMessages runs.
        /// </summary>
        public void Init()
        {
            GetChatMessages();
        }

        /// <summary>
        /// Compares only the date parts, so 23:59 and 00:01 of the next day count as different
        /// days, while 00:01 and 23:59 of the same day do not.
        /// </summary>
        private static bool IsFromAnotherDay(DateTime a, DateTime b)
        {
            return a.Day != b.Day || a.Month != b.Month || a.Year != b.Year;
        }

        /// <summary>
        /// Returns the row index of the first incoming message with IsRead == 0. With no such
        /// message it returns the last index, which is -1 for an empty list.
        /// </summary>
        internal int GetFirstUnread()
        {
            var firstUnread = messages.FirstOrDefault(i => i.ItemType == ChatViewItemType.IncomingMessage && i.Message.IsRead == 0);
            if (firstUnread == null)
            {
                return messages.Count - 1;
            }

            return messages.IndexOf(firstUnread);
        }

        /// <summary>
        /// Both bounds are inclusive row indexes. Each must lie inside the list, or the indexer
        /// throws. Divider and outgoing rows in the range are skipped.
        /// </summary>
        internal async Task MarkMessagesAsRead(int firstVisible, int lastVisible)
        {
            var messagesToUpdate = new List<int>();

            NotificationManager notificationManager = NotificationManager.FromContext(Android.App.Application.Context);
            for (int i = firstVisible; i <= lastVisible; i++)
            {
                if (messages[i].ItemType == ChatViewItemType.IncomingMessage &&
                    messages[i].Message.IsRead == 0)
                {
                    // The flag is set and saved locally before the server request, so the local
                    // state does not depend on the PATCH succeeding.
                    messages[i].Message.IsRead = 1;
                    Repository.SaveMessage(messages[i].Message);
                    // Chat notifications are cancelled by the tag "CHAT_MSG" and the message's
                    // ServerId.
                    notificationManager.Cancel("CHAT_MSG", messages[i].Message.ServerId);
                    messagesToUpdate.Add(messages[i].Message.ServerId);
                }
            }

            // Runs even when nothing in the range changed.
            MyFirebaseMessagingService.ChangeSummary();

            // When no message changed, no request is sent.
            if (messagesToUpdate.Count == 0)
            {
                return;
            }

            string apiEndpoint = null;
            // One id uses the path form. Several ids are listed as repeated filters, e.g. ids 5
            // and 7 give "messages_mobile?$disableSoftDelete=1&id[$in]=5&id[$in]=7".
            if (messagesToUpdate.Count == 1)
            {
                apiEndpoint = $"messages_mobile/{messagesToUpdate[0]}?$disableSoftDelete=1";
            }
            else
            {
                var endpointSb = new System.Text.StringBuilder("messages_mobile?$disableSoftDelete=1");
                foreach (var messageId in messagesToUpdate)
                {
                    endpointSb.Append($"&id[$in]={messageId}");
                }
                apiEndpoint = endpointSb.ToString();
            }

            // The response is not inspected.
            await WebHelper.MakePatchRequest(apiEndpoint, "{\"is_read\":\"1\"}", null);
        }

        /// <summary>
        /// The holder class was chosen by OnCreateViewHolder from the row's view type. Every
        /// outgoing variant shares OutgoingMessageViewHolder, so the text is picked here from
        /// MessageType.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is DaysDividerViewHolder)
            {
                (holder as DaysDividerViewHolder).Caption.Text = messages[position].Content;
            }
            else if (holder is IncomingMessageViewHolder)
            {
                var view = holder as IncomingMessageViewHolder;
                view.MessageText.Text = messages[position].Message.Content;
                // A null CreatedAt leaves the time text null.
                view.TimeText.Text = messages[position].Message.CreatedAt?.ToString("HH:mm");
            }
            else if (holder is OutgoingMessageViewHolder)
            {
                var view = holder as OutgoingMessageViewHolder;
                var oldContent = messages[position].Message.Content;
                string content;
                // MessageType is a nullable int. A null value, or any type not listed, shows the
                // stored content unchanged.
                switch (messages[position].Message.MessageType)
                {
                    case (int)ChatMessageType.GlucoseLevel:
                        // The resource string is used as a format with the raw content as its
                        // first argument.
                        content = string.Format(Android.App.Application.Context.GetText(Resource.String.show_sugar_title), oldContent);
                        break;
                    case (int)ChatMessageType.SpO2:
                        content = string.Format(Android.App.Application.Context.GetText(Resource.String.show_saturation_title), oldContent);
                        break;
                    case (int)ChatMessageType.BloodPressure:
                        content = string.Format(Android.App.Application.Context.GetText(Resource.String.show_bloodpressure_title), oldContent);
                        break;
                    case (int)ChatMessageType.Diary:
                        content = DiaryJsonToString(oldContent);
                        break;
                    default:
                        content = oldContent;
                        break;
                }
                view.MessageText.Text = content;
                view.TimeText.Text = messages[position].Message.CreatedAt?.ToString("HH:mm");
            }
        }

        /// <summary>
        /// Falls back to returning the raw JSON when deserialization throws or yields null.
        /// Otherwise it builds one line per answer, each followed by a blank line. A null intensity
        /// is written as "0 — none", in lower case. A non-null intensity missing from
        /// IntensityScaleItems adds no line at all.
        /// </summary>
        public static string DiaryJsonToString(string diaryJson)
        {
            DiaryModel diary = null;
            try
            {
                diary = DiaryModel.Deserialize(diaryJson);
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("ChatViewItem", e.Message);
            }

            if (diary == null)
            {
                return diaryJson;
            }

            string content = "";

            if (diary.BreathShortnessAtRestIntensity != null)
            {
                var bi = DiaryActivity.IntensityScaleItems.Find(i => i.Value.Equals(diary.BreathShortnessAtRestIntensity));
                if (bi != null)
                {
                    content += $"{Android.App.Application.Context.GetString(Resource.String.DIARY_QUESTION_1)}: {bi.Value} — {bi.Description}\n\n";
                }
            }
            else
            {
                content += Android.App.Application.Context.GetString(Resource.String.DIARY_QUESTION_1) + ": 0 — " + Android.App.Application.Context.GetString(Resource.String.DIARY_NONE).ToLower() + "\n\n";
            }


            if (diary.BreathShortnessOnExertionIntensity != null)
            {
                var bi = DiaryActivity.IntensityScaleItems.Find(i => i.Value.Equals(diary.BreathShortnessOnExertionIntensity));
                if (bi != null)
                {
                    content += $"{Android.App.Application.Context.GetString(Resource.String.DIARY_QUESTION_2)}: {bi.Value} — {bi.Description}\n\n";
                }
            }
            else
            {
                content += Android.App.Application.Context.GetString(Resource.String.DIARY_QUESTION_2) + ": 0 — " + Android.App.Application.Context.GetString(Resource.String.DIARY_NONE).ToLower() + "\n\n";
            }

            if (diary.HeartPainAttacksNumber != null)
            {
                string attacksString = "";
                // Only the exact culture name "ru-RU" uses the three-form Russian declension. A
                // null result becomes an empty word.
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "ru-RU")
                {
                    attacksString = DeclensionHelper.Generate((int)diary.HeartPainAttacksNumber, "приступ", "приступа", "приступов") ?? "";
                }
                else
                {
                    // In English, only a count of exactly 1 is singular, so 0 reads "attacks of
                    // heart pain".
                    attacksString = diary.HeartPainAttacksNumber == 1 ? "attack of heart pain" : "attacks of heart pain";
                }
                content += $"{Android.App.Application.Context.GetString(Resource.String.DIARY_QUESTION_3)}: {diary.HeartPainAttacksNumber} {attacksString}\n\n";
            }

            if (diary.PainBehindChestIntensity != null)
            {
                var bi = DiaryActivity.IntensityScaleItems.Find(i => i.Value.Equals(diary.PainBehindChestIntensity));
                if (bi != null)
                {
                    content += $"{Android.App.Application.Context.GetString(Resource.String.DIARY_QUESTION_5)}: {bi.Value} — {bi.Description}\n\n";
                }
            }
            else
            {
                content += Android.App.Application.Context.GetString(Resource.String.DIARY_QUESTION_5) + ": 0 — " + Android.App.Application.Context.GetString(Resource.String.DIARY_NONE).ToLower() + "\n\n";
            }

            // The weight line ends with a single newline and is omitted when no weight was given.
            if (diary.BodyWeigth != null)
            {
                content += $"{Android.App.Application.Context.GetString(Resource.String.DIARY_QUESTION_6)}: {diary.BodyWeigth} {Android.App.Application.Context.GetString(Resource.String.DIARY_QUESTION_6_UNIT)}\n";
            }

            // The comment is appended last, after an extra newline, and only when it is non-empty.
            if (!string.IsNullOrEmpty(diary.Comment))
            {
                content += "\n" + Android.App.Application.Context.GetString(Resource.String.DIARY_QUESTION_7) + ": " + diary.Comment;
            }

            return content;
        }

        /// <summary>
        /// All outgoing kinds reuse OutgoingMessageViewHolder, so each of their layouts must
        /// contain outgoingMessageText and outgoingTimeText. An unknown view type returns null.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (layoutInflater == null)
            {
                layoutInflater = LayoutInflater.From(parent.Context);
            }

            switch ((ChatViewItemType)viewType)
            {
                case ChatViewItemType.DaysDivider:
                    return new DaysDividerViewHolder(
                        layoutInflater.Inflate(Resource.Layout.days_divider_chat_layout, parent, false));
                case ChatViewItemType.IncomingMessage:
                    return new IncomingMessageViewHolder(
                        layoutInflater.Inflate(Resource.Layout.incoming_message_chat_layout, parent, false));
                case ChatViewItemType.OutgoingMessage:
                    return new OutgoingMessageViewHolder(
                        layoutInflater.Inflate(Resource.Layout.outgoing_message_chat_layout, parent, false));
                case ChatViewItemType.OutgoingSpO2:
                    return new OutgoingMessageViewHolder(
                        layoutInflater.Inflate(Resource.Layout.outgoing_special_chat_layout, parent, false));
                case ChatViewItemType.OutgoingBloodPressure:
                    return new OutgoingMessageViewHolder(
                        layoutInflater.Inflate(Resource.Layout.outgoing_blood_pressure_chat_layout, parent, false));
                case ChatViewItemType.OutgoingGlucoseLevel:
                    return new OutgoingMessageViewHolder(
                        layoutInflater.Inflate(Resource.Layout.outgoing_glucose_level_chat_layout, parent, false));
                case ChatViewItemType.OutgoingDiary:
                    return new OutgoingMessageViewHolder(
                        layoutInflater.Inflate(Resource.Layout.outgoing_diary_chat_layout, parent, false));
            }
            return null;
        }

        public override int GetItemViewType(int position)
        {
            // A position past the end of the list falls back to the incoming type instead of
            // throwing.
            if (position >= messages.Count)
            {
                return (int)ChatViewItemType.IncomingMessage;
            }
            return (int)messages[position].ItemType;
        }

        public void SendMessage(string text, ChatMessageType type = ChatMessageType.Text)
        {
            // Outgoing rows are recognised on reload by a non-null PatientId and MessageType. Sent
            // stays false until ChatWorker gets an id back from the server.
            var newMessage = new ChatMessage()
            {
                Content = text,
                PatientId = 1,
                CreatedAt = DateTime.Now,
                Sent = false,
                MessageType = (int)type
            };
            messages.Add(new ChatViewItem(ChatMessageTypeToChatViewItemType(type),
                null,
                newMessage));
            // The message is stored before the reload, so the reload rebuilds the list from the
            // repository with the new message included.
            newMessage.Id = Repository.SaveMessage(newMessage);
            ReloadAllMessages();

            // Enqueued after saving, so the worker finds the new message among the unsent ones.
            ChatWorker.EnqueueWorker();
        }

        /// <summary>
        /// Maps each message type to its outgoing row kind. Any unlisted type falls back to a plain
        /// outgoing text row.
        /// </summary>
        public static ChatViewItemType ChatMessageTypeToChatViewItemType(ChatMessageType type)
        {
            ChatViewItemType itemType;
            switch (type)
            {
                case ChatMessageType.Text:
                    itemType = ChatViewItemType.OutgoingMessage;
                    break;
                case ChatMessageType.BloodPressure:
                    itemType = ChatViewItemType.OutgoingBloodPressure;
                    break;
                case ChatMessageType.SpO2:
                    itemType = ChatViewItemType.OutgoingSpO2;
                    break;
                case ChatMessageType.GlucoseLevel:
                    itemType = ChatViewItemType.OutgoingGlucoseLevel;
                    break;
                case ChatMessageType.Diary:
                    itemType = ChatViewItemType.OutgoingDiary;
                    break;
                default:
                    itemType = ChatViewItemType.OutgoingMessage;
                    break;
            }

            return itemType;
        }

        public void ReloadAllMessages()
        {
            GetChatMessages();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Raises MessageNumberUpdated after the list is replaced, but does not notify the
        /// RecyclerView. ReloadAllMessages adds that.
        /// </summary>
        private void GetChatMessages()
        {
            var msgs = Repository.GetChatMessages();
            messages = ChatMessageListToChatViewItemList(msgs);

            MessageNumberUpdated?.Invoke(this, new MessageNumberUpdatedEventArgs(ItemCount));
        }

        /// <summary>
        /// A message with both PatientId and MessageType becomes an outgoing row. Otherwise, one
        /// with a UserId becomes incoming, and one with neither is dropped. A null input gives an
        /// empty list.
        /// </summary>
        public static List<ChatViewItem> ChatMessageListToChatViewItemList(List<ChatMessage> msgs)
        {
            DateTime? prevDt = null;
            var list = new List<ChatViewItem>();
            if (msgs != null)
            {
                foreach (var m in msgs)
                {
                    // A divider is inserted before the first dated message and at each change of
                    // calendar day. This depends on the repository returning messages in time
                    // order.
                    if (m.CreatedAt != null && (prevDt == null || IsFromAnotherDay((DateTime)prevDt, (DateTime)m.CreatedAt)))
                    {
                        // Only the day is kept. A message with a null CreatedAt gets no divider
                        // and leaves prevDt unchanged.
                        prevDt = new DateTime(((DateTime)m.CreatedAt).Year, ((DateTime)m.CreatedAt).Month, ((DateTime)m.CreatedAt).Day);
                        // The caption uses the current culture, e.g. "5 March".
                        var dayDivider = new ChatViewItem(ChatViewItemType.DaysDivider, prevDt.Value.ToString("d MMMM"), null);
                        list.Add(dayDivider);
                    }

                    ChatViewItem item = null;
                    if (m.PatientId != null && m.MessageType != null)
                    {
                        item = new ChatViewItem(ChatMessageTypeToChatViewItemType((ChatMessageType)m.MessageType), null, m);
                    }
                    else if (m.UserId != null)
                    {
                        item = new ChatViewItem(ChatViewItemType.IncomingMessage, null, m);
                    }

                    if (item != null)
                    {
                        list.Add(item);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Counts only plain incoming and plain outgoing rows, excluding dividers and the
        /// measurement and diary kinds. It compares that count with the repository count and
        /// reloads everything on any mismatch.
        /// </summary>
        public async Task CheckForNewMessages()
        {
            var nMessages = messages.Count(m => m.ItemType == ChatViewItemType.IncomingMessage ||
                m.ItemType == ChatViewItemType.OutgoingMessage);

            var actualChatMessages = Repository.ChatMessagesCount();
            if (nMessages != actualChatMessages)
            {
                ReloadAllMessages();
            }
        }
    }

    public class MessageNumberUpdatedEventArgs : EventArgs
    {
        public int MessageNumber { get; internal set; }

        public MessageNumberUpdatedEventArgs(int messagesNumber)
        {
            MessageNumber = messagesNumber;
        }
    }

    /// <summary>
    /// Holds the caption text view of a day divider row.
    /// </summary>
    class DaysDividerViewHolder : RecyclerView.ViewHolder
    {
        public TextView Caption;

        public DaysDividerViewHolder(View itemView) : base(itemView)
        {
            Caption = itemView.FindViewById<TextView>(Resource.Id.textView);
        }
    }

    class IncomingMessageViewHolder : RecyclerView.ViewHolder
    {
        public TextView MessageText;
        public TextView TimeText;

        /// <summary>
        /// Both views are looked up once by id from the incoming message layout.
        /// </summary>
        public IncomingMessageViewHolder(View itemView) : base(itemView)
        {
            MessageText = itemView.FindViewById<TextView>(Resource.Id.messageText);
            TimeText = itemView.FindViewById<TextView>(Resource.Id.timeText);
        }
    }

    class OutgoingMessageViewHolder : RecyclerView.ViewHolder
    {
        public TextView MessageText;
        public TextView TimeText;

        /// <summary>
        /// The ids looked up here must exist in every outgoing layout inflated in
        /// OnCreateViewHolder.
        /// </summary>
        public OutgoingMessageViewHolder(View itemView) : base(itemView)
        {
            MessageText = itemView.FindViewById<TextView>(Resource.Id.outgoingMessageText);
            TimeText = itemView.FindViewById<TextView>(Resource.Id.outgoingTimeText);
        }
    }
}
