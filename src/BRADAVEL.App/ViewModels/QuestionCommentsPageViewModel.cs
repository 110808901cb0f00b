/*
 * Edits the single note attached to one question. OnNavigatedTo reads the ids from the navigation
 * parameters, loads the questionnaire from the repository and locates the section and question. It
 * then builds the page title and copies any stored comment into Date and Text. Save writes Text
 * into the question's comment inside a Realm write transaction, sends a "HasComments" message and
 * navigates back. Cancel also navigates back, but first asks for confirmation when Text differs
 * from what was stored. Translated strings are looked up once in the constructor, with the field
 * values as fallbacks.
 */
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using System.Windows.Input;
using BRADAVEL.App.Data;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    public class QuestionCommentsPageViewModel : BaseQuestionnaireComponentViewModel
    {
        private readonly IPageDialogService _dialogService;
        private readonly TranslateExtension _translate;
        private string _ok = "Ok";
        private string _warning = "Warning";
        private string _error = "Error";
        private string _cancel = "Cancel";
        private string _alert = "Alert";
        private string _back = "Back";
        private string _commentEmptyMessage = "Comment text must be filled in.";
        private string _returnToQuestionnaireMessage = "Any unsaved work will be lost. Return to questionnaire?";
        private Model.Question question { get; set; }
        /// <summary>
        /// Holds the comment as stored on the question when the page opened, or null; OnCancel
        /// compares Text with it to detect unsaved edits.
        /// </summary>
        private Model.QuestionComment _commentModel;
        private DateTime? _date;
        private string _text;

        public QuestionCommentsPageViewModel(IQuestionnaireRepository repo, INavigationService navigationService, IPageDialogService dialogService)
        {
            this._questionnaireRepo = repo;
            this._navigationService = navigationService;
            _dialogService = dialogService;

            Cancel = new Command(OnCancel);
            Save = new Command(OnSave);

            _translate = new TranslateExtension();
            _alert = _translate.GetTranslation("Alert", _alert);
            _ok = _translate.GetTranslation("OK", _ok);
            _cancel = _translate.GetTranslation("Cancel", _cancel);
            _warning = _translate.GetTranslation("Warning", _warning);
            _error = _translate.GetTranslation("Error", _error);
            _back = _translate.GetTranslation("Back", _back);
            _commentEmptyMessage = _translate.GetTranslation("CommentIsEmptyMessage", _commentEmptyMessage);
            _returnToQuestionnaireMessage = _translate.GetTranslation("CommentsReturnToQuestionnaireMessage",
                _returnToQuestionnaireMessage);
        }

        public DateTime? Date
        {
            get => _date;
            set
            {
                SetProperty(ref _date, value);
                // Raises PropertyChanged for Date a second time, so bindings are notified on every
                // assignment even when SetProperty found the value unchanged.
                RaisePropertyChanged();
            }
        }

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public ICommand Cancel { get; }
        public ICommand Save { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Returning to this page keeps the state loaded on the first visit, including any text
            // not yet saved.
            if (parameters.GetNavigationMode() == NavigationMode.Back) return;

            // All six ids, "rscId" and "qtnnbr" are expected in the parameters.
            QuestionnaireId = parameters["qid"].ToString();
            QuestionnaireVersionId = parameters["qvid"].ToString();
            SectionId = parameters["sid"].ToString();
            SectionVersionId = parameters["svid"].ToString();
            QuestionId = parameters["qtnid"].ToString();
            QuestionVersionId = parameters["qtnvid"].ToString();
            var questionNbr = parameters["qtnnbr"].ToString();
            // A blank id selects the section whose RepeatableSectionChildId is null, as on the
            // question's resources page.
            RepeatableSectionChildId = (string)parameters["rscId"];
            var questionnaire = _questionnaireRepo.Get(QuestionnaireId);
            var section = questionnaire.Sections
                .FirstOrDefault(s => s.Id.Equals(SectionId) && s.VersionId.Equals(SectionVersionId)
                                     && ((string.IsNullOrWhiteSpace(RepeatableSectionChildId) && s.RepeatableSectionChildId == null)
                                         || s.RepeatableSectionChildId == RepeatableSectionChildId));
            // Single throws unless exactly one question in the section matches both ids.
            question = section.Questions.Single(q => q.Id == QuestionId && q.VersionId == QuestionVersionId);
            
            // With the default format, section "Water", number "3" and question "Source" give "Add
            // note: Water 3. Source".
            PageTitle = string.Format(
                _translate.GetTranslation("QuestionCommentsPageTitle", "Add note: {0} {1}"),
                section.Title, questionNbr + ". " + question.Title
            );

            _commentModel = question.Comment;

            if (_commentModel != null)
            {
                Date = _commentModel.Date.DateTime;
                Text = _commentModel.Text;
            }
        }

        private async void OnCancel()
        {
            // A prompt is needed when there is no stored comment and Text is not blank, or when
            // Text differs from the stored text; Date is not compared. Example: with stored "abc",
            // Text "abc" goes back at once, while Text "abd" prompts.
            var confirmCancel = !string.IsNullOrWhiteSpace(Text) && _commentModel == null ||
                                _commentModel != null && _commentModel.Text != Text;
            if (confirmCancel)
                confirmCancel = !await _dialogService.DisplayAlertAsync(_alert,_returnToQuestionnaireMessage,_ok,_cancel);

            if (confirmCancel) return;
            GoBack();
        }

        private void OnSave()
        {
            question.Realm.Write(() =>
            {
                // A missing comment is created with a fresh GUID as its Id. An existing one is
                // updated in place, so its Id survives later saves.
                if (question.Comment == null) question.Comment = new Model.QuestionComment() {Id = Guid.NewGuid().ToString()};
                question.Comment.Text = Text;
                // Date becomes the moment of saving, so the page shows the last save time when
                // reopened.
                question.Comment.Date = DateTimeOffset.Now;
            });
            // The question itself is the message sender, which lets subscribers tell which
            // question now has a note.
            MessagingCenter.Send(question, "HasComments");
            GoBack();
        }

        protected override async void GoBack()
        {
            await _navigationService.GoBackAsync();
        }
    }
}
