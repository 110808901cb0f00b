/*
 * Lists, downloads, uploads and removes questionnaires through a web API client, and reconciles a
 * stored questionnaire with an incoming copy of it. CheckForConflicts compares the answers of both
 * copies and sets conflict flags on the stored one. MergeCommentsAndResources,
 * TakeAndIgnoreConflicts and MergeRepeatedSections then move comments, attachments, flags, blank
 * answers and extra repeated sections from one side to the other. PrepareQuestionnaire recomputes
 * global variables, applicability, completion and requirement scores in a fixed order. Objects
 * that belong to a Realm are changed inside write transactions, while unmanaged objects are
 * changed directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using BRADAVEL.App.Model.Payload;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.Services
{
    /// <summary>
    /// Holds one API client for the whole life of the service, plus the injected repository used
    /// for local lookups.
    /// </summary>
    public class QuestionnairesService : IQuestionnairesService, IDisposable
    {
        /// <summary>
        /// Created in the constructor and owned by this service, so Dispose releases it.
        /// </summary>
        private readonly WebApiClient _apiClient;

        private readonly IQuestionnaireRepository _questionnaireRepository;

        public QuestionnairesService(IQuestionnaireRepository questionnairesRepository, IAuthentication authentication)
        {
            _apiClient = new WebApiClient(authentication);
            _questionnaireRepository = questionnairesRepository;
        }

        /// <summary>
        /// A null token becomes CancellationToken.None, so callers may pass null to mean "no
        /// cancellation".
        /// </summary>
        public Task<IList<QuestionnaireHeader>> ListAvailableQuestionnaires(CancellationToken? token)
        {
            return _apiClient.GetAsync<IList<QuestionnaireHeader>>("questionnaires", null, token: token ?? CancellationToken.None);
        }

        /// <summary>
        /// The id, the version and the answers switch all go into the URL path; the bool is written
        /// as "True" or "False". otherUserId is handed to the client as a named value, even when it
        /// is null.
        /// </summary>
        public Task<Questionnaire> DownloadQuestionnaire(string id, string versionId, bool getUploadedAnswers, string otherUserId, CancellationToken? token)
        {
            var valuesParameter = new Dictionary<string, object>
            {
                { "otherUserId", otherUserId }
            };

            return _apiClient.GetAsync<Questionnaire>($"questionnaires/{id}/{versionId}/{getUploadedAnswers}", valuesParameter, token: token ?? CancellationToken.None);
        }

        /// <summary>
        /// Returns false when the repository has no questionnaire with this id and version; true
        /// once the questionnaire has been removed and the change committed.
        /// </summary>
        public bool RemoveQuestionnaire(string id, string versionId)
        {
            // The repository copy is used only to reach its Realm; the object to delete is then
            // queried again from that Realm by id and version.
            var realm = _questionnaireRepository.Get(id, versionId)?.Realm;
            var questionnare = realm?.All<Questionnaire>().FirstOrDefault(p => (p.Id == id) && (p.VersionId == versionId));

            if (questionnare == null)
            {
                return false;
            }

            // Realm allows removal only inside a write transaction; the commit makes the removal
            // permanent.
            using (var transaction = realm.BeginWrite())
            {
                realm.Remove(questionnare);
                transaction.Commit();
            }

            return true;
        }

        /// <summary>
        /// The filter is lazy and runs each time the result is enumerated. The result is null when
        /// the repository returns null.
        /// </summary>
        public IEnumerable<Questionnaire> GetNewOrphanQuestionnaires()
        {
            var responses = _questionnaireRepository.Get();

            return responses?.Where(q => q.IsOrphan);
        }

        /// <summary>
        /// Returns false when no stored copy exists or when both copies give the same answer
        /// fingerprint; otherwise it marks the stored copy and returns true.
        /// </summary>
        public bool CheckForConflicts(Questionnaire incomingQuestionnaire)
        {
            var questionnaireRepository = DependencyService.Resolve<IQuestionnaireRepository>();
            var oldQ = questionnaireRepository.Get(incomingQuestionnaire.Id, incomingQuestionnaire.VersionId);

            if (oldQ == null)
            {
                return false;
            }

            var acumulateAnswersOld = new StringBuilder();

            // Fingerprint input: only non-repeatable, non-child sections that have questions,
            // sorted by section code, with tabular questions left out. Questions keep their stored
            // order inside each section, so reordered questions also count as a difference.
            var questionsOld = oldQ.Sections.Where(s => !s.IsRepeatable && s.RepeatableSectionChildId == null && (s.Questions?.Any() ?? false))
                                            .OrderBy(s => s.Code)
                                            .SelectMany(s => s.Questions.Where(q => !q.IsFromTabular));

            foreach (var question in questionsOld)
            {
                // Each question adds "code#value$". Answers "yes" to A1 and none to A2 give
                // "A1#yes$A2#$", because a null value adds nothing between the markers.
                acumulateAnswersOld.Append(question.Code);
                acumulateAnswersOld.Append("#");
                acumulateAnswersOld.Append(question.Value);
                acumulateAnswersOld.Append("$");
            }

            var acumulateAnswersIncoming = new StringBuilder();

            var questionsIncoming = incomingQuestionnaire.Sections.Where(s => !s.IsRepeatable && s.RepeatableSectionChildId == null && (s.Questions?.Any() ?? false))
                                                    .OrderBy(s => s.Code)
                                                    .SelectMany(s => s.Questions.Where(q => !q.IsFromTabular));


            foreach (var question in questionsIncoming)
            {
                acumulateAnswersIncoming.Append(question.Code);
                acumulateAnswersIncoming.Append("#");
                acumulateAnswersIncoming.Append(question.Value);
                acumulateAnswersIncoming.Append("$");
            }

            // Same string means no conflict, and nothing is written to the stored copy.
            if (acumulateAnswersOld.ToString() == acumulateAnswersIncoming.ToString())
            {
                return false;
            }

            // Any difference at all marks the stored copy as having unsolved conflicts, before the
            // search for hard clashes below.
            oldQ.Realm.Write(
                () =>
                {
                    oldQ.HasUnsolvedConflicts = true;
                });

            // Looks for a question whose stored and incoming answers are both non-blank and
            // differ. Stored "3" against incoming "4" needs manual merging. Stored blank against
            // incoming "4" leaves only the unsolved-conflicts flag.
            foreach (var q in incomingQuestionnaire.Sections.Where(st => !st.IsRepeatable && st.RepeatableSectionChildId == null).SelectMany(s => s.Questions.Where(qt => !(qt.Value == null))))
            {
                var oldAnswer = oldQ.Sections
                                    .Where(st => !st.IsRepeatable && (st.RepeatableSectionChildId == null))
                                    .SelectMany(s => s.Questions)
                                    .FirstOrDefault(qt => qt.Id == q.Id);
                if (!string.IsNullOrWhiteSpace(q.Value) &&
                    !string.IsNullOrWhiteSpace(oldAnswer.Value) &&
                    oldAnswer.Value != q.Value)
                {
                    oldQ.Realm.Write(
                        () =>
                        {
                            oldQ.MustBeMergedManually = true;
                        });
                    // One clash is enough to set the flag, so the search stops there.
                    break;
                }
            }

            // HasUnsolvedConflicts was set above, so this point always returns true. The return
            // value does not tell the two flags apart.
            return oldQ.MustBeMergedManually || oldQ.HasUnsolvedConflicts;
        }

        /// <summary>
        /// Copies comments, attachments and flags from the incoming copy into the stored one.
        /// Sections are paired by section id and child number, and only non-repeatable sections
        /// with questions on the stored side take part.
        /// </summary>
        public void MergeCommentsAndResources(Questionnaire oldQ, Questionnaire incomingQuestionnaire)
        {
            foreach (var s in oldQ.Sections.Where(s => !s.IsRepeatable && (s.RepeatableSectionChildId == null) && (s.Questions?.Any() ?? false)))
            {
                var ss = incomingQuestionnaire.Sections.Where(st => (st.Id == s.Id) && (st.RepeatableSectionChildNumber == s.RepeatableSectionChildNumber)).FirstOrDefault();

                if (ss == null)
                {
                    continue;
                }

                // Takes non-tabular questions that have comment text, plus any question with
                // attachments, tabular ones included. Flags are merged only for the questions
                // picked here.
                foreach (var q in ss.Questions.Where(q => (!q.IsFromTabular && (q.Comment?.Text != null)) || q.Resources.Any()))
                {
                    var oldAnswer = s.Questions.FirstOrDefault(q2 => (q2.Id == q.Id));

                    // With no stored comment, the incoming one is taken over under a fresh id.
                    // With a different text, the two texts are joined: "Leak" and "Fixed" give
                    // "Leak\r\nFixed", and the question date moves to now. With equal text,
                    // nothing changes.
                    if (q.Comment?.Text != null)
                    {
                        if (oldAnswer.Comment == null)
                        {
                            oldAnswer.Realm.Write(
                                () =>
                                {
                                    oldAnswer.Comment = q.Comment;
                                    oldAnswer.Comment.Id = Guid.NewGuid().ToString();
                                });
                        }
                        else if (oldAnswer.Comment.Text != q.Comment.Text)
                        {
                            oldAnswer.Realm.Write(
                                () =>
                                {
                                    oldAnswer.Comment.Text += "\r\n";
                                    oldAnswer.Comment.Text += q.Comment.Text;
                                    oldAnswer.Date = DateTimeOffset.Now;
                                });
                        }
                    }

                    // Attachments count as duplicates when their Base64 content is equal. Each new
                    // one is copied into a fresh QuestionResource with its own id, in its own
                    // write transaction.
                    foreach (var r in q.Resources.Where(r => !oldAnswer.Resources.Any(oqr => (oqr.Base64file == r.Base64file))))
                    {
                        oldAnswer.Realm.Write(
                            () =>
                            {
                                var attachment = new QuestionResource
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    Author = r.Author,
                                    Base64file = r.Base64file,
                                    Date = r.Date,
                                    Filename = r.Filename,
                                    MimeType = r.MimeType,
                                    Path = r.Path,
                                    RepeatableSectionChildId = r.RepeatableSectionChildId
                                };
                                oldAnswer.Resources.Add(attachment);
                            });
                    }

                    // A flag is only ever raised here, never cleared.
                    if (q.IsFlagged && !oldAnswer.IsFlagged)
                    {
                        oldAnswer.Realm.Write(
                            () =>
                            {
                                oldAnswer.IsFlagged = true;
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Steps run in this order: global variables from the answers, default applicability,
        /// applicability formulas, completion of sections with questions, completion of parent and
        /// empty sections, then questionnaire completion with requirement scores, then global
        /// variables again. Each step runs in a Realm write only when the questionnaire is managed.
        /// </summary>
        public void PrepareQuestionnaire(Questionnaire questionnaire)
        {
            // The query is lazy and is evaluated at each loop over it, so it always reads the
            // current answers.
            var gvQuestions = questionnaire.Sections
                                            .Where(s => s.Questions?.Count > 0)
                                            .SelectMany(s => s.Questions)
                                            .Where(q => !string.IsNullOrWhiteSpace(q.GlobalVariable));

            if (questionnaire.IsManaged)
            {
                questionnaire.Realm.Write(
                    () =>
                    {
                        foreach (var question in gvQuestions)
                        {
                            questionnaire.SetGlobalVariable(question.GlobalVariable, question.Value);
                        }
                    });
            }
            else
            {
                foreach (var question in gvQuestions)
                {
                    questionnaire.SetGlobalVariable(question.GlobalVariable, question.Value);
                }
            }

            // Lazy as well; it is evaluated only in the section-completion step below, after
            // applicability has been computed.
            var listSectionsNotRepeatable = questionnaire.Sections
                                            .Where(s => s.Questions?.Count > 0 && !s.IsRepeatable).AsEnumerable();

            // A question with no applicability formula that is marked not applicable is reset to
            // applicable before the formulas run. A managed question gets its own write
            // transaction.
            questionnaire.Sections.SelectMany(s => s.Questions)
                                  .Where(q => string.IsNullOrWhiteSpace(q.ApplicabilityFormula) && (!q.IsApplicable))
                                  .ForEach(
                q =>
                {
                    if (q.IsManaged)
                    {
                        q.Realm.Write(
                            () =>
                            {
                                q.IsApplicable = true;
                            });
                    }
                    else
                    {
                        q.IsApplicable = true;
                    }
                });

            if (questionnaire.IsManaged)
            {
                questionnaire.Realm.Write(
                    () =>
                    {
                        Utils.CalculateQuestionApplicability(questionnaire);
                    });
            }
            else
            {
                Utils.CalculateQuestionApplicability(questionnaire);
            }

            if (questionnaire.IsManaged)
            {
                questionnaire.Realm.Write(
                    () =>
                    {
                        foreach (var section in listSectionsNotRepeatable)
                        {
                            Utils.CalculateSectionCompletionByQuestions(section, questionnaire);
                        }
                    });
            }
            else
            {
                foreach (var section in listSectionsNotRepeatable)
                {
                    Utils.CalculateSectionCompletionByQuestions(section, questionnaire);
                }
            }

            // Repeatable sections and sections without questions are computed from their children.
            // This runs after the pass above, so sections with questions already have their
            // completion set.
            foreach (var section in questionnaire.Sections.Where(s => s.IsRepeatable || (!s.IsRepeatable && (s.Questions.Count == 0))).AsEnumerable())
            {
                Utils.CalculateSectionCompletionByChildren(questionnaire, section);
            }

            // Questionnaire completion and requirement scores come after every section pass, and
            // share one transaction.
            if (questionnaire.IsManaged)
            {
                questionnaire.Realm.Write(
                    () =>
                    {
                        Utils.CalculateQuestionnaireCompletion(questionnaire);
                        Utils.UpdateRequirementScores(questionnaire);
                    });
            }
            else
            {
                Utils.CalculateQuestionnaireCompletion(questionnaire);
                Utils.UpdateRequirementScores(questionnaire);
            }

            gvQuestions = questionnaire.Sections
                                            .Where(s => s.Questions?.Count > 0)
                                            .SelectMany(s => s.Questions)
                                            .Where(q => !string.IsNullOrWhiteSpace(q.GlobalVariable));

            if (questionnaire.IsManaged)
            {
                questionnaire.Realm.Write(
                    () =>
                    {
                        foreach (var question in gvQuestions)
                        {
                            questionnaire.SetGlobalVariable(question.GlobalVariable, question.Value);
                        }
                    });
            }
            else
            {
                foreach (var question in gvQuestions)
                {
                    questionnaire.SetGlobalVariable(question.GlobalVariable, question.Value);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. A stored questionnaire belongs to the thread that read it,
        /// so the pool thread prepares its own copy, read again by id. The token only stops the
        /// work from starting; it is not checked inside.
        /// </summary>
        public Task PrepareQuestionnaireAsync(Questionnaire questionnaire, CancellationToken cancellationToken = default)
        {
            // Only a managed questionnaire is read again; its copy is looked up by id alone,
            // without the version. An unmanaged object is passed to the pool thread as it is.
            var id = questionnaire.IsManaged ? questionnaire.Id : null;
            return Task.Run(() => PrepareQuestionnaire(id == null ? questionnaire : DependencyService.Resolve<IQuestionnaireRepository>().Get(id)), cancellationToken);
        }

        /// <summary>
        /// The stored questionnaire is found by id alone, taking the first match whatever its
        /// version, and its CountryId goes into the path. Id "abc" and country 12 give
        /// "questionnaires/checkpreupload/abc/12".
        /// </summary>
        public Task<CheckUploadResponse> CheckUpload(string id)
        {
            var oq = _questionnaireRepository.Get().FirstOrDefault(qt => qt.Id == id);

            return _apiClient.GetAsync<CheckUploadResponse>("questionnaires/checkpreupload/" + id + "/" + oq.CountryId);
        }

        /// <summary>
        /// Builds a payload that holds no reference to Realm objects. Every section goes in,
        /// repeatable parents and children alike, with each question's answer, calculator fields
        /// and comment, followed by the requirement scores.
        /// </summary>
        private QuestionnairePayload ParseQuestionnaire(Questionnaire q)
        {
            var output = new QuestionnairePayload
            {
                Id = q.Id,
                VersionId = q.VersionId,
                Sections = new List<SectionPayload>(),
                StatusCode = q.StatusCode,
                GpsLocation = q.GpsLocation,
                ReachablePopulation = q.ReachablePopulation,
                CreationDate = q.CreationDate,
                Description = q.Description,
                IsOrphan = q.IsOrphan,
                AuthorName = q.AuthorName,
                LocationName = q.LocationName,
                CountryId = q.CountryId,
                SupplyChainGroupId = q.SupplyChainGroupId,
                SupplyChainLevelId = q.SupplyChainLevelId,
                CompletionPercentage = Convert.ToDecimal(q.CompletionPercentage)
            };

            // DateTimeOffset.Date keeps only the calendar date as a DateTime at midnight, so the
            // time and the offset are dropped. Date stays unset when there is no last-modified
            // value.
            if (q.LastModified.HasValue)
            {
                output.Date = q.LastModified.Value.Date;
            }

            foreach (var s in q.Sections)
            {
                var oSec = new SectionPayload
                {
                    Id = s.Id,
                    VersionId = s.VersionId,
                    IsSectionRepeatable = s.IsRepeatable,
                    RepeatableSectionChildId = s.RepeatableSectionChildId,
                    RepeatableSectionChildNumber = s.RepeatableSectionChildNumber,
                    CompletionPercentage = s.CompletionPercentage,
                    Questions = new List<QuestionPayload>()
                };

                foreach (var question in s.Questions)
                {
                    var oQ = new QuestionPayload
                    {
                        Id = question.Id,
                        VersionId = question.VersionId,
                        Value = question.Value,
                        Author = question.Author,
                        QuestionOrder = question.Order,
                        Date = question.Date,
                        IsApplicable = question.IsApplicable,
                        IsFlagged = question.IsFlagged,
                        CalculatorParameters = question.CalculatorParameters,
                        CalculatedValue = question.CalculatedValue,
                    };

                    // A question without a comment gets no comment payload at all, rather than an
                    // empty one.
                    if (question.Comment != null)
                    {
                        var oComment = new CommentPayload
                        {
                            Id = question.Comment.Id,
                            Text = question.Comment.Text,
                            Author = question.Comment.Author,
                            Date = question.Comment.Date
                        };

                        oQ.Comment = oComment;
                    }

                    oSec.Questions.Add(oQ);
                }

                output.Sections.Add(oSec);
            }

            output.Requirements = new List<RequirementPayload>();

            foreach (var r in q.Requirements)
            {
                var oReq = new RequirementPayload
                {
                    Id = r.Id,
                    VersionId = r.VersionId,
                    IsApplicable = r.IsApplicable,
                    Score = r.Score
                };

                output.Requirements.Add(oReq);
            }

            return output;
        }

        /// <summary>
        /// Reads the questionnaire by id and version, converts it, and POSTs it. The list the
        /// server sends back is not used, and errors from the client reach the caller.
        /// </summary>
        public async Task UploadQuestionnaire(string id, string versionId)
        {
            var q = _questionnaireRepository.Get(id, versionId);

            var qp = ParseQuestionnaire(q);

            await _apiClient.SendAsync<IList<Questionnaire>>("questionnaires", qp, method: HttpMethod.Post);
        }

        /// <summary>
        /// For each non-repeatable, non-child section in toTake, fills blank answers from the
        /// section in other with the same id and version, together with its calculator fields.
        /// Non-blank answers are never overwritten: toTake "3" against other "5" stays "3", while
        /// blank against "5" becomes "5".
        /// </summary>
        public void TakeAndIgnoreConflicts(IList<QuestionnaireSection> toTake, IList<QuestionnaireSection> other)
        {
            foreach (var s in toTake.Where(s => s.RepeatableSectionChildId == null && !s.IsRepeatable))
            {
                foreach (var q in s.Questions.Where(q => string.IsNullOrWhiteSpace(q.Value)))
                {
                    var question = other
                        .FirstOrDefault(st => st.RepeatableSectionChildId == null && !st.IsRepeatable && st.Id == s.Id && st.VersionId == s.VersionId)
                        .Questions.FirstOrDefault(qt => qt.Id == q.Id && qt.VersionId == q.VersionId);
                    if (!string.IsNullOrWhiteSpace(question.Value))
                    {
                        // A managed question gets one write transaction for each answer it fills.
                        if (q.IsManaged)
                        {
                            q.Realm.Write(
                                () =>
                                {
                                    q.Value = question.Value;
                                    q.CalculatedValue = question.CalculatedValue;
                                    q.CalculatorParameters = question.CalculatorParameters;
                                });
                        }
                        else
                        {
                            q.Value = question.Value;
                            q.CalculatedValue = question.CalculatedValue;
                            q.CalculatorParameters = question.CalculatorParameters;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each repeatable parent in toTake, gathers the non-repeatable sections of other with
        /// the same id and version. These are its children, and the ones toTake lacks are appended
        /// as new children.
        /// </summary>
        public void MergeRepeatedSections(IList<QuestionnaireSection> toTake, IList<QuestionnaireSection> other)
        {
            var sectionsToAdd = new List<QuestionnaireSection>();

            foreach (var s in toTake.Where(s => s.IsRepeatable))
            {
                var matching = other.Where(so => (!so.IsRepeatable && (so.Id == s.Id) && (so.VersionId == s.VersionId)));

                var alreadyInThere = toTake.Where(st => (!st.IsRepeatable && (st.Id == s.Id) && (st.VersionId == s.VersionId)));

                // When toTake has no such section yet, every match from other is queued.
                if (matching != null && !alreadyInThere.Any())
                {
                    sectionsToAdd.AddRange(matching);
                }
                else if (matching != null)
                {
                    // Otherwise only the surplus is queued, counted through SectionEquals. With
                    // three equal copies in other and one in toTake the surplus is 2, so the first
                    // two copies are queued and the third stops at alreadyAdded 2.
                    foreach (var so in matching)
                    {
                        var matchingSections = matching.Count(sot => so.SectionEquals(sot));
                        var alreadyInThereSections = alreadyInThere.Count(sot => so.SectionEquals(sot));
                        var alreadyAdded = sectionsToAdd.Count(sot => so.SectionEquals(sot));

                        if (matchingSections > alreadyInThereSections &&
                            alreadyAdded < matchingSections - alreadyInThereSections)
                        {
                            sectionsToAdd.Add(so);
                        }
                    }
                }
            }

            if (sectionsToAdd.Any())
            {
                // One write transaction, opened on the Realm of the first section, covers every
                // rename and append when any section in toTake is managed.
                if (toTake.Any(s => s.IsManaged))
                {
                    toTake.FirstOrDefault().Realm.Write(
                        () =>
                        {
                            foreach (var s in sectionsToAdd)
                            {
                                // Renaming before appending lets each rename see the children
                                // appended before it. With children 1 and 2 present, two added
                                // sections become 3 and then 4. The added objects are the ones
                                // from other, not copies.
                                RenameChildSection(toTake.Where(ts => (ts.Id == s.Id) && (ts.VersionId == s.VersionId)), s);
                                toTake.Add(s);
                            }
                        });
                }
                else
                {
                    foreach (var s in sectionsToAdd)
                    {
                        RenameChildSection(toTake.Where(ts => (ts.Id == s.Id) && (ts.VersionId == s.VersionId)), s);
                        toTake.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Numbers toIncrement after the highest existing child number of the same section. The
        /// title and code follow from that. Children 1 and 2 under a parent titled "Site" with code
        /// "4" give number 3, title "Site 3" and code "4.3"; with no child the number is 1. The
        /// repeatable parent must be among sections.
        /// </summary>
        public void RenameChildSection(IEnumerable<QuestionnaireSection> sections, QuestionnaireSection toIncrement)
        {
            var parent = sections.FirstOrDefault(s => (s.Id == toIncrement.Id) && s.VersionId == toIncrement.VersionId && s.IsRepeatable);

            // Max over nullable numbers returns null when no child matches, which the ?? 0 turns
            // into number 1.
            toIncrement.RepeatableSectionChildNumber = ((sections.Where(ts => (ts.Id == toIncrement.Id) && (ts.VersionId == toIncrement.VersionId) && (ts.RepeatableSectionChildId != null)).Max(x => x.RepeatableSectionChildNumber) ?? 0) + 1);
            toIncrement.Title = string.Format("{0} {1}", parent.Title, toIncrement.RepeatableSectionChildNumber);
            toIncrement.Code = string.Format("{0}.{1}", parent.Code, toIncrement.RepeatableSectionChildNumber);
        }

        /// <summary>
        /// Releases only the API client; the injected repository is left to its owner.
        /// </summary>
        public void Dispose()
        {
            _apiClient?.Dispose();
        }
    }
}
