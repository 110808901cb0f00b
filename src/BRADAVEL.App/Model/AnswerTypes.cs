namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Question.AnswerType holds the QuestionAnswerType number as a string; these name the ones the
    /// flags overview formats specially.
    /// </summary>
    public enum AnswerTypes
    {
        Table = QuestionAnswerType.Tabular,
        YesNo = QuestionAnswerType.Boolean,
        YesNoNA = QuestionAnswerType.Trinean,
        DateTime = QuestionAnswerType.TimeAndDate,
        DateOptionalTime = QuestionAnswerType.Date
    }
}
