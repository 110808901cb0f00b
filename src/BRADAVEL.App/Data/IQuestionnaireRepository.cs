/*
 * Questionnaire repository with lookup by id plus version id; GetHighestVersion takes the versions
 * repository as an argument, so callers must supply one.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IQuestionnaireRepository : IRepository<Questionnaire>
    {
        Questionnaire Get(string id, string versionId);
        
        string GetHighestVersion(IVersionsRepository versionsRepo);
    }
}
