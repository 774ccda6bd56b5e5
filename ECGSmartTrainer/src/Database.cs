using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;

namespace ECGSmartTrainer
{
    /// <summary>
    /// The app's SQLite store (sqlite-net) in the app's files folder. Tables are named after their
    /// classes: Training, CourseSettings, ChatMessage, Changeset and Change. Save methods insert a
    /// row whose key is 0 and update it otherwise, and return the row's key.
    /// </summary>
    public class Database
    {
        private const string DB_FILE_NAME = "ecgsmarttrainer.db3";

        private readonly SQLiteConnection db;
        private readonly object locker = new object();

        public Database()
        {
            string path = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, DB_FILE_NAME);
            db = new SQLiteConnection(path);
            db.CreateTable<Training>();
            db.CreateTable<CourseSettings>();
            db.CreateTable<ChatMessage>();
            db.CreateTable<Changeset>();
            db.CreateTable<Change>();
        }

        #region Training

        public Training GetTraining(int id)
        {
            lock (locker)
            {
                return db.Table<Training>().Where(t => t.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Position in the order of GetTrainings; null past the end.
        /// </summary>
        public Training GetTrainingAt(int position)
        {
            return GetTrainings().ElementAtOrDefault(position);
        }

        public Training GetTrainingByGuid(string guid)
        {
            lock (locker)
            {
                return db.Table<Training>().Where(t => t.Guid == guid).FirstOrDefault();
            }
        }

        /// <summary>
        /// Ordered by planned date, then by creation, so the first Planned one found is the
        /// earliest.
        /// </summary>
        public List<Training> GetTrainings()
        {
            lock (locker)
            {
                return db.Table<Training>().OrderBy(t => t.Date).ThenBy(t => t.Id).ToList();
            }
        }

        /// <summary>
        /// Sessions left Active, that is, recording stopped without Stop being reached.
        /// </summary>
        public List<Training> GetUnfinishedTrainings()
        {
            lock (locker)
            {
                return db.Table<Training>().Where(t => t.Status == TrainingStatus.Active).ToList();
            }
        }

        public int GetTrainingsCount()
        {
            lock (locker)
            {
                return db.Table<Training>().Count();
            }
        }

        public int GetCompletedTrainingsCount()
        {
            lock (locker)
            {
                return db.Table<Training>().Where(t => t.Status == TrainingStatus.Completed).Count();
            }
        }

        public int SaveTraining(Training item)
        {
            lock (locker)
            {
                if (item.Id != 0)
                {
                    db.Update(item);
                }
                else
                {
                    db.Insert(item);
                }
                return item.Id;
            }
        }

        public int DeleteAllTrainings()
        {
            lock (locker)
            {
                return db.DeleteAll<Training>();
            }
        }

        public int DeleteTraining(Training item)
        {
            lock (locker)
            {
                return db.Delete(item);
            }
        }

        #endregion

        #region CourseSettings

        /// <summary>
        /// There is one course at a time: settings without a local key replace the stored row.
        /// </summary>
        public int SaveCourseSettings(CourseSettings item)
        {
            lock (locker)
            {
                if (item.local_id == 0)
                {
                    var stored = db.Table<CourseSettings>().FirstOrDefault();
                    if (stored != null)
                    {
                        item.local_id = stored.local_id;
                    }
                }

                if (item.local_id != 0)
                {
                    db.Update(item);
                }
                else
                {
                    db.Insert(item);
                }
                return item.local_id;
            }
        }

        public CourseSettings GetCourseSettings()
        {
            lock (locker)
            {
                return db.Table<CourseSettings>().FirstOrDefault();
            }
        }

        public int DeleteCourseSettings()
        {
            lock (locker)
            {
                return db.DeleteAll<CourseSettings>();
            }
        }

        #endregion

        #region Changesets

        /// <summary>
        /// Saves the changeset row and replaces its changes.
        /// </summary>
        public int SaveChangeset(Changeset item)
        {
            lock (locker)
            {
                db.RunInTransaction(() =>
                {
                    if (item.Id != 0)
                    {
                        db.Update(item);
                    }
                    else
                    {
                        db.Insert(item);
                    }

                    db.Table<Change>().Delete(c => c.ChangesetId == item.Id);
                    foreach (var change in item.Changes)
                    {
                        change.Id = 0;
                        change.ChangesetId = item.Id;
                        db.Insert(change);
                    }
                });
                return item.Id;
            }
        }

        public void DeleteChangeset(Changeset item)
        {
            lock (locker)
            {
                db.RunInTransaction(() =>
                {
                    db.Table<Change>().Delete(c => c.ChangesetId == item.Id);
                    db.Delete<Changeset>(item.Id);
                });
            }
        }

        /// <summary>
        /// The changeset with its changes in the order they were recorded; null when there is none.
        /// </summary>
        public Changeset GetChangeset(int id)
        {
            lock (locker)
            {
                var changeset = db.Table<Changeset>().Where(c => c.Id == id).FirstOrDefault();
                if (changeset != null)
                {
                    changeset.Changes = db.Table<Change>().Where(c => c.ChangesetId == id).OrderBy(c => c.Id).ToList();
                }
                return changeset;
            }
        }

        /// <summary>
        /// In commit order, which is the order they must reach the server.
        /// </summary>
        public List<int> GetChangesetIds()
        {
            lock (locker)
            {
                return db.Table<Changeset>().OrderBy(c => c.Id).ToList().Select(c => c.Id).ToList();
            }
        }

        public bool SessionHasChangesets(string guid)
        {
            lock (locker)
            {
                return db.Table<Changeset>().Where(c => c.ObjectGuid == guid).Count() > 0;
            }
        }

        /// <summary>
        /// Completed sessions that still have changesets waiting.
        /// </summary>
        public int GetNotUploadedSessionsCount()
        {
            lock (locker)
            {
                var guids = db.Table<Changeset>().ToList().Select(c => c.ObjectGuid).Where(g => g != null).Distinct().ToList();
                return db.Table<Training>().Where(t => t.Status == TrainingStatus.Completed).ToList().Count(t => guids.Contains(t.Guid));
            }
        }

        public void InjectObjectIdToChangesets(string guid, int id)
        {
            lock (locker)
            {
                db.Execute("UPDATE Changeset SET object_id = ? WHERE object_guid = ?", id, guid);
            }
        }

        public void DeleteAllChangesets()
        {
            lock (locker)
            {
                db.RunInTransaction(() =>
                {
                    db.DeleteAll<Change>();
                    db.DeleteAll<Changeset>();
                });
            }
        }

        /// <summary>
        /// True while a session created on the device waits for the changeset that creates it on
        /// the server.
        /// </summary>
        public bool SessionCreatingChangesetsExist()
        {
            lock (locker)
            {
                return db.Table<Changeset>().Where(c => c.ClassType == nameof(Training) && c.ObjectId == 0).Count() > 0;
            }
        }

        #endregion

        #region Chat

        /// <summary>
        /// In time order, as the chat list expects.
        /// </summary>
        public List<ChatMessage> GetChatMessages()
        {
            lock (locker)
            {
                return db.Table<ChatMessage>().OrderBy(m => m.CreatedAt).ThenBy(m => m.Id).ToList();
            }
        }

        public int SaveMessage(ChatMessage item)
        {
            lock (locker)
            {
                if (item.Id != 0)
                {
                    db.Update(item);
                }
                else
                {
                    db.Insert(item);
                }
                return item.Id;
            }
        }

        /// <summary>
        /// The time of the newest message received from the clinic; null when there is none. The
        /// patient's own messages do not count: one posted later than an unsynced reply would
        /// hide that reply.
        /// </summary>
        public DateTime? GetDateLastSyncedMessage()
        {
            lock (locker)
            {
                return db.Table<ChatMessage>().Where(m => m.UserId != null && m.CreatedAt != null).OrderByDescending(m => m.CreatedAt).FirstOrDefault()?.CreatedAt;
            }
        }

        public void DeleteMessages()
        {
            lock (locker)
            {
                db.DeleteAll<ChatMessage>();
            }
        }

        /// <summary>
        /// Takes server message ids.
        /// </summary>
        public void SetReadFlagForMessages(List<int> serverIds)
        {
            lock (locker)
            {
                db.RunInTransaction(() =>
                {
                    foreach (int serverId in serverIds)
                    {
                        db.Execute("UPDATE ChatMessage SET is_read = 1 WHERE training_id = ?", serverId);
                    }
                });
            }
        }

        /// <summary>
        /// Incoming messages not read yet.
        /// </summary>
        public List<ChatMessage> GetUnreadMessages()
        {
            lock (locker)
            {
                return db.Table<ChatMessage>().Where(m => m.UserId != null && m.IsRead == 0).OrderBy(m => m.CreatedAt).ToList();
            }
        }

        /// <summary>
        /// The patient's messages not posted yet. Incoming messages always have a server id.
        /// </summary>
        public List<ChatMessage> GetUnsentMessages()
        {
            lock (locker)
            {
                return db.Table<ChatMessage>().Where(m => !m.Sent && m.ServerId == 0).OrderBy(m => m.Id).ToList();
            }
        }

        public int ChatMessagesCount()
        {
            lock (locker)
            {
                return db.Table<ChatMessage>().Count();
            }
        }

        #endregion
    }
}
