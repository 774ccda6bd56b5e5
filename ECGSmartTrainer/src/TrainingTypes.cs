namespace ECGSmartTrainer
{
    /// <summary>
    /// Session type, stored as an int in Training.TrainingType ("training_type"). 0 is the
    /// ordinary session and 1 the six-minute walk test, as Training.Is6MWT reads it.
    /// </summary>
    public enum TrainingTypes
    {
        OrdinaryTraining = 0,
        Walk6minTraining = 1
    }
}
