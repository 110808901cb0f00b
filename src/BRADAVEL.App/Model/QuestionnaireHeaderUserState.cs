namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Values of QuestionnaireHeaderUser.Status; any other value is pending.
    /// </summary>
    public static class QuestionnaireHeaderUserState
    {
        public const int Approved = 1;
    }
}
