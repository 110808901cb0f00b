namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Question.AnswerType holds the QuestionAnswerType number as a string: the option answers are
    /// the yes/no and yes/no/N/A ones, the other two the stored date answers.
    /// </summary>
    public enum AnswerTypeEnum
    {
        OPTION = QuestionAnswerType.Boolean,
        OPTION_NUMBER_NUMBER = QuestionAnswerType.Trinean,
        NUMBER = QuestionAnswerType.Date,
        NUMBER_2DP = QuestionAnswerType.TimeAndDate
    }
}
