/*
 * Looks up questionnaires by id plus version and picks the newest version that a stored
 * questionnaire uses.
 */
using BRADAVEL.App.Model;
using System.Linq;

namespace BRADAVEL.App.Data
{
    public sealed class QuestionnaireRepository : Repository<Questionnaire>, IQuestionnaireRepository
    {
        #region Constructor(s).
        public QuestionnaireRepository(IUnitOfWork uow) : base(uow) { }
        #endregion
        #region Public methods.

        public Questionnaire Get(string id, string versionId)
        {
            return Get().FirstOrDefault(p => p.Id == id && p.VersionId == versionId);
        }
        /// <summary>
        /// Joins each questionnaire's VersionId to the version records, sorts the pairs by Major
        /// then Minor descending and returns the first VersionId; questionnaires on 1.5 and 2.0
        /// yield the id of 2.0.
        /// </summary>
        public string GetHighestVersion(IVersionsRepository versionsRepo)
        {
            var questionnaireVersions = Get().Select(q => q.VersionId);
            var versions = versionsRepo.Get();
           
            string result = questionnaireVersions.Join(versions, v => v, vr => vr.VersionId, (v, vr) => new {v, vr})
                .OrderByDescending(a => a.vr.Major)
                .ThenByDescending(a => a.vr.Minor)
                .Select(a => a.v)
                .FirstOrDefault();
            // No questionnaire matched any version record, so fall back to the highest version
            // among all version records.
            if (result == null)
            {
                result = versions.OrderByDescending(v=> v.Major).ThenByDescending(v=> v.Minor).FirstOrDefault().VersionId;
            }

            return result;
        }
        #endregion
    }
}
