/*
 * Builds the flags page for one questionnaire, listing only sections that contain applicable
 * flagged questions, each with those questions and a readable answer. On navigation, the "qid"
 * parameter selects the questionnaire from the repository. Its sections and questions are
 * filtered, ordered and wrapped in view models, and a summary count label is set. Expanding a
 * section through the toggle command collapses every other section. GetQuestionAnswer turns each
 * stored value into display text according to the question's options and answer type.
 */
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    public class QuestionnaireFlagsPageViewModel : BaseQuestionnaireComponentViewModel
    {
        public ObservableCollection<FlaggedSectionViewModel> Sections { get; set; }
        public ICommand GoToSection { get; private set; }
        public ICommand ToggleSections { get; set; }

        private string _questionnaireFlaggedCountLabel;
        public string QuestionnaireFlaggedCountLabel 
        {
            get => _questionnaireFlaggedCountLabel;
            set => SetProperty(ref _questionnaireFlaggedCountLabel, value);
        }

        public QuestionnaireFlagsPageViewModel(IQuestionnaireRepository questionnaireRepository, INavigationService navigationService)
        {
            _questionnaireRepo = questionnaireRepository;
            _navigationService = navigationService;

            // The tapped section is the command parameter and performs the navigation itself.
            GoToSection = new Command<FlaggedSectionViewModel>(s => s.NavigateTo("QuestionnairePage"));

            // Created once and then cleared and refilled on each navigation, so bindings keep the
            // same collection instance.
            Sections = new ObservableCollection<FlaggedSectionViewModel>();

            ToggleSections = new Command<FlaggedSectionViewModel>(OnToggleSections);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            QuestionnaireId = parameters["qid"].ToString();

            PageTitle = (new TranslateExtension()).GetTranslation("Flags", "Flags");

            var translate = new TranslateExtension();

            var questionnaire = _questionnaireRepo.Get().FirstOrDefault(q => q.Id == QuestionnaireId);

            // Clearing first stops a return visit to the page from appending duplicate sections.
            Sections.Clear();

            // A section qualifies only if at least one of its questions is both applicable and
            // flagged; sections are ordered by DisplayOrder.
            questionnaire.Sections.Where(s => s.Questions.Any(q => q.IsApplicable && q.IsFlagged)).OrderBy(s => s.DisplayOrder).ForEach(s =>
            {
                var vm = new FlaggedSectionViewModel
                {
                    SectionId = s.Id,
                    SectionVersionId = s.VersionId,
                    ParentSectionId = s.ParentId,
                    ParentSectionVersionId = s.ParentVersionId,
                    QuestionnaireId = questionnaire.Id,
                    QuestionnaireVersionId = questionnaire.VersionId,
                    Code = s.Code,
                    Title = s.Code + " " + s.Title,
                    Questions = new ObservableCollection<QuestionnaireQuestionFlaggedViewModel>()
                };

                // Uses the same filter as the section check and orders by Order; every row starts
                // marked as not last.
                s.Questions.Where(q => q.IsApplicable && q.IsFlagged).OrderBy(q => q.Order).ForEach(q =>
                {
                    var qvm = new QuestionnaireQuestionFlaggedViewModel()
                    {
                        Title = q.Code + " " + q.Title,
                        Answer = GetQuestionAnswer(q),
                        Comment = q.Comment?.Text,
                        IsNotLastQuestion = true
                    };

                    vm.Questions.Add(qvm);
                });

                // The section filter guarantees at least one question here, so LastOrDefault finds
                // a row and only the final row of each section is marked as last.
                vm.Questions.LastOrDefault().IsNotLastQuestion = false;

                // With the default text, a section "A1 Safety" holding two flagged questions
                // becomes "A1 Safety - 2 flagged question(s)".
                vm.Title += " - " + string.Format(translate.GetTranslation("SectionFlagCountLabel", "{0} flagged question(s)"), vm.Questions.Count);

                Sections.Add(vm);
            });

            if (Sections.Any())
            {
                // The total sums question counts across all sections, so sections with 2 and 3
                // flagged questions give 5.
                QuestionnaireFlaggedCountLabel =
                    string.Format(
                        translate.GetTranslation("QuestionnaireFlagCountLabel",
                            "There are {0} flagged question(s) for this questionnaire"), Sections.Sum(s => s.Questions.Count()));
            }
            else
            {
                QuestionnaireFlaggedCountLabel = translate.GetTranslation("QuestionnaireNoFlagsLabel",
                    "There are yet no flagged questions for this questionnaire");
            }
        }

        /// <summary>
        /// Collapsing affects only the given section; expanding also collapses all sections with a
        /// different SectionId.
        /// </summary>
        private void OnToggleSections(FlaggedSectionViewModel section)
        {
            if (section.ShowQuestions)
            {
                section.ShowQuestions = false;
                return;
            }

            section.ShowQuestions = true;

            Sections.Where(s => s.SectionId != section.SectionId).ForEach(s => { s.ShowQuestions = false; });
        }

        private string GetQuestionAnswer(Question question)
        {
            var translate = new TranslateExtension();

            string answer = "";

            // A real value is shown only when it is non-blank, does not come from a tabular
            // section, and the answer type is not Table; otherwise the else branch gives
            // placeholder text.
            if (question.Value != null && !string.IsNullOrWhiteSpace(question.Value) && !question.IsFromTabular
                && question.AnswerType != ((int)AnswerTypes.Table).ToString())
            {
                // Options take precedence over answer type. The value holds pipe-separated option
                // values that map to option keys joined by commas, so "2|5" with options Low=2 and
                // High=5 gives "Low,High". The output follows Options order, and values that match
                // no option are dropped.
                if (question.Options.Count > 0)
                {
                    var checkedOpts = question.Value.Split(new[] { '|' });

                    answer = string.Join(",", question.Options.Where(o => checkedOpts.Contains(o.Value)).Select(o => o.Key));
                }
                //bool
                else if (question.AnswerType == ((int)AnswerTypes.YesNo).ToString() || question.AnswerType == ((int)AnswerTypes.YesNoNA).ToString())
                {
                    // Any value other than "1", "0" or "-1" leaves the answer empty.
                    switch (question.Value)
                    {
                        case "1":
                            answer = translate.GetTranslation("Yes", "Yes");
                            break;

                        case "0":
                            answer = translate.GetTranslation("No", "No");
                            break;

                        //N/A
                        case "-1":
                            answer = translate.GetTranslation("NotApplicable", "N/A");
                            break;
                    }
                }
                //date time or date optional time
                else if (question.AnswerType == ((int)AnswerTypes.DateTime).ToString() ||
                         question.AnswerType == ((int)AnswerTypes.DateOptionalTime).ToString())
                {
                    var culture = System.Globalization.CultureInfo.InvariantCulture;

                    var dateTime = DateTime.Now;

                    // The value must match yyyyMMddTHHmmss exactly and is read as UTC; ToUpper
                    // lets a lowercase 't' separator parse. If parsing fails, the answer stays
                    // empty.
                    if (DateTime.TryParseExact(question.Value?.ToUpper(), "yyyyMMddTHHmmss", culture,
                      System.Globalization.DateTimeStyles.AssumeUniversal, out dateTime))
                    {
                        // The UTC time is converted to device local time and formatted with the
                        // current culture's default pattern.
                        answer = dateTime.ToLocalTime().ToString();
                    }
                }
                else
                {
                    answer = question.Value;
                }
            }
            else
            {
                // Tabular questions never show their answers here; the user is pointed to the
                // section instead.
                if (question.IsFromTabular || question.AnswerType == ((int)AnswerTypes.Table).ToString())
                {
                    answer = translate.GetTranslation("QuestionIsFromTabularViewSection",
                             "View section to see the answers");
                }
                else if (!question.IsApplicable)
                {
                    answer = translate.GetTranslation("NotApplicable", "N/A");
                }
                else
                {
                    answer = translate.GetTranslation("NotAnswered", "Not answered");
                }
            }

            return answer;
        }
    }
}
