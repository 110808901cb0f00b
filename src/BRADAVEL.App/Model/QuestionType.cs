namespace BRADAVEL.App.Model
{
    /// <summary>
    /// How a question is answered; Question.QuestionType holds the member's number, 0 (the default) being Interview.
    /// </summary>
    public enum QuestionType
    {
        Interview,
        Verification,
        Observation,
        Calculation
    }
}
