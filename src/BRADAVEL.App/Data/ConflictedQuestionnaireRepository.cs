/*
 * Keeps ConflictedQuestionnaire copies of questionnaires and finds them again by id together with
 * version.
 */
using BRADAVEL.App.Model;
using System.Linq;

namespace BRADAVEL.App.Data
{
    sealed class ConflictedQuestionnaireRepository : Repository<ConflictedQuestionnaire>, IConflictedQuestionnaireRepository
    {
        #region Constructor(s).
        public ConflictedQuestionnaireRepository(IUnitOfWork uow) : base(uow) { }
        #endregion
        #region Public methods.

        public ConflictedQuestionnaire Get(string id, string versionId)
        {
            return Get().FirstOrDefault(p => p.Id == id && p.VersionId == versionId);
        }

        /// <summary>
        /// Wraps the questionnaire in a new ConflictedQuestionnaire and stores it through the base
        /// transactional Add, where a failed write is rolled back without an exception reaching the
        /// caller.
        /// </summary>
        public void Add(Questionnaire questionnaire)
        {
            base.Add(new ConflictedQuestionnaire(questionnaire));
        }

        #endregion
    }
}
