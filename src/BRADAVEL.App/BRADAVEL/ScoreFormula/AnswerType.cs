namespace BRADAVEL.ScoreFormula
{
    /// <summary>
    /// FormulaEntity.AnswerType receives the question's QuestionAnswerType number, so these use the same numbers.
    /// </summary>
    public enum AnswerType
    {
        YES_NO = BRADAVEL.App.Model.QuestionAnswerType.Boolean,
        SINGLE_SELECT_COMBO = BRADAVEL.App.Model.QuestionAnswerType.Select,
        MULTI_SELECT_COMBO = BRADAVEL.App.Model.QuestionAnswerType.Multiselect,
        NUMERIC_DATA = BRADAVEL.App.Model.QuestionAnswerType.RealNumber
    }
}
