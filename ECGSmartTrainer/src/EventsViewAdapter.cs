/*
 * Turns a JSON list of ECG episodes into rows of a RecyclerView showing a time and a localized
 * title. The constructor deserializes and sorts the episodes, filters them by hidden types, course
 * settings and localization coverage, and precomputes the interval and moment name lists.
 * OnBindViewHolder uses those lists to choose between a time range and a single time, formatting
 * both with FormatTrainingTime. OnCreateViewHolder inflates one events_item view per holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;

namespace ECGSmartTrainer
{
    class EventsViewAdapter : RecyclerView.Adapter
    {
        List<ECGEpisode> events;
        LayoutInflater layoutInflater;
        List<string> intervalNames;
        List<string> momentNames;

        static readonly string[] hiddenForUser = new string[] { 
            NonECGEpisodeEnum.ElectrodeBreak.ToString(),
            NonECGEpisodeEnum.@break.ToString(),
            NonECGEpisodeEnum.reconnected.ToString(),
            ECGMomentTypeEnum.PoseHorizontal.ToString(),
            ECGMomentTypeEnum.PoseVertical.ToString()
        };

        static readonly string[] allowedEventsForFreeViewig = new string[] {
            ECGMomentTypeEnum.UserEvent.ToString(),
            ECGMomentTypeEnum.eventSpO2.ToString(),
            ECGMomentTypeEnum.eventBP.ToString(),
            ECGMomentTypeEnum.eventBodyTemp.ToString(),
            ECGMomentTypeEnum.eventText.ToString(),
            ECGMomentTypeEnum.eventBreath.ToString(),
            ECGMomentTypeEnum.eventStepRate.ToString(),
            ECGMomentTypeEnum.eventStartWalking.ToString(),
            ECGMomentTypeEnum.eventStopWalking.ToString()
        };

        public EventsViewAdapter(string ECGEpisodes, Context context)
        {
            if (ECGEpisodes != null)
            {
                // Episodes are ordered by beginTime so the list reads chronologically; a null
                // string gives an empty list instead.
                this.events = JsonConvert.DeserializeObject<List<ECGEpisode>>(ECGEpisodes).OrderBy(i => i.beginTime).ToList();
            }
            else
            {
                this.events = new List<ECGEpisode>();
            }

            this.events = this.events.FindAll(e => !hiddenForUser.Contains(e.episodeType));
            //Если режим просмотра кардиограммы пользователем, скрываем события, тем не менее, оставляя события с текстом
            CourseSettings courseSettings = Repository.GetCourseSettings();
            // The whitelist applies only when settings exist, ShowEvents is 0 and the course is
            // not offline; otherwise every non-hidden episode stays.
            if (courseSettings != null && courseSettings.ShowEvents == 0 && !courseSettings.IsOffline)
            {
                this.events = this.events.FindAll(e => allowedEventsForFreeViewig.Contains(e.episodeType));
            }

            //Формируем список возможных названий интервалов
            intervalNames = new List<string>();

            // Every ECGEpisodeTypeEnum and NonECGEpisodeEnum name counts as an interval, which
            // OnBindViewHolder checks to decide whether an end time can be shown.
            intervalNames = Enum.GetValues(typeof(ECGEpisodeTypeEnum)).Cast<ECGEpisodeTypeEnum>().Select(i => i.ToString()).ToList();
            intervalNames.AddRange(Enum.GetValues(typeof(NonECGEpisodeEnum)).Cast<NonECGEpisodeEnum>().Select(i => i.ToString()).ToList());

            //Формируем список возможных названий моментов
            momentNames = Enum.GetValues(typeof(ECGMomentTypeEnum)).Cast<ECGMomentTypeEnum>().Select(i => i.ToString()).ToList();

            // The index advances only when an episode is kept, so a removal does not skip the
            // element that shifts into its place. After this loop every remaining episodeType is a
            // localization key, which the dictionary lookup in OnBindViewHolder relies on.
            int index = 0;
            while (index < this.events.Count)
            {
                if (EventsLocalization.Localization.Keys.Contains<string>(this.events[index].episodeType))
                {
                    index++;
                }
                else
                {
                    this.events.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Floors the seconds and drops the fraction. For example, 3725.7 becomes 3725, giving 1
        /// hour, (3725 - 3600) / 60 = 2 minutes and 5 seconds, so "1:02:05". 125 stays under an
        /// hour and gives "02:05". Only minutes and seconds are zero-padded.
        /// </summary>
        public static string FormatTrainingTime(double time)
        {
            int intPart = (int)Math.Floor(time);

            if (intPart >= 3600)
            {
                var hours = intPart / 3600;
                var minutes = (intPart - hours * 3600) / 60;

                return string.Format("{0}:{1:D2}:{2:D2}", intPart / 3600, minutes, intPart % 60);
            }
            else
            {
                return string.Format("{0:D2}:{1:D2}", intPart / 60, intPart % 60);
            }
        }

        public override int ItemCount
        {
            get { return events.Count; }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            EventViewHolder eventHolder = holder as EventViewHolder;

            string title = EventsLocalization.Localization[events[position].episodeType];

            if(intervalNames.Contains(events[position].episodeType))
            {
                // An interval whose begin and end times are equal is shown as a single time, not
                // as a range.
                if (events[position].beginTime.Equals(events[position].endTime))
                {
                    eventHolder.EventTime.Text = FormatTrainingTime(events[position].beginTime) ?? "";
                }
                else
                {
                    eventHolder.EventTime.Text = FormatTrainingTime(events[position].beginTime) + " - " + FormatTrainingTime(events[position].endTime);
                }

                if (events[position].episodeType.Equals(NonECGEpisodeEnum.ElectrodeBreak.ToString()))
                {
                    title += " " + events[position].value;
                }
                eventHolder.EventTitle.Text = title;
            }
            else
            {
                // Moments show only their begin time, and their value always follows the title.
                eventHolder.EventTime.Text = FormatTrainingTime(events[position].beginTime);
                eventHolder.EventTitle.Text = title + " " + events[position].value;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The inflater is taken from the first parent's context and reused for later holders.
            if (layoutInflater == null)
                layoutInflater = LayoutInflater.From(parent.Context);

            // attachToRoot is false because the RecyclerView attaches the row itself; the parent
            // is still passed so its layout parameters apply.
            View view = layoutInflater.Inflate(Resource.Layout.events_item, parent, false);

            return new EventViewHolder(view);
        }
    }
}
