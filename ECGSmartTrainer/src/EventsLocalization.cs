/*
 * Builds and caches a table from event names to localized display strings for ECG episodes,
 * non-ECG events and moments. Keys are the ToString names of members of the three enums, and
 * values are resource strings read through the given context. The table is filled lazily on the
 * first read of Localization using the application context. After that the same dictionary is
 * returned. Because the private field is set only here, a later locale change does not refill it
 * through this getter.
 */
using System;
using System.Collections.Generic;
using Android.App;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;

namespace ECGSmartTrainer
{
    class EventsLocalization
    {
        /// <summary>
        /// Stays null until the first Localization read. After that it holds the finished table.
        /// </summary>
        private static Dictionary<string, string> eventsLocalization;

        /// <summary>
        /// Builds the table in a local dictionary and publishes it in one assignment at the end. A
        /// reader therefore never gets a half-filled table. Add throws if two enum members produce
        /// the same name. An exception here leaves the field null, so the next read retries.
        /// </summary>
        private static void FillLocalizationDictionary(Android.Content.Context context)
        {
            Dictionary<string, string> eventsLocalizaion = new Dictionary<string, string>();
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.ASYSTOLE.ToString(), context.Resources.GetText(Resource.String.main_fiActivityDno));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.ECTOPIC_SUPRAVENTRICULAR_RHYTHM.ToString(), context.Resources.GetText(Resource.String.main_fiActivityElWithNarrowQRS));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.ECTOPIC_VENTRICULAR_RHYTHM.ToString(), context.Resources.GetText(Resource.String.main_fiActivityElWithWQRS));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.HEART_RATE_INCREASE.ToString(), context.Resources.GetText(Resource.String.main_fiActivitySh));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.SUPRAVENTRICULAR_TACHYCARDIA.ToString(), context.Resources.GetText(Resource.String.main_fiActivitySTachicardia));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.VENTRICULAR_TACHYCARDIA.ToString(), context.Resources.GetText(Resource.String.main_fiActivityVTachicardia));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.VENTRICULAR_TACHYCARDIA_MULTIFORMA.ToString(), context.Resources.GetText(Resource.String.main_fiActivityVTachicardiaMultiforma));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.BIGEMINY_NORMAL_PARENT_ECTOPIC.ToString(), context.Resources.GetText(Resource.String.main_fiActivityBigNormal));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.AV_NODAL_AB_RHYTHMS.ToString(), context.Resources.GetText(Resource.String.main_fiActivityBradir));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.MULTIFORM_QRS_COMPLEXES.ToString(), context.Resources.GetText(Resource.String.main_fiActivityPolytopeQRS));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.PAIR_QRS_COMPLEXES.ToString(), context.Resources.GetText(Resource.String.main_fiActivityPairsQRS));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.TRIPLET_QRS_COMPLEXES.ToString(), context.Resources.GetText(Resource.String.main_fiActivityTripletsQRS));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.BIGEMINY_PARENT_ECTOPIC_PARENT.ToString(), context.Resources.GetText(Resource.String.main_fiActivityBigBef));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.TRIGEMINY_NORMAL_PARENT_ECTOPIC.ToString(), context.Resources.GetText(Resource.String.main_fiActivityTrig));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.DAMAGE_CURRENT.ToString(), context.Resources.GetText(Resource.String.main_fiActivityJump));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.HEART_RATE_DECREASE.ToString(), context.Resources.GetText(Resource.String.main_fiActivityHeartRateDecrease));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.CS_DEPRESSION.ToString(), context.Resources.GetText(Resource.String.main_fiCSDeppression));
            eventsLocalizaion.Add(ECGEpisodeTypeEnum.CS_ELEVATION.ToString(), context.Resources.GetText(Resource.String.main_fiCSElevation));

            // Non-ECG events share the same key space as episodes, so their names must not collide
            // with any episode name.
            eventsLocalizaion.Add(NonECGEpisodeEnum.ElectrodeBreak.ToString(), context.Resources.GetText(Resource.String.main_fiActivityElectrodeBreakDetected));
            eventsLocalizaion.Add(NonECGEpisodeEnum.@break.ToString(), context.Resources.GetText(Resource.String.main_fiSignalBreak));
            eventsLocalizaion.Add(NonECGEpisodeEnum.reconnected.ToString(), context.Resources.GetText(Resource.String.main_fiReconnected));

            // Moment types such as measurements, pose changes and user events are keyed the same
            // way.
            eventsLocalizaion.Add(ECGMomentTypeEnum.eventBodyTemp.ToString(), context.Resources.GetText(Resource.String.main_fiEventBodyTemp));
            eventsLocalizaion.Add(ECGMomentTypeEnum.eventBP.ToString(), context.Resources.GetText(Resource.String.main_fiEventBP));
            eventsLocalizaion.Add(ECGMomentTypeEnum.eventSpO2.ToString(), context.Resources.GetText(Resource.String.main_fiEventSpO2));
            eventsLocalizaion.Add(ECGMomentTypeEnum.eventText.ToString(), context.Resources.GetText(Resource.String.main_fiEventText));
            eventsLocalizaion.Add(ECGMomentTypeEnum.PoseHorizontal.ToString(), context.Resources.GetText(Resource.String.monitoring_poseSensorHorizontalPosition));
            eventsLocalizaion.Add(ECGMomentTypeEnum.PoseVertical.ToString(), context.Resources.GetText(Resource.String.monitoring_poseSensorVerticalPosition));
            eventsLocalizaion.Add(ECGMomentTypeEnum.UserEvent.ToString(), context.Resources.GetText(Resource.String.monitoring_userEvent));

            EventsLocalization.eventsLocalization = eventsLocalizaion;
        }

        /// <summary>
        /// Callers look up strings by enum name, for example
        /// Localization[ECGEpisodeTypeEnum.ASYSTOLE.ToString()]. A missing key throws
        /// KeyNotFoundException from the indexer.
        /// </summary>
        public static Dictionary<string, string> Localization
        {
            get
            {
                // The first access pays the cost of reading about twenty-eight resources. Later
                // accesses only return the cached table.
                if (eventsLocalization == null)
                    FillLocalizationDictionary(Application.Context);
                return eventsLocalization;
            }
        }
    }
}
