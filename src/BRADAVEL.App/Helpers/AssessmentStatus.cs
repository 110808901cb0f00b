namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// Underlying values are 0 to 4 in declaration order. Reordering changes the number held by
    /// anything that stores it.
    /// </summary>
    public enum AssessmentStatus //assessment status in sp
    {
        Created,  // maps to assessments that are not marked as completed
        InPreparation, // maps to assessments that are not marked as completed and are being used to create an orphan structure
        InProgress,  // maps to assessments that are not marked as completed
        Completed,
        Cancelled
    }
}
