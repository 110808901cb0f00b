/*
 * Drives a page where the user settles conflicts between a local questionnaire and a conflicting
 * copy, one question at a time. OnNavigatedTo reads both questionnaires and a list of conflicting
 * question ids from the navigation parameters. For each id it builds a MergeQuestionViewModel
 * holding view models of both versions, and PrepareTabular fills in column headers and rows for
 * tabular questions. The user picks a MergeAction for each pair through its ActionSelected
 * command. OnAcceptMerge refuses until every pair has an action, then writes the chosen values
 * into the local questionnaire, runs the questionnaire service merge on a background task, clears
 * the conflict flags and deletes the conflicting copy; Cancel asks for confirmation and leaves for
 * the listing.
 */
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using BRADAVEL.App.Services;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{

    /// <summary>
    /// State is set in OnNavigatedTo and read by OnAcceptMerge, so the merge command assumes the
    /// page was reached with all three navigation parameters.
    /// </summary>
    public class MergeQuestionnairePageViewModel : BasePageViewModel
    {
        private readonly IQuestionnaireRepository _questionnairesRepository;
        private readonly IConflictedQuestionnaireRepository _conflictedQuestionnaireRepository;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly TranslateExtension _translate;

        public ICommand AcceptMerge { get; private set; }
        public ICommand Cancel { get; private set; }

        
		private Questionnaire MyQuestionnaire { get; set; }
		private ConflictedQuestionnaire TheirQuestionnaire { get; set; }
        public IList<MergeQuestionViewModel> Conflicts { get; set; }

        /// <summary>
        /// Each text below is the English fallback handed to GetTranslation in the constructor,
        /// which overwrites the field with the result looked up by its key.
        /// </summary>
        private readonly string _warning = "Warning";
        private readonly string _ok = "Ok";
        private readonly string _cancel = "Cancel";
        private readonly string _cancelMergeMessage = "Are you sure you want to cancel the merge operation? All your changes will be lost";
        private readonly string _error = "Error";
        private readonly string _unresolvedConflictsPending = "Unresolved conflicts pending.";
        private readonly string _acceptMerge = "Accept merge? This cannot be undone.";
        private readonly string _mergeConcluded = "Merge concluded with success.";
        private readonly string _success = "Success";
        /// <summary>
        /// The {0} receives the assessment and location names joined by " - ".
        /// </summary>
        private readonly string _preparingWait = "Preparing questionnaire {0}, please wait";

		public MergeQuestionnairePageViewModel(IQuestionnaireRepository questionnairesRepository,
            INavigationService navigationService, IPageDialogService dialogService,
            IConflictedQuestionnaireRepository conflictedQuestionnaireRepository)
        {
            _questionnairesRepository = questionnairesRepository;
            _conflictedQuestionnaireRepository = conflictedQuestionnaireRepository;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _translate = new TranslateExtension();

            _ok = _translate.GetTranslation("OK", _ok);
            _cancel = _translate.GetTranslation("Cancel", _cancel);
            _warning = _translate.GetTranslation("Warning", _warning);
            _success = _translate.GetTranslation("Success", _success);
            _cancelMergeMessage = _translate.GetTranslation("CancelMergeMessage", _cancelMergeMessage);
            _error = _translate.GetTranslation("Error", _error);
            _unresolvedConflictsPending = _translate.GetTranslation("UnresolvedConflictsPendingMessage", _unresolvedConflictsPending);
            _acceptMerge = _translate.GetTranslation("AcceptMergeMessage", _acceptMerge);
            _mergeConcluded = _translate.GetTranslation("MergeConcludedMessage", _mergeConcluded);
            _preparingWait = _translate.GetTranslation("PreparingThisQuestionnaireMessage", _preparingWait);
            
            AcceptMerge = new Command(OnAcceptMerge);

            // The leading slash makes Prism navigate absolutely and replace the navigation stack.
            // Declining the alert keeps the user on the page, and nothing is written in either
            // case.
            Cancel = new Command(async () =>
            {
                if(await dialogService.DisplayAlertAsync(_warning, _cancelMergeMessage, _ok, _cancel))
                    await navigationService.NavigateAsync("/MainPage/NavigationPage/QuestionnairesCardListing");
            });
            
            // An observable collection, so that pairs added in OnNavigatedTo appear in the bound
            // list.
            Conflicts = new System.Collections.ObjectModel.ObservableCollection<MergeQuestionViewModel>();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The parameters must hold these exact types, otherwise the casts throw. "conflicts"
            // is a list of question ids.
            MyQuestionnaire = (Questionnaire)parameters["myquestionnaire"];
            TheirQuestionnaire = (ConflictedQuestionnaire)parameters["theirquestionnaire"];
            var conflicts = (List<string>)parameters["conflicts"];

            PageTitle = string.Format(_translate.GetTranslation("MergePageTitle", "Solve conflicts for questionnaire {0}"),
                MyQuestionnaire.AssessmentName + " - " + MyQuestionnaire.LocationName);

            var myQtnVars = MyQuestionnaire.GetGlobalVariables();
            var theirQtnVars = MyQuestionnaire.GetGlobalVariables();

            
            // Each id is searched across all sections of both questionnaires and must exist in
            // both, because oldQstn and parent are dereferenced without checks. The parent is the
            // first section of MyQuestionnaire that holds a question with the same id and version.
            foreach (var c in conflicts)
			{
				var oldQstn = MyQuestionnaire.Sections.SelectMany(s => s.Questions).FirstOrDefault(q => q.Id == c);
				var newQstn = TheirQuestionnaire.Sections.SelectMany(s => s.Questions).FirstOrDefault(q => q.Id == c);
				var parent = MyQuestionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => q.Id == oldQstn.Id && q.VersionId == oldQstn.VersionId));
				// Both view models get MyQuestionnaire's ids and the same parent section. This
				// lets OnAcceptMerge locate either side using MyQuestion's section and question
				// ids.
				var myQuestionVm = new QuestionViewModel(
                    oldQstn,
                    MyQuestionnaire.Id, MyQuestionnaire.VersionId,
                    parent.Id, parent.VersionId, parent.RepeatableSectionChildId, oldQstn.ApplicabilityFormula,
                    value: oldQstn.Value,
                    navigationService: _navigationService,
                    calculatedValue: oldQstn.CalculatedValue,
                    calculatorParams: oldQstn.CalculatorParameters,
                    isNotMerge: false);

                myQuestionVm.Label = Helpers.Utils.ReplaceGlobalVariableNames(myQuestionVm.Label, myQtnVars);

				var newQuestionVm = new QuestionViewModel(newQstn,
                    MyQuestionnaire.Id, MyQuestionnaire.VersionId,
                    parent.Id, parent.VersionId, parent.RepeatableSectionChildId, newQstn.ApplicabilityFormula,
                    value: newQstn.Value,
                    navigationService: _navigationService,
                    calculatedValue: newQstn.CalculatedValue,
                    calculatorParams: newQstn.CalculatorParameters,
                    isNotMerge: false);

                newQuestionVm.Label = Helpers.Utils.ReplaceGlobalVariableNames(newQuestionVm.Label, theirQtnVars);

                Conflicts.Add(new MergeQuestionViewModel(myQuestionVm, newQuestionVm));
                // Only my question's cell type decides whether the pair is tabular. Both sides
                // take their column layout from MyQuestionnaire's section.
                if (myQuestionVm.CellType == QuestionAnswerType.Tabular)
                {
                    PrepareTabular(MyQuestionnaire, myQuestionVm);
                    PrepareTabular(MyQuestionnaire, newQuestionVm);
                }
            }
        }

        /// <summary>
        /// It is async void because it is the Command handler, so exceptions after an await are not
        /// returned to any caller.
        /// </summary>
        private async void OnAcceptMerge()
        {
            // Nothing is written until every pair has an action.
            if (Conflicts.Any(c => !c.MergeAction.HasValue))
            {
                await _dialogService.DisplayAlertAsync(_error, _unresolvedConflictsPending, _ok);
                return;
            }

            if (await _dialogService.DisplayAlertAsync(_warning, _acceptMerge, _ok, _cancel))
            {
                // Pairs resolved as TakeMine are skipped, since the local questionnaire already
                // holds those values.
                foreach (var conflict in Conflicts.Where(c => c.MergeAction != MergeOptions.TakeMine))
                {
                    // Both questions are found by MyQuestion's section id and version and its
                    // question id and version. If no section matches, accessing Questions throws.
                    var myQstn = MyQuestionnaire.Sections.FirstOrDefault(s => s.Id ==
                        conflict.MyQuestion.SectionId && s.VersionId ==
                        conflict.MyQuestion.SectionVersionId).Questions.FirstOrDefault(q => q.Id == conflict.MyQuestion.Id && q.VersionId == conflict.MyQuestion.VersionId);
                    var thQstn = TheirQuestionnaire.Sections.FirstOrDefault(s => s.Id ==
                        conflict.MyQuestion.SectionId && s.VersionId ==
                        conflict.MyQuestion.SectionVersionId).Questions.FirstOrDefault(q => q.Id == conflict.MyQuestion.Id && q.VersionId == conflict.MyQuestion.VersionId);

                    if (conflict.MergeAction == MergeOptions.TakeTheirs)
                    {
                        //Should be the same for all non free text/multiple question types
                        myQstn.Realm.Write(() =>
                        {
                            myQstn.Value = thQstn.Value;
                            myQstn.CalculatedValue = thQstn.CalculatedValue;
                            myQstn.CalculatorParameters = thQstn.CalculatorParameters;
                            myQstn.IsFlagged = thQstn.IsFlagged;

                            // The comment is copied into a new QuestionComment with its own Guid
                            // id rather than reusing their object. When they have no comment text,
                            // the local comment is removed.
                            if (thQstn.Comment?.Text != null)
                            {
                                myQstn.Comment = new QuestionComment();
                                myQstn.Comment.Id = Guid.NewGuid().ToString();
                                myQstn.Comment.Text = thQstn.Comment.Text;
                                myQstn.Comment.Date = thQstn.Comment.Date;
                            }
                            else
                            {
                                myQstn.Comment = null;
                            }
                        });
                    }
                    else
                    {
                        //Free text, we add to existing text
                        myQstn.Realm.Write(() =>
                        {
                            // Any action other than TakeMine or TakeTheirs appends their text on a
                            // new line, so "a" and "b" become "a\nb".
                            myQstn.Value = myQstn.Value + "\n" + thQstn.Value;
                        });
                    }
                }

                IsBusy = true;
                BusyMessage = string.Format(_preparingWait, MyQuestionnaire.AssessmentName + " - " + MyQuestionnaire.LocationName);

                // Only the id is captured. The background task then reloads both questionnaires
                // through new repository instances instead of using the Realm objects held here,
                // which are tied to the thread that loaded them.
                var replacementId = MyQuestionnaire.Id;
                await Task.Run(() =>
                {
                    var s = GetNewInstanceOf<IQuestionnairesService>();
                    var r = GetNewInstanceOf<IQuestionnaireRepository>();
                    var t = GetNewInstanceOf<IConflictedQuestionnaireRepository>();
                    Questionnaire mine = r.Get(replacementId);
                    ConflictedQuestionnaire theirs = t.Get(replacementId);

                    #region actual merge

                    // The order is fixed: conflicts are handled on the sections first, repeated
                    // sections are merged next, and then the questionnaire is prepared.
                    s.TakeAndIgnoreConflicts(mine.Sections, theirs.Sections);
                    s.MergeRepeatedSections(mine.Sections, theirs.Sections);

                    #endregion

                    s.PrepareQuestionnaire(mine);
                });


                // This runs after the background task has finished, and clears both flags in one
                // write.
                MyQuestionnaire.Realm.Write(() =>
                {
                    MyQuestionnaire.HasUnsolvedConflicts = MyQuestionnaire.MustBeMergedManually = false;
                });
                // The conflicting copy is deleted only after the background merge has read it by
                // the same id.
                _conflictedQuestionnaireRepository.Delete(TheirQuestionnaire);

                await _dialogService.DisplayAlertAsync(_success, _mergeConcluded, _ok);
                await _navigationService.NavigateAsync("/MainPage/NavigationPage/QuestionnairesCardListing");
                // IsBusy is cleared only after the success alert and the navigation have
                // completed.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Columns are the child questions whose ParentId equals the table question's id, ordered
        /// by Order. The stored value is read as JSON, a list of rows where each row is a list of
        /// cell strings.
        /// </summary>
        private void PrepareTabular(Questionnaire questionnaire, QuestionViewModel question)
        {
            // If no section holds a question with this id, accessing Questions throws.
            var currentQuestionSection = questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(sq => sq.Id == question.Id));
            // Titles are de-duplicated, so two columns with the same title give one header, while
            // cols below keeps every child.
            var columns = currentQuestionSection.Questions
            .Where(p => p.ParentId == question.Id)
            .OrderBy(p => p.Order)
            .Select(p => p.Title)
            .Distinct().ToList();

            question.ColumnHeaders = columns;

            List<List<string>> currentMatrixValue;

            // A blank value, or one that fails to parse, yields an empty table.
            if (string.IsNullOrWhiteSpace(question.Value?.ToString()))
            {
                currentMatrixValue = new List<List<string>>();
            }
            else
            {
                try
                {
                    currentMatrixValue = JsonConvert.DeserializeObject<List<List<string>>>(question.Value?.ToString());
                }
                catch
                {
                    currentMatrixValue = new List<List<string>>();
                }
            }

            if (currentMatrixValue.Any())
            {
                // Cell values are converted only when at least one cell is non-blank.
                if (currentMatrixValue.SelectMany(r => r).Any(c => !string.IsNullOrWhiteSpace(c)))
                {
                    List<Question> cols = currentQuestionSection.Questions
                        .Where(sq => sq.ParentId == question.Id)
                        .OrderBy(sq => sq.Order).ToList();

                    // AnswerType is stored as the enum's numeric value rendered as a string, which
                    // is why both sides are compared as strings.
                    if (cols.Any(sq => sq.AnswerType == ((int)QuestionAnswerType.Multiselect).ToString() || sq.AnswerType == ((int)QuestionAnswerType.Select).ToString()) && currentMatrixValue.Any() && currentMatrixValue[0].Any())
                    {
                        foreach (var row in currentMatrixValue)
                        {
                            // Cells are matched to columns by position, so each row needs at least
                            // cols.Count cells or indexing throws.
                            for (int col = 0; col < cols.Count; col++)
                            {
                                if (!string.IsNullOrWhiteSpace(row[col]) && ((int)QuestionAnswerType.Multiselect).ToString() == cols[col].AnswerType)
                                {
                                    var colOpts = cols[col];
                                    // A Multiselect cell "red|blue", where the options have Value
                                    // "red" Key "r" and Value "blue" Key "b", becomes "r;b" in
                                    // option order. Pieces that match no option are dropped.
                                    var selVals = string.Join(";", colOpts.Options.Where(o=>row[col].Split('|').Contains(o.Value)).Select(o=>o.Key));
                                    row[col] = selVals;
                                    continue;
                                }

                                if (!string.IsNullOrWhiteSpace(row[col]) && ((int)QuestionAnswerType.Select).ToString() == cols[col].AnswerType)
                                {
                                    var opts = cols[col].Options;
                                    // A Select cell whose value matches no option becomes null.
                                    var colValKey = opts.FirstOrDefault(o => o.Value == row[col])?.Key;
                                    row[col] = colValKey;
                                }
                            }
                        }
                    }
                }
            }

            // No columns are hidden in the merge view.
            question.InvisibleColumnsIndexes = new List<int>();
            question.Rows = currentMatrixValue;
        }
    }

    /// <summary>
    /// Pairs my QuestionViewModel and theirs for one conflicting question. Id, VersionId and the
    /// label come from MyQuestion.
    /// </summary>
    public class MergeQuestionViewModel : Prism.Mvvm.BindableBase
    {
        public string Id => MyQuestion.Id;
        public string VersionId => MyQuestion.VersionId;
        public string OrderAndLabel => MyQuestion.OrderAndLabel;
        /// <summary>
        /// True only for Multiline and Text cells, the types whose values OnAcceptMerge's appending
        /// branch joins as text.
        /// </summary>
        public bool AllowMerge => MyQuestion.CellType == QuestionAnswerType.Multiline || MyQuestion.CellType == QuestionAnswerType.Text;
        /// <summary>
        /// Stays null until ActionSelected runs, and OnAcceptMerge rejects the merge while any pair
        /// is null.
        /// </summary>
        public MergeOptions? MergeAction { get; set; }
        public QuestionViewModel MyQuestion { get; set; }
        public QuestionViewModel TheirQuestion { get; set; }
        /// <summary>
        /// Single-item collections that let each side be bound to a list view.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<QuestionViewModel> MyQuestionList { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<QuestionViewModel> TheirQuestionList { get; set; }

        public ICommand ActionSelected { get; private set; }
        public MergeQuestionViewModel(QuestionViewModel oldQuestion, QuestionViewModel newQuestion)
        {
            MyQuestion = oldQuestion;
            TheirQuestion = newQuestion;
            MyQuestionList = new System.Collections.ObjectModel.ObservableCollection<QuestionViewModel>() { MyQuestion };
            TheirQuestionList = new System.Collections.ObjectModel.ObservableCollection<QuestionViewModel>() { TheirQuestion };

            ActionSelected = new Command<MergeOptions>((a) => MergeAction = a);
        }
    }
}
