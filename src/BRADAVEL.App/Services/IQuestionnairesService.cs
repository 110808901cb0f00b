/*
 * Declares the questionnaire lifecycle: listing available headers, downloading a version
 * (optionally with uploaded answers and an otherUser argument), removing by id and version,
 * finding new orphan questionnaires, and checking and performing uploads. It also covers preparing
 * a questionnaire synchronously or asynchronously. A second group combines two copies: section
 * lists are taken whole or merged, comments and resources merged, child sections renamed, and
 * conflicts checked. The service is IDisposable, so whoever holds it must dispose it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Services
{
    public interface IQuestionnairesService : IDisposable
    {
        /// <summary>
        /// The token here is a nullable CancellationToken that defaults to null, whereas
        /// PrepareQuestionnaireAsync uses a plain token defaulting to CancellationToken.None.
        /// </summary>
        Task<IList<QuestionnaireHeader>> ListAvailableQuestionnaires(CancellationToken? cancellationToken = default);
        Task<Questionnaire> DownloadQuestionnaire(string id, string versionId, bool getUploadedAnswers, string otherUser, CancellationToken? cancellationToken = default);
        bool RemoveQuestionnaire(string id, string versionId);
        IEnumerable<Questionnaire> GetNewOrphanQuestionnaires();
        Task<CheckUploadResponse> CheckUpload(string id);
        Task UploadQuestionnaire(string id, string versionId);
        void TakeAndIgnoreConflicts(IList<QuestionnaireSection> toTake, IList<QuestionnaireSection> other);
        void MergeRepeatedSections(IList<QuestionnaireSection> toTake, IList<QuestionnaireSection> other);
        void MergeCommentsAndResources(Questionnaire oldQ, Questionnaire incomingQuestionnaire);
        void RenameChildSection(IEnumerable<QuestionnaireSection> sections, QuestionnaireSection toIncrement);
        bool CheckForConflicts(Questionnaire incomingQuestionnaire);
        Task PrepareQuestionnaireAsync(Questionnaire questionnaire, CancellationToken cancellationToken = default);
        void PrepareQuestionnaire(Questionnaire questionnaire);

    }
}
