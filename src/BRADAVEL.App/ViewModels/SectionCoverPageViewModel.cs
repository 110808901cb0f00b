/*
 * Drives a cover page that lists the sections under one questionnaire section, reading everything
 * from the questionnaire repository using ids passed in on navigation. For a repeatable parent the
 * list holds its numbered copies, and the user can add or remove copies. For any other parent the
 * list holds the sections whose parent ids match it. Adding a copy clones the parent's questions
 * into a new stored section on a background task, then updates the list and sends
 * "UpdateSectionList" on the main thread. Removing a copy renumbers the later copies, both on
 * screen and in storage, and recomputes completion.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    /// <summary>
    /// The navigation service, repository and the questionnaire, section and parent ids
    /// (QuestionnaireId, ParentSectionId and so on) are inherited members, shared by every method
    /// here.
    /// </summary>
    public class SectionCoverPageViewModel : BaseQuestionnaireComponentViewModel
    {
        /// <summary>
        /// English defaults for the remove confirmation. The constructor replaces each one with its
        /// translation and uses this text as the fallback.
        /// </summary>
        private readonly string _removeMessage = "Remove section?";
        private readonly string _yes = "Yes";
        private readonly string _no = "No";
        private readonly TranslateExtension _translate;
        private readonly IPageDialogService _dialogService;
        private string _title;
        private bool _showTrashButton;
        private bool _showAddButton;
        private string _guidance;
        
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        public bool ShowTrashButton
        {
            get => _showTrashButton;
            set => SetProperty(ref _showTrashButton, value);
        }

        public bool ShowAddButton
        {
            get => _showAddButton;
            set => SetProperty(ref _showAddButton, value);
        }

        /// <summary>
        /// The info button shows exactly when the trash button is hidden, which means for
        /// non-repeatable parent sections.
        /// </summary>
        public bool ShowInfoButton => !ShowTrashButton;

        public string Guidance
        {
            get => _guidance;
            set => SetProperty(ref _guidance, value);
        }

        /// <summary>
        /// One row per copy, ordered by copy number, for a repeatable parent. Otherwise one row per
        /// child section, in display order.
        /// </summary>
        public ObservableCollection<SectionViewModel> Sections { get; set; }
        public ICommand GotoQuestionnaireCommand { get; set; }
        public ICommand ReturnToSectionList { get; set; }
        public ICommand AddSection { get; set; }
        public ICommand RemoveSection { get; set; }
        
        public SectionCoverPageViewModel(INavigationService navigationService,
                                         IQuestionnaireRepository questionnaireRepo,
                                         IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            _questionnaireRepo = questionnaireRepo;
            _dialogService = dialogService;
            Sections = new ObservableCollection<SectionViewModel>();
            GotoQuestionnaireCommand = new Command<SectionViewModel>(vm => GotoQuestionnaire(vm));
            AddSection = new Command(OnAddSection);
            ReturnToSectionList = new Command(GoBack);
            RemoveSection = new Command<SectionViewModel>(OnRemoveSection);
            _translate = new TranslateExtension();
            // Translations are looked up once here, falling back to the defaults set on the
            // fields.
            _removeMessage = _translate.GetTranslation("RemoveSectionMessage", _removeMessage, false);
            _yes = _translate.GetTranslation("Yes", _yes, false);
            _no = _translate.GetTranslation("No", _no, false);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {            
            // When coming back from another page, the existing rows and ids are kept. Only each
            // row's applicability and completion are refreshed, from a freshly loaded
            // questionnaire.
            if (parameters.GetNavigationMode() == Prism.Navigation.NavigationMode.Back)
            {
                var questionnaire = _questionnaireRepo.Get(QuestionnaireId, QuestionnaireVersionId);
                foreach (var st in Sections)
                {
                    // Copies of one repeatable section share id and version, so the copy id is
                    // needed to match each row to its own stored record.
                    var section = questionnaire.Sections.FirstOrDefault(sc => sc.RepeatableSectionChildId == st.RepeatableSectionChildId && sc.Id == st.Id && sc.VersionId == st.VersionId);
                    st.IsApplicable = Utils.CheckSectionApplicability(questionnaire, section);
                    st.CompletionPercentage = section.CompletionPercentage;
                }
                return;
            }
            // On forward navigation the six ids are read from the parameters under these keys.
            // They are kept in the inherited properties that the add, remove and open handlers use
            // later.
            QuestionnaireId = parameters["qid"].ToString();
            QuestionnaireVersionId = parameters["qvid"].ToString();
            SectionId = parameters["sid"].ToString();
            SectionVersionId = parameters["svid"].ToString();
            ParentSectionId = parameters["psid"].ToString();
            ParentSectionVersionId = parameters["psvid"].ToString();
            var qst = _questionnaireRepo.Get(QuestionnaireId, QuestionnaireVersionId);
            // The parent is the base record, the one without a copy id. Copies always carry one.
            var mainSection = qst.Sections.FirstOrDefault(s => s.Id == ParentSectionId && s.VersionId == ParentSectionVersionId && s.RepeatableSectionChildId == null);
            Title = mainSection.Code + " " + mainSection.Title;
            ShowTrashButton = mainSection.IsRepeatable;
            Guidance = mainSection.Guidance;
            Sections.Clear();
            // At most one of the two loops adds rows. This one runs only for a repeatable parent
            // and collects the non-repeatable records that share its id and version, which is how
            // OnAddSection stores copies.
            foreach (var st in qst.Sections
                                  .Where(st => mainSection.IsRepeatable && !st.IsRepeatable && st.Id == mainSection.Id && st.VersionId == mainSection.VersionId)
                                  .OrderBy(st => st.RepeatableSectionChildNumber))
            {
                Sections.Add(new SectionViewModel(st) {IsApplicable = Utils.CheckSectionApplicability(qst, st)});
            }

            // This one runs only for a non-repeatable parent and collects its direct children by
            // parent id and version.
            foreach (var st in qst.Sections
                          .Where(st => !mainSection.IsRepeatable && st.ParentId == mainSection.Id && st.ParentVersionId == mainSection.VersionId)
                          .OrderBy(st => st.DisplayOrder))
            {
                Sections.Add(new SectionViewModel(st) {IsApplicable = Utils.CheckSectionApplicability(qst, st)});
            }

            // For non-repeatable parents ShowAddButton is not touched, so it keeps its current
            // value (false on a new instance).
            if (mainSection.IsRepeatable)
            {
                ShowAddButton = Utils.CheckRepeatableSectionApplicability(QuestionnaireId, QuestionnaireVersionId, qst, mainSection);
            }

            // A mandatory repeatable section with no copies gets its first copy created right
            // away.
            if (mainSection.IsRepeatable && mainSection.IsRepeatableMandatory && Sections.Count == 0)
                OnAddSection();
        }
        
        private void GotoQuestionnaire(SectionViewModel vm)
        {
            // The chosen row's ids go into the shared properties before navigating. The copy id is
            // null for sections that are not copies.
            SectionId = vm.Id;
            SectionVersionId = vm.VersionId;
            RepeatableSectionChildId = vm.RepeatableSectionChildId;
            this.NavigateTo("QuestionnairePage");
        }

        /// <summary>
        /// This is async void, so callers do not wait for it. IsBusy covers the background work.
        /// </summary>
        private async void OnAddSection()
        {
            IsBusy = true;
            await Task.Run(() =>
                           {
                               // The new number is one more than the rows shown. For example, with
                               // copies 1 and 2 listed, the new copy gets number 3, code "<parent
                               // code>.3" and title "<parent title> 3". This relies on numbers
                               // staying contiguous, which OnRemoveSection maintains.
                               var num = Sections.Count + 1;
                               // Realm objects are bound to the thread that loaded them. So the
                               // background work takes its own repository instance and reloads the
                               // questionnaire instead of reusing the page's objects.
                               var qstRepo = BasePageViewModel.GetNewInstanceOf<IQuestionnaireRepository>();
                               var qst = qstRepo.Get(QuestionnaireId, QuestionnaireVersionId);
                               // Single throws unless exactly one base record matches.
                               var parentSection = qst.Sections.Single(s => s.Id == ParentSectionId && s.VersionId == ParentSectionVersionId && s.RepeatableSectionChildId == null);
                               var sct = new QuestionnaireSection
                               {
                                   Id = parentSection.Id,
                                   VersionId = parentSection.VersionId,
                                   Code = $"{parentSection.Code}.{num}",
                                   RepeatableSectionChildNumber = num,
                                   RepeatableSectionChildId = Guid.NewGuid().ToString(),
                                   Guidance = parentSection.Guidance,
                                   Title = $"{parentSection.Title} {num}",
                                   DisplayOrder = parentSection.DisplayOrder
                               };
                               // The copy is stored first. Then each parent question is turned
                               // into a new Question attached to the copy, each in its own write.
                               qst.Realm.Write(() => { qst.Sections.Add(sct); });
                               parentSection.Questions
                                            .ForEach(q => { 
                                                         sct.Realm.Write(() =>
                                                                         {
                                                                             var question = new Question(q);
                                                                             sct.Questions.Add(question);
                                                                         });
                                                     });
                               var newSectionVm = new SectionViewModel(sct);
                               // Applicability and completion are computed only after every
                               // question is in place. Only then is the row's applicability read.
                               Utils.CalculateQuestionApplicabilityForSection(QuestionnaireId, QuestionnaireVersionId, sct.Id,
                                                                              sct.VersionId, sct.RepeatableSectionChildId);
                               Utils.UpdateCompletionPercentages(qst, sct);
                               newSectionVm.IsApplicable = Utils.CheckSectionApplicability(qst, sct);
                               // List changes must happen on the main thread. The parent is
                               // fetched again through the page's repository there, because the
                               // background instance's objects cannot be used on this thread.
                               Device.BeginInvokeOnMainThread(() =>
                                                              {
                                                                  Sections.Add(newSectionVm);
                                                                  parentSection = _questionnaireRepo.Get(QuestionnaireId, QuestionnaireVersionId).Sections.Single(s => s.Id == ParentSectionId &&
                                                                                                                                                                                       s.VersionId == ParentSectionVersionId &&
                                                                                                                                                                                       s.RepeatableSectionChildId == null);
                                                                  MessagingCenter.Send(parentSection, "UpdateSectionList");
                                                              });
                           });
            // This runs once the background task ends. The queued main-thread update may still be
            // pending at that point.
            IsBusy = false;
        }

        private async void OnRemoveSection(SectionViewModel vm)
        {
            // Nothing changes unless the user confirms.
            if (!await _dialogService.DisplayAlertAsync(vm.CodeTitle, _removeMessage, _yes, _no))
                return;
            // Only copies are removable here, so the copy number is expected to be set; Value
            // throws if it is null.
            var removedNumber = vm.RepeatableSectionChildNumber.Value;
            var qst = _questionnaireRepo.Get(QuestionnaireId, QuestionnaireVersionId);
            var realmSection = qst.Sections.Single(s => s.Id == vm.Id && s.VersionId == vm.VersionId && s.RepeatableSectionChildId == vm.RepeatableSectionChildId);
            var parentSection = qst.Sections.Single(s => s.Id == ParentSectionId && s.VersionId == ParentSectionVersionId && s.RepeatableSectionChildId == null);
            Sections.Remove(vm);
            qst.Realm.Write(() => { qst.Sections.Remove(realmSection); });
            // The parent's completion becomes the average of the remaining rows. For example, rows
            // at 40 and 80 give 60, and no rows give 0.
            var completionPercentage = 0D;
            if (Sections.Any())
                completionPercentage = Sections.Average(c => c.CompletionPercentage);
            parentSection.Realm.Write(() =>
                                          {
                                              parentSection.CompletionPercentage = completionPercentage;
                                          });
            // This closes the gap left by the removal. For example, removing copy 2 of 4 turns
            // copies 3 and 4 into 2 and 3, with matching titles and codes, first in the rows and
            // then in the stored records.
            Sections.Where(s => s.RepeatableSectionChildNumber > removedNumber)
                    .ForEach(s =>
                                 {
                                     --s.RepeatableSectionChildNumber;
                                     s.Title = $"{parentSection.Title} {s.RepeatableSectionChildNumber}";
                                     s.Code = $"{parentSection.Code}.{s.RepeatableSectionChildNumber}";
                                 });
            // Only records with a copy id are renumbered, so the base parent record is never
            // changed.
            qst.Sections.Where(s => s.Id == vm.Id &&
                                    s.VersionId == vm.VersionId &&
                                    (s.RepeatableSectionChildId != null) &&
                                    s.RepeatableSectionChildNumber > removedNumber).ForEach(s =>
                                                                                  {
                                                                                      s.Realm.Write(() =>
                                                                                                    {
                                                                                                        --s.RepeatableSectionChildNumber;
                                                                                                        s.Title =
                                                                                                            $"{parentSection.Title} {s.RepeatableSectionChildNumber}";
                                                                                                        s.Code = $"{parentSection.Code}.{s.RepeatableSectionChildNumber}";
                                                                                                    });
                                                                                  });
            // A mandatory section left empty gets a new copy 1. That path sends its own update
            // message.
            if (!Sections.Any() && parentSection.IsRepeatableMandatory)
                OnAddSection();
            else
            {
                // With rows left, any remaining copy is passed on to recompute completion. With
                // none left, the parent is zeroed and the whole questionnaire is recomputed.
                if (Sections.Any())
                    Utils.UpdateCompletionPercentages(qst, qst.Sections.FirstOrDefault(s => s.Id == vm.Id && s.VersionId == vm.VersionId && !s.IsRepeatable));
                else
                {
                    parentSection.Realm.Write(() => { parentSection.CompletionPercentage = 0; });
                    Utils.CalculateQuestionnaireCompletion(qst);
                }
                MessagingCenter.Send(parentSection, "UpdateSectionList");
            }
        }
        protected override void GoBack()
        {
            // An empty row model is sent as the message payload.
            MessagingCenter.Send(new SectionViewModel(), "updateSectionIcon");
            IsSectionList = true;
            this.NavigateTo("QuestionnaireSectionListPage");
        }
    }
}
