/*
 * Gives static access to one shared Database instance, created once by the static constructor.
 * Each method forwards its arguments to the method of the same purpose on that instance and
 * returns its result unchanged. It covers trainings, course settings, changesets and chat
 * messages. Members marked internal can be called only from within this assembly; the others are
 * public.
 */
using MelraVex.Common;
using System;
using System.Collections.Generic;

namespace ECGSmartTrainer
{
    public class Repository
    {
        private Database db;

        /// <summary>
        /// The single instance behind every static method; set only by the static constructor.
        /// </summary>
        protected static Repository me;

        /// <summary>
        /// The runtime runs this once, before the first static member is used. If creating the
        /// Database throws, the type fails to initialise and every later call on Repository throws
        /// TypeInitializationException.
        /// </summary>
        static Repository()
        {
            me = new Repository();
        }

        /// <summary>
        /// Protected, so outside code cannot create a second instance with its own Database; only
        /// this class and subclasses can call it.
        /// </summary>
        protected Repository()
        {
            db = new Database();
        }

        /// <summary>
        /// Looks up by id, while GetTrainingAt takes a position and GetTrainingByGuid a guid
        /// string; what each returns on a miss is decided by Database.
        /// </summary>
        public static Training GetTraining(int id)
        {
            return me.db.GetTraining(id);
        }

        public static Training GetTrainingAt(int position)
        {
            return me.db.GetTrainingAt(position);
        }

        public static Training GetTrainingByGuid(string guid)
        {
            return me.db.GetTrainingByGuid(guid);
        }

        public static List<Training> GetTrainings()
        {
            return me.db.GetTrainings();
        }

        public static List<Training> GetUnfinishedTrainings()
        {
            return me.db.GetUnfinishedTrainings();
        }

        public static int GetTrainigsCount()
        {
            return me.db.GetTrainingsCount();
        }
        public static int GetCompletedTrainingsCount()
        {
            return me.db.GetCompletedTrainingsCount();
        }
        public static int SaveTraining(Training item)
        {
            return me.db.SaveTraining(item);
        }

        public static int DeleteAllTrainings()
        {
            return me.db.DeleteAllTrainings();
        }
        public static int DeleteTraining(Training item)
        {
            return me.db.DeleteTraining(item);
        }

        public static int SaveCourseSettings(CourseSettings item)
        {
            return me.db.SaveCourseSettings(item);
        }

        public static CourseSettings GetCourseSettings()
        {
            return me.db.GetCourseSettings();
        }

        internal static int DeleteCourseSettings()
        {
            return me.db.DeleteCourseSettings();
        }

        public static int SaveChangeset(Changeset item)
        {
            return me.db.SaveChangeset(item);
        }

        public static void DeleteChangeset(Changeset item)
        {
            me.db.DeleteChangeset(item);
        }

        public static Changeset GetChangeset(int id)
        {
            return me.db.GetChangeset(id);
        }

        public static List<int> GetChangesetIds()
        {
            return me.db.GetChangesetIds();
        }

        public static bool SessionHasChangesets(string guid)
        {
            return me.db.SessionHasChangesets(guid);
        }

        public static int GetNotUploadedSessionsCount()
        {
            return me.db.GetNotUploadedSessionsCount();
        }

        /// <summary>
        /// Passes the guid and the id to the Database in that order; this method adds no checks of
        /// its own.
        /// </summary>
        internal static void InjectObjectIdToChangesets(string objectGuid, int objectId)
        {
            me.db.InjectObjectIdToChangesets(objectGuid, objectId);
        }

        internal static void DeleteAllChangesets()
        {
            me.db.DeleteAllChangesets();
        }

        public static List<ChatMessage> GetChatMessages()
        {
            return me.db.GetChatMessages();
        }
        internal static int SaveMessage(ChatMessage msg)
        {
            return me.db.SaveMessage(msg);
        }

        internal static DateTime? GetDateLastSyncedMessage()
        {
            return me.db.GetDateLastSyncedMessage();
        }

        internal static void DeleteMessages()
        {
            me.db.DeleteMessages();
        }

        /// <summary>
        /// Hands the list of ids to the Database as given, without copying or filtering it.
        /// </summary>
        internal static void SetReadFlagForMessages(List<int> serverList)
        {
            me.db.SetReadFlagForMessages(serverList);
        }

        internal static List<ChatMessage> GetUnreadMessages()
        {
            return me.db.GetUnreadMessages();
        }

        internal static List<ChatMessage> GetUnsentMessages()
        {
            return me.db.GetUnsentMessages();
        }
        internal static int ChatMessagesCount()
        {
            return me.db.ChatMessagesCount();
        }

        internal static bool SessionCreatingChangesetsExist()
        {
            return me.db.SessionCreatingChangesetsExist();
        }
    }
}
