/*
 * Repository for ConflictedQuestionnaire records looked up by id plus version id; its Add takes a
 * plain Questionnaire, not a ConflictedQuestionnaire.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IConflictedQuestionnaireRepository : IRepository<ConflictedQuestionnaire>
    {
        ConflictedQuestionnaire Get(string id, string versionId);

        void Add(Questionnaire questionnaire);
    }
}
