/*
 * Three merge choices with fixed values 0 to 2: take mine, take theirs, or merge answers.
 */
namespace BRADAVEL.App.ViewModels
{
    public enum MergeOptions
    {
        TakeMine = 0,
        TakeTheirs = 1,
        MergeAnswers = 2
    }
}
