/*
 * Builds a read-only summary of the comments entered on one questionnaire, grouped by section. On
 * navigation the page view model loads the questionnaire whose id arrives as the "qid" parameter
 * and keeps only applicable questions with non-blank comment text. Each remaining section becomes
 * a CommentSectionViewModel holding QuestionnaireCommentViewModel rows, and each row gets a
 * formatted answer from GetQuestionAnswer. Sections and rows are sorted by their display order,
 * and the per-section and total counts go into translated labels. A toggle command makes the
 * sections behave as an accordion, where opening one closes the others.
 */
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    /// <summary>
    /// The page view model owns the Sections collection the view binds to; the constructor creates
    /// it empty and OnNavigatedTo fills it.
    /// </summary>
    public class QuestionnaireCommentsPageViewModel : BaseQuestionnaireComponentViewModel
    {
        public QuestionnaireCommentsPageViewModel(IQuestionnaireRepository questionnaireRepository, INavigationService navigationService)
        {
            _questionnaireRepo = questionnaireRepository;
            _navigationService = navigationService;

            // Navigation is handed to the tapped section's own NavigateTo, so it runs with the ids
            // copied onto that section rather than with this page view model's state.
            GoToSection = new Command<CommentSectionViewModel>(s => s.NavigateTo("QuestionnairePage"));
            Sections = new ObservableCollection<CommentSectionViewModel>();

            ToggleSections = new Command<CommentSectionViewModel>(this.OnToggleSections);
        }
        
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Only the questionnaire id is read here, so the lookup below matches on Id alone and
            // FirstOrDefault takes the first stored questionnaire with that id, whatever its
            // version.
            QuestionnaireId = parameters["qid"].ToString();

            PageTitle = new TranslateExtension().GetTranslation("Comments", "Comments");

            // This one translator serves both the per-section count labels inside the loop and the
            // overall count label after it.
            TranslateExtension translate = new TranslateExtension();

            Questionnaire questionnaire = _questionnaireRepo.Get().FirstOrDefault(q => q.Id == QuestionnaireId);

            // filter out sections without comment or disabled questions (not applicable to the supply chain element)
            // order sections by their display order properties
            questionnaire.Sections.Where(s => s.Questions.Any(q => q.IsApplicable == true && !string.IsNullOrWhiteSpace(q.Comment?.Text)))
                                    .OrderBy(s => s.DisplayOrder)
                                    .ForEach( s => {
                // Each section view model gets its own copy of the section, parent and
                // questionnaire ids and versions. Its Title joins code and title with a space, so
                // code "2.1" and title "Water" give "2.1 Water".
                CommentSectionViewModel sectionViewModel = new CommentSectionViewModel
                {
                    SectionId = s.Id,
                    SectionVersionId = s.VersionId,
                    ParentSectionId = s.ParentId,
                    ParentSectionVersionId = s.ParentVersionId,
                    QuestionnaireId = questionnaire.Id,
                    QuestionnaireVersionId = questionnaire.VersionId,
                    Code = s.Code,
                    Title = $"{s.Code} {s.Title}",
                    Questions = new ObservableCollection<QuestionnaireCommentViewModel>()
                };

                // The same applicability and comment test as the section filter is repeated, so
                // only commented questions become rows, sorted by Order within the section.
                s.Questions
                    .Where(q => q.IsApplicable == true && !string.IsNullOrWhiteSpace(q.Comment?.Text))
                    .OrderBy(q => q.Order)
                    .ForEach(q => {
                    // Every row starts as not-last, because a row's position is only known once
                    // all rows of the section have been added.
                    QuestionnaireCommentViewModel commentvm = new QuestionnaireCommentViewModel
                    {
                        Title = q.Code + " " + q.Title,
                        Comment = q.Comment.Text,
                        Answer = GetQuestionAnswer(q),
                        IsNotLastQuestion = true

                    };
                    
                    sectionViewModel.Questions.Add(commentvm);
                });

                // LastOrDefault cannot return null here: the section passed the same filter above,
                // so at least one row was added.
                sectionViewModel.Questions.LastOrDefault().IsNotLastQuestion = false;

                // With the fallback format, a section titled "2.1 Water" with 3 rows becomes "2.1
                // Water - 3 comment(s)".
                sectionViewModel.Title += " - " + string.Format(translate.GetTranslation("SectionCommentCountLabel", "{0} comment(s)"),sectionViewModel.Questions.Count.ToString());

                Sections.Add(sectionViewModel);
            });

            if (Sections.Any())
            {
                // The total is the sum of row counts over all sections, so sections with 3 and 2
                // rows give "There are 5 comments for this questionnaire".
                QuestionnaireCommentCountLabel = string.Format(translate.GetTranslation("QuestionnaireCommentCountLabel", "There are {0} comments for this questionnaire"),
                                                    Sections.Sum(s => s.Questions.Count()).ToString());
            }
            else
            {
                // Reached when no section had an applicable question with a comment, so Sections
                // stayed empty.
                QuestionnaireCommentCountLabel = translate.GetTranslation("QuestionnaireNoCommentsLabel", "There are yet no comments for this questionnaire");
            }
        }

        /// <summary>
        /// Tapping an open section closes it. Tapping a closed one opens it and closes every other
        /// section, so at most one stays expanded.
        /// </summary>
        private void OnToggleSections(CommentSectionViewModel section)
        {
            if (section.ShowQuestions)
            {
                section.ShowQuestions = false;
            }
            else
            {
                section.ShowQuestions = true;
                // Sections are matched by SectionId, not by reference, to decide which ones to
                // collapse.
                Sections.Where(s => s.SectionId != section.SectionId).ForEach(s => s.ShowQuestions = false);
            }
        }


        /// <summary>
        /// Turns a stored answer into display text. A non-blank value outside tabular sections is
        /// shown by answer type: selected option keys, Yes/No/N/A, a local date-time, or the raw
        /// text. Tabular questions, blank values and non-applicable questions get a translated
        /// placeholder instead.
        /// </summary>
        private string GetQuestionAnswer(Question question)
        {
            TranslateExtension translate = new TranslateExtension();
            string answer = "";
            // if question has value (checked question is from main questionnaire)
            if (question.Value != null && !string.IsNullOrWhiteSpace(question.Value) && !question.IsFromTabular)
            {
                // if not tabular section
                if (question.AnswerType != ((int)AnswerTypes.Table).ToString())
                {
                    // if multiple select
                    if (question.Options.Count > 0)
                    {
                        // Selected option values are stored pipe-separated. For Value "2|5" and
                        // options A="2", B="3", C="5", the result is "A,C", in the options' order
                        // rather than the stored order.
                        string[] checkedOpts = question.Value.Split('|');
                        answer = string.Join(",", question.Options.Where(o => checkedOpts.Contains(o.Value)).Select(o => o.Key));
                    }
                    else
                    {
                        // AnswerType is stored as a string, so it is compared against the enum's
                        // numeric value as text. A value other than "1", "0" or "-1" matches no
                        // case and leaves the answer empty.
                        if (question.AnswerType == ((int)AnswerTypes.YesNo).ToString() || question.AnswerType == ((int)AnswerTypes.YesNoNA).ToString())
                        {
                            switch (question.Value)
                            {
                                case "1":
                                    answer = translate.GetTranslation("Yes", "Yes");
                                    break;
                                case "0":
                                    answer = translate.GetTranslation("No", "No");
                                    break;
                                case "-1":
                                    answer = translate.GetTranslation("NotApplicable", "N/A");
                                    break;
                            }

                        }
                        // if date-time specified -> convert back to local time
                        else if (question.AnswerType == ((int)AnswerTypes.DateOptionalTime).ToString() || question.AnswerType == ((int)AnswerTypes.DateTime).ToString())
                        {
                            IFormatProvider culture = CultureInfo.InvariantCulture;
                            string format = "yyyyMMddTHHmmss";
                            DateTime date = DateTime.Now;
                            // The value is upper-cased so a lowercase "t" separator still fits the
                            // "yyyyMMddTHHmmss" pattern. It is read as UTC and shown in the
                            // device's local time, and a parse failure leaves the answer empty.
                            if (DateTime.TryParseExact(question.Value?.ToUpper(), format, culture, DateTimeStyles.AssumeUniversal, out date))
                            {
                                answer = date.ToLocalTime().ToString();
                            }
                        }
                        else // text
                        {
                            answer = question.Value;
                        }
                    }

                    // Every non-table answer returns here; a Table answer instead falls through to
                    // the placeholder block below.
                    return answer;
                }
                else
                {
                    answer = translate.GetTranslation("QuestionIsFromTabularViewSection", "View section to see the answers");
                }
            }

            // if question has no value or not applicable
            if (question.IsFromTabular || question.AnswerType == ((int)AnswerTypes.Table).ToString())
            {
                // Reached when the value is blank, the question comes from a tabular section, or
                // the answer type is Table. The tabular test comes first, so it wins over
                // applicability.
                answer = translate.GetTranslation("QuestionIsFromTabularViewSection", "View section to see the answers");
            }
            else if(!question.IsApplicable)
            {
                answer = translate.GetTranslation("NotApplicable", "N/A");
            }
            else
            {
                answer = translate.GetTranslation("NotAnswered", "Not answered");
            }

            return answer;
        }

        public ObservableCollection<CommentSectionViewModel> Sections { get; set; }

        public ICommand GoToSection { get; private set; }
        public ICommand ToggleSections { get; set; }


        private string _questionnaireCommentCountLabel;
        public string QuestionnaireCommentCountLabel
        {
            get
            {
                return _questionnaireCommentCountLabel;
            }
            set
            {
                SetProperty(ref _questionnaireCommentCountLabel, value);
            }
        }

       
    }

    /// <summary>
    /// One comment row. Title, Answer and Comment are set once at creation and do not notify.
    /// </summary>
    public class QuestionnaireCommentViewModel: BindableBase
    {
        private bool _isNotLastQuestion;

        public string Title { get; set; }
        public string Answer { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// This flag notifies on change because it is flipped to false after its row has already
        /// been added to the section's collection.
        /// </summary>
        public bool IsNotLastQuestion
        {
            get
            {
                return _isNotLastQuestion;
            }
            set
            {
                SetProperty(ref _isNotLastQuestion, value);
            }
        }
    }

    /// <summary>
    /// One collapsible section of the comment list. Its chevron icon follows ShowQuestions, and its
    /// own GoToSection command navigates to the questionnaire page.
    /// </summary>
    public class CommentSectionViewModel : BaseQuestionnaireComponentViewModel
    {
        private string _title;
        private bool _showQuestions;

        public CommentSectionViewModel()
        {
            Icon = FontAwesome.FAChevronRight;
            GoToSection = new Command(() => NavigateTo("QuestionnairePage"));
        }

        public ICommand GoToSection { get; set; }

        public ObservableCollection<QuestionnaireCommentViewModel> Questions {get;set;}

        public string Code {get;set;}
        public string Title { get {
                return _title;
            } set {
                SetProperty(ref _title, value);
            } }
        public string Icon { get; set; }

        /// <summary>
        /// Icon is a plain auto-property, so the setter raises its change by hand. That
        /// notification fires on every set, even when the value is unchanged.
        /// </summary>
        public bool ShowQuestions
        {
            get
            {
                return _showQuestions;
            }
            set
            {
                SetProperty(ref _showQuestions, value);
                if(value)
                {
                    Icon = FontAwesome.FAChevronDown;
                }
                else
                {
                    Icon = FontAwesome.FAChevronRight;
                }
                RaisePropertyChanged("Icon");
            }
        }

    }
}
