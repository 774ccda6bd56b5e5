namespace ECGSmartTrainer
{
    /// <summary>
    /// Course status, stored as an int in CourseSettings.Status ("status"). 5 is the closed course
    /// that TrainingActivity answers with CourseClosedActivity.
    /// </summary>
    public enum CourseStatus
    {
        Finished = 5
    }
}
