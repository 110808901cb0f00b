/*
 * Defines the section and row view models for a list of flagged questions grouped by section.
 * FlaggedSectionViewModel holds a question collection, a title and an expand state whose chevron
 * icon follows it. QuestionnaireQuestionFlaggedViewModel holds a question's title, answer and
 * comment, plus a last-row flag that notifies on change.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using BRADAVEL.App.Services;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    public class FlaggedSectionViewModel : BaseQuestionnaireComponentViewModel
    {
        private string _title;
        private bool _showQuestions;

        public FlaggedSectionViewModel()
        {
            Icon = FontAwesome.FAChevronRight;
            // The command navigates with this section's own inherited state rather than a page
            // view model's.
            GoToSection = new Command(() => NavigateTo("QuestionnairePage"));
        }

        public ICommand GoToSection { get; set; }

        public ObservableCollection<QuestionnaireQuestionFlaggedViewModel> Questions { get; set; }

        public string Code { get; set; }
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }
        public string Icon { get; set; }

        public bool ShowQuestions
        {
            get
            {
                return _showQuestions;
            }
            set
            {
                // Icon does not notify by itself, so its change is raised by hand on every set,
                // even an unchanged one.
                SetProperty(ref _showQuestions, value);
                if (value)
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

    public class QuestionnaireQuestionFlaggedViewModel : BindableBase
    {
        private bool _isNotLastQuestion;

        public string Title { get; set; }
        public string Answer { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Unlike the plain text properties, this flag notifies, so it can still be changed after
        /// the row is shown.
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
}
