/*
 * Lists the file resources attached to the questions of the questionnaire passed under "q",
 * grouped by section and then by question, with a total count and size. PopulateList rebuilds
 * Sections and the flat Attachments list from the questionnaire. It runs on every arrival at the
 * page and after each deletion. OnToggleSections keeps at most one section expanded. Open launches
 * a resource's file through the Xamarin.Essentials Launcher. Delete asks for confirmation, removes
 * the resource inside a Realm write and rebuilds the lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    public class QuestionnaireAttachmentsPageViewModel : BasePageViewModel
    {
        private readonly IPageDialogService _dialogService;
        private readonly TranslateExtension _translate;

        private string _cancel = "Cancel";
        private string _ok = "Ok";
        private string _warning = "Warning";
        private string _remove = "Remove resource?";

        private Questionnaire _questionnaire;
        private string _totalLabel;
        private double? _totalSize = 0;

        public QuestionnaireAttachmentsPageViewModel(IPageDialogService dialogService)
        {
            _dialogService = dialogService;

            _translate = new TranslateExtension();
            _cancel = _translate.GetTranslation("Cancel", _cancel);
            _ok = _translate.GetTranslation("OK", _ok);
            _warning = _translate.GetTranslation("Warning", _warning);
            _remove = _translate.GetTranslation("RemoveResourceMessage", _remove);

            PageTitle = _translate.GetTranslation("Attachments", "Attachments");
            
            Open = new Command<QuestionResourceAttachmentPageViewModel>(OnOpen);
            Delete = new Command<QuestionResourceAttachmentPageViewModel>(OnDelete);
            GoToSection = new Command<AttachmentSectionViewModel>(s => s.NavigateTo("QuestionnairePage"));

            Sections = new ObservableCollection<AttachmentSectionViewModel>();
            Attachments = new ObservableCollection<QuestionResourceAttachmentPageViewModel>();
            ToggleSections = new Command<AttachmentSectionViewModel>(OnToggleSections);
        }

        public ICommand Open { get; private set; }
        public ICommand Delete { get; private set; }
        public ICommand GoToSection { get; private set; }
        public ICommand ToggleSections { get; set; }
        public ObservableCollection<AttachmentSectionViewModel> Sections { get; set; }
        public ObservableCollection<QuestionResourceAttachmentPageViewModel> Attachments { get; set; }

        public string TotalLabel { get => _totalLabel; set => SetProperty(ref _totalLabel, value); }
        public double? TotalSize { get => _totalSize; set => SetProperty(ref _totalSize, value); }
        /// <summary>
        /// IsNotEmpty is computed from Attachments and has no notification of its own; PopulateList
        /// raises it after each rebuild.
        /// </summary>
        private int TotalAttachments => Attachments.Count();
        public bool IsNotEmpty => TotalAttachments > 0;
        
        

        /// <summary>
        /// Tapping an open section closes it. Tapping a closed one opens it and closes every other
        /// section, so at most one is expanded. Example: with A open, tapping B leaves only B open.
        /// </summary>
        private void OnToggleSections(AttachmentSectionViewModel section)
        {
            if (section.ShowQuestions)
            {
                section.ShowQuestions = false;
                return;
            }

            section.ShowQuestions = true;

            Sections.Where(s => s.SectionId != section.SectionId).ForEach(s => s.ShowQuestions = false);
        }
        
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only a new navigation supplies the questionnaire under "q". On any other mode, such
            // as returning from a section, the stored questionnaire is reused and an
            // "updateSectionIcon" message is sent with an empty SectionViewModel.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                _questionnaire = (Questionnaire) parameters["q"];
            }
            else
            {
                MessagingCenter.Send(new SectionViewModel(), "updateSectionIcon");
            }
            
            // The lists are rebuilt on every arrival so they reflect the questionnaire's resources
            // as they are now.
            PopulateList();
        }

        private void PopulateList()
        {
            // Both collections and the total are reset first, so repeated calls never duplicate
            // entries.
            Sections.Clear();
            Attachments.Clear();
            TotalSize = 0;
            // Add Sections, questions and Resources that are available
            _questionnaire.Sections.Where(s => !s.IsRepeatable && s.Questions?.Any(
                q => q.Resources?.Any() == true) == true).OrderBy(s => s.DisplayOrder).ForEach(s =>
                {
                    // Only non-repeatable sections with at least one question carrying resources
                    // reach here, in DisplayOrder. The ids are copied so the section view model
                    // can navigate to its section.
                    var vm = new AttachmentSectionViewModel
                    {
                        SectionId = s.Id,
                        SectionVersionId = s.VersionId,
                        ParentSectionId = s.ParentId,
                        ParentSectionVersionId = s.ParentVersionId,
                        QuestionnaireId = _questionnaire.Id,
                        QuestionnaireVersionId = _questionnaire.VersionId,
                        Code = s.Code,
                        Title = $"{s.Code} {s.Title}",
                        Questions = new ObservableCollection<QuestionAttachmentViewModel>()
                    };

                    // Questions without resources are skipped, and the rest are ordered by Order.
                    // Each resource is added both under its question and to the flat Attachments
                    // list, which feeds the count.
                    s.Questions.Where(q => q.Resources.Any()).OrderBy(q => q.Order).ForEach(q =>
                    {
                        var questionAttachment = new QuestionAttachmentViewModel
                        {
                            Title = q.Code + " " + q.Title,
                            IsNotLastQuestion = true,
                            Resources = new ObservableCollection<QuestionResourceAttachmentPageViewModel>()
                        };
                        q.Resources.ForEach(r =>
                        {
                            // The section, question and child ids are kept on the resource so
                            // OnOpen and OnDelete can find it again in the questionnaire.
                            var resource = new QuestionResourceAttachmentPageViewModel(r)
                            {
                                QuestionId = q.Id,
                                SectionId = s.Id,
                                RepeatableSectionChildId = s.RepeatableSectionChildId,
                            };
                            TotalSize += resource.FileSize;
                            questionAttachment.Resources.Add(resource);
                            Attachments.Add(resource);
                        });
                        
                        vm.Questions.Add(questionAttachment);
                    });
                    
                    // LastOrDefault cannot be null here, because the section filter guarantees at
                    // least one question with resources. Every row starts with IsNotLastQuestion
                    // true, and only the final one is cleared. Example: three questions give true,
                    // true, false.
                    vm.Questions.LastOrDefault().IsNotLastQuestion = false;
                    
                    // Example: code "A1", title "Water" and questions with 2 and 1 resources give
                    // "A1 Water - 3 attachment(s)" with the default format.
                    vm.Title += " - " + string.Format(_translate.GetTranslation("SectionAttachmentCountLabel", "{0} attachment(s)"), vm.Questions.Sum(e => e.Resources.Count));
                    
                    Sections.Add(vm);
                });

            // Formatted after the rebuild, which recomputes the count and TotalSize used here.
            var totalAttachmentsLabel = _translate.GetTranslation("QuestionnaireAttachmentsCountLabel",
                "There are {0} attachments in this questionnaire ( {1} Mb )");
            // In the format, {0} is the number of entries in Attachments and {1} is the sum of the
            // resources' FileSize values.
            TotalLabel = string.Format(totalAttachmentsLabel, TotalAttachments, TotalSize);
            RaisePropertyChanged(nameof(IsNotEmpty));
        }
        
        private async void OnOpen(QuestionResourceAttachmentPageViewModel vm)
        {
            // Finds the resource again by section id and child id, then by question id and
            // resource id. Each lookup expects a match, since the next step dereferences its
            // result.
            var question = _questionnaire.Sections.FirstOrDefault(s => s.Id == vm.SectionId && s.RepeatableSectionChildId == vm.RepeatableSectionChildId).Questions.FirstOrDefault(q => q.Id == vm.QuestionId);
            var r = question.Resources?.FirstOrDefault(rs => rs.Id == vm.Id);

            var file = new OpenFileRequest
            {
                File = new ReadOnlyFile(r.Path)
            };
            // When the platform reports it can open the stored path, the file is launched
            // directly. Otherwise the resource is passed to Utils.CreateAndStoreFile, and the path
            // it returns is launched instead.
            var fileType = await Launcher.CanOpenAsync(file.File.FullPath);
            if (fileType)
            {
                await Launcher.OpenAsync(file);
            }
            else
            {
                var path = await Utils.CreateAndStoreFile(r);
                await Launcher.OpenAsync(new OpenFileRequest
                {
                    File = new ReadOnlyFile(path)
                });
            }
            
        }

        private async void OnDelete(QuestionResourceAttachmentPageViewModel vm)
        {
            var question = _questionnaire.Sections.FirstOrDefault(s => s.Id == vm.SectionId && s.RepeatableSectionChildId == vm.RepeatableSectionChildId).Questions.FirstOrDefault(q => q.Id == vm.QuestionId);
            var r = question.Resources.FirstOrDefault(rs => rs.Id == vm.Id);
            // The deletion happens only after the user chooses the accept button, for which
            // DisplayAlertAsync returns true.
            var result = await _dialogService.DisplayAlertAsync(_warning, _remove, _ok, _cancel);
            if (result)
            {
                // The resource is removed from the question inside a Realm write. The lists and
                // the total are then rebuilt from the questionnaire.
                question.Realm.Write(() => { question.Resources.Remove(r); });

                // PopulateList then clears and refills both collections and recomputes the totals
                // and labels. The removed resource thus also leaves its question's list and
                // section count, and a section left without resources drops out.
                Attachments.Remove(vm);
                PopulateList();
            }
        }
    }

    public class QuestionAttachmentViewModel : BindableBase
    {
        private bool _isNotLastQuestion;
        
        public string Title { get; set; }

        /// <summary>
        /// False only for the final question of its section, once PopulateList has run.
        /// </summary>
        public bool IsNotLastQuestion { 
            get => _isNotLastQuestion;
            set => SetProperty(ref _isNotLastQuestion, value);
        }

        public ObservableCollection<QuestionResourceAttachmentPageViewModel> Resources { get; set; }
    }
    
    /// <summary>
    /// Represents one collapsible section group on the attachments page, carrying the section and
    /// questionnaire ids copied by PopulateList.
    /// </summary>
    public class AttachmentSectionViewModel : BaseQuestionnaireComponentViewModel
    {
        private string _title;
        private bool _showQuestions;
        
        public ICommand GoToSection { get; set; }

        public ObservableCollection<QuestionAttachmentViewModel> Questions { get; set; }

        public string Code { get; set; }

        public string Title { get => _title; set => SetProperty(ref _title, value); }

        public string Icon { get; set; }

        public bool ShowQuestions { 
            get => _showQuestions;
            set
            {
                SetProperty(ref _showQuestions, value);
                // Icon is a plain property, so its change is announced explicitly. A down chevron
                // marks an expanded section and a right chevron a collapsed one.
                Icon = value ? FontAwesome.FAChevronDown : FontAwesome.FAChevronRight;
                RaisePropertyChanged("Icon");
            } 
        }

        public AttachmentSectionViewModel()
        {
            // Sections start collapsed, showing the right chevron.
            Icon = FontAwesome.FAChevronRight;
            // Does the same navigation as the page-level GoToSection command, but is bound on the
            // section itself.
            GoToSection = new Command(() => NavigateTo("QuestionnairePage"));
        }
    }

    /// <summary>
    /// Extends the resource view model with the ids that OnOpen and OnDelete use to locate the
    /// resource in the questionnaire.
    /// </summary>
    public class QuestionResourceAttachmentPageViewModel : QuestionResourceViewModel
    {
        public string SectionId { get; set; }
        public string RepeatableSectionChildId { get; set; }
        public string QuestionId { get; set; }

        public QuestionResourceAttachmentPageViewModel(QuestionResource model) : base(model)
        {
        }
    }
}
