namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    /// <summary>
    /// Episode types. The app uses the member names as keys, so they must not be renamed.
    /// </summary>
    public enum ECGEpisodeTypeEnum
    {
        // Rhythm episodes, in the priority order of ArrhAnalyser
        VF,
        VTach,
        AF,
        SVTach,
        SinusArrest,
        SABlock,
        AVBlock,
        Brad,

        // Reported beside the priority merge
        AVBlockI,
        LowHR,

        // ST episodes
        STDepression,
        STDepression_Low,
        STElevation,
        STElevation_Low,

        // App event types
        fibrillation,
        bradycardia,
        tachycardia,
        extrasystole,
        second_degree_av_block,
        supraventricular_complexes,
        idioventricular_complexes,
        ST_D_ischemia,
        ST_electrode_elevete,
        ST_U_ischemia,
        ST_electrode_depression,
        third_degree_av_block,
        repeat_supraventricular_complexes,
        repeat_supraventricular_complexes_pairs,
        missing_heart_beat,
        flutter,
        pauses,

        ASYSTOLE,
        ECTOPIC_SUPRAVENTRICULAR_RHYTHM,
        ECTOPIC_VENTRICULAR_RHYTHM,
        HEART_RATE_INCREASE,
        SUPRAVENTRICULAR_TACHYCARDIA,
        VENTRICULAR_TACHYCARDIA,
        VENTRICULAR_TACHYCARDIA_MULTIFORMA,
        BIGEMINY_NORMAL_PARENT_ECTOPIC,
        AV_NODAL_AB_RHYTHMS,
        MULTIFORM_QRS_COMPLEXES,
        PAIR_QRS_COMPLEXES,
        TRIPLET_QRS_COMPLEXES,
        BIGEMINY_PARENT_ECTOPIC_PARENT,
        TRIGEMINY_NORMAL_PARENT_ECTOPIC,
        DAMAGE_CURRENT,
        HEART_RATE_DECREASE,
        CS_DEPRESSION,
        CS_ELEVATION
    }
}
