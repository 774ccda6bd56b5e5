/*
 * Drives the chat tab and push handling of the one shared app against the course server
 * replacement, checking each result on both sides: the server's messages_mobile list, read through
 * CourseKit.ServerGet, and what Repository holds on the phone. Clinic messages are posted straight
 * to the server and pulled by Course.SyncChat, while push events are handed in through Host as
 * string dictionaries. Every test first links the course by PIN, and most end on the home tab so
 * the next test starts from the same screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Android.App;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>The chat with the clinic and the push messages.</summary>
    [Collection("App")]
    public class CourseChatTests
    {
        private readonly AppFixture app;

        public CourseChatTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Finds the server's first message whose content is exactly the given text, or null while
        /// none has arrived; because the match is by text, each test's contents must differ from
        /// every other test's.
        /// </summary>
        private static JsonObject ServerMessage(AppFixture app, string content)
        {
            return CourseKit.ServerGet(app, "messages_mobile?$limit=-1").AsArray().OfType<JsonObject>().FirstOrDefault(m => (string)m["content"] == content);
        }

        /// <summary>The clinician writes: the portal stores a message of the course's staff.</summary>
        private int ClinicWrites(string content)
        {
            // Posts a message with no patient as the clinic's, then looks the stored copy up by
            // its text to learn the id the server gave it.
            CourseSyncTests.ServerPost(app, "messages_mobile", new JsonObject { ["user_id"] = 5, ["patient_id"] = null, ["content"] = content, ["type"] = 1 });
            return (int)ServerMessage(app, content)["id"];
        }

        private static Course.SyncResultCode Sync()
        {
            // The sync runs as a task; WaitFor keeps pumping the UI until it completes, so reading
            // Result afterwards does not block.
            var sync = Course.SyncChat();
            AppFixture.WaitFor(() => sync.IsCompleted);
            return sync.Result.Code;
        }

        /// <summary>Waits, as the patient waits for the delivered mark, until the server holds the message.</summary>
        private JsonObject Delivered(string content)
        {
            // WaitFor returns nothing, so the message is fetched once more after the condition
            // holds.
            AppFixture.WaitFor(() => ServerMessage(app, content) != null);
            return ServerMessage(app, content);
        }

        [Fact]
        public void SendsTextBloodPressureSpO2GlucoseAndDiary()
        {
            app.LinkByPin();
            CourseKit.OpenTab("navigation_chat");

            Host.Type("messageToSend", "Walked 2 km today");
            Host.Tap("sendMessage");
            // The server's type field tells the kinds apart: this test expects 1 for text, 4 for
            // blood pressure, 3 for SpO2, 5 for glucose and 6 for the diary entry.
            Assert.Equal(1, (int)Delivered("Walked 2 km today")["type"]);

            Host.Tap("addDataBtn");
            Host.Tap("writeBPDataBtn");
            Host.Type("SystolicInput", "125");
            Host.Type("DiastolicInput", "82");
            Host.Tap("writeDataBtn");
            Assert.Equal(4, (int)Delivered("125/82")["type"]);

            Host.Tap("addDataBtn");
            Host.Tap("wrireSpO2DataBtn");
            Host.Type("Spo2Input", "96.5");
            Host.Tap("writeDataBtn");
            Assert.Equal(3, (int)Delivered("96.5")["type"]);

            Host.Tap("addDataBtn");
            Host.Tap("writeGlucoseLevelDataBtn");
            Host.Type("glucoseLevelInput", "6.1");
            Host.Tap("writeDataBtn");
            Assert.Equal(5, (int)Delivered("6.1")["type"]);

            Host.Tap("addDataBtn");
            Host.Tap("addDiaryRecordBtn");
            // The diary is a separate activity; the test waits for it to open and, after sending,
            // for MainActivity to come back.
            AppFixture.WaitFor(() => Host.CurrentActivity is DiaryActivity);
            Host.Type("diaryBodyWeight", "81.5");
            Host.Type("diaryComment", "Slept well");
            Host.Tap("diarySendButton");
            AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity);

            // Single below fails if a second diary message ever reaches the server during the run;
            // the diary's content is itself a JSON string, parsed before its text is checked.
            AppFixture.WaitFor(() => CourseKit.ServerGet(app, "messages_mobile?$limit=-1").AsArray().Any(m => (int)m["type"] == 6));
            JsonObject diary = CourseKit.ServerGet(app, "messages_mobile?$limit=-1").AsArray().OfType<JsonObject>().Single(m => (int)m["type"] == 6);
            JsonNode entry = JsonNode.Parse((string)diary["content"]);
            Assert.Contains("Slept well", entry.ToJsonString());
            Assert.Contains("81.5", entry.ToJsonString());
            // Every message the patient wrote, those with a PatientId, must also be marked sent on
            // the phone.
            Assert.True(Repository.GetChatMessages().Where(m => m.PatientId != null).All(m => m.Sent));
            Assert.Contains("Blood pressure: 125/82 mmHg", Host.Screen());
            CourseKit.GoHome();
        }

        [Fact]
        public void OpeningTheChatMarksTheClinicsMessagesRead()
        {
            // As on the start's UI thread, no context of xunit's: the host's own serves the UI.
            SynchronizationContext.SetSynchronizationContext(null);
            app.LinkByPin();
            int id = ClinicWrites("Please measure your blood pressure");
            // The sync pulls the clinic's message onto the phone before the chat opens, so opening
            // the chat is what marks it read on both sides.
            Sync();

            CourseKit.OpenTab("navigation_chat");

            AppFixture.WaitFor(() => (int)ServerMessage(app, "Please measure your blood pressure")["is_read"] == 1);
            Assert.Equal(1, Repository.GetChatMessages().Single(m => m.ServerId == id).IsRead);
            CourseKit.GoHome();
        }

        [Fact]
        public void ChatSyncPullsOnlyNewMessages()
        {
            app.LinkByPin();
            int before = Repository.GetChatMessages().Count;
            int id = ClinicWrites("See you on Thursday");

            // The second sync must find nothing new: the count grows by exactly one, so a repeated
            // pull does not store the message twice.
            Assert.Equal(Course.SyncResultCode.OK, Sync());
            Assert.Equal(Course.SyncResultCode.OK, Sync());

            Assert.Equal(before + 1, Repository.GetChatMessages().Count);
            Assert.Equal("See you on Thursday", Repository.GetChatMessages().Single(m => m.ServerId == id).Content);
            CourseKit.OpenTab("navigation_chat");
            AppFixture.WaitFor(() => Host.Screen().Contains("See you on Thursday"));
            CourseKit.GoHome();
        }

        private static Dictionary<string, string> NewMessagePush(int id, string content)
        {
            return new Dictionary<string, string>
            {
                ["eventType"] = "new",
                ["id"] = id.ToString(),
                ["type"] = "1",
                ["content"] = content,
                ["createdAt"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss")
            };
        }

        [Fact]
        public void PushMessageIsStoredAndNotifiedThenMarkedRead()
        {
            app.LinkByPin();
            CourseKit.GoHome();

            // A new-message push stores the message unread and posts a notification keyed
            // CHAT_MSG/ plus the server id.
            Host.DeliverPushMessage(NewMessagePush(901, "Your results look good"));

            Assert.Contains("Your results look good", Host.Notifications["CHAT_MSG/901"]);
            Assert.Equal(0, Repository.GetChatMessages().Single(m => m.ServerId == 901).IsRead);

            // A read event lists its ids as a JSON array inside a string and marks those messages
            // read with no sync.
            Host.DeliverPushMessage(new Dictionary<string, string> { ["eventType"] = "read", ["ids"] = "[901]" });
            Assert.Equal(1, Repository.GetChatMessages().Single(m => m.ServerId == 901).IsRead);
        }

        [Fact]
        public void TappingTheNotificationOpensTheChat()
        {
            app.LinkByPin();
            CourseKit.GoHome();
            // Ids 901 and 902 differ between the push tests, since Single on the ServerId would
            // fail if both stored the same one.
            Host.DeliverPushMessage(NewMessagePush(902, "Call us back, please"));

            Host.TapNotification("CHAT_MSG/902");

            // The chat is shown (the bar keeps its highlight where it was).
            AppFixture.WaitFor(() => Host.Screen().Contains("#header \"Chat with the clinic\""));
            Assert.Contains("Call us back, please", Host.Screen());
            CourseKit.GoHome();
        }

        [Fact]
        public void NewPushTokenIsRegisteredWithTheServer()
        {
            app.LinkByPin();

            Host.DeliverNewToken("token-" + Guid.NewGuid().ToString("N"));

            // The token is read back from Course rather than taken from the delivery, then the
            // server's course-mobile record is polled until it holds the same value.
            string token = Course.GetFirebaseToken();
            AppFixture.WaitFor(() => (string)CourseKit.ServerGet(app, "course-mobile")["firebase_token"] == token);
        }
    }
}
