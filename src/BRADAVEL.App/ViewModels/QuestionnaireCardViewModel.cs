/*
 * Holds the summary shown on one questionnaire card: identifiers, names, dates, status, completion
 * and sync flags. Only IsDownloaded, HasUnsolvedConflicts and MustBeMergedManually raise change
 * notifications; the other properties are plain and are read when the card binds. HasConflicts
 * combines the two conflict flags. LocationAndLevel builds a styled two-line text from the
 * location name and level code.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using BRADAVEL.App.Helpers;

namespace BRADAVEL.App.ViewModels
{
    public class QuestionnaireCardViewModel : BasePageViewModel
    {
        private readonly TranslateExtension _translate;
        private bool _isDownloaded;
        private bool _hasUnsolvedConflicts;
        private bool _mustBeMergedManually;

        public string Id { get; set; }

        public string VersionId { get; set; }

        public string CountryName { get; set; }

        public string AssessmentName { get; set; }

        public DateTimeOffset QuestionnaireDate { get; set; }
        public DateTimeOffset? DownloadDate { get; set; }
        public string LocationName { get; set; }
        public string SupplyChainLevelCode { get; set; }
        public string SupplyChainLevelName { get; set; }
        public string SupplyChainGroupName { get; set; }
        public double CompletionPercentage { get; internal set; }
        public bool IsOrphan { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
        public bool IsMyFacilities { get; set; }
        
        public ICommand SynchronizeQuestionnaireCommand { get; set; }
        
        public bool IsDownloaded
        {
            get => _isDownloaded;
            set => SetProperty(ref _isDownloaded, value);
        }
        
        public bool HasUnsolvedConflicts
        {
            get => _hasUnsolvedConflicts;
            set
            {
                SetProperty(ref _hasUnsolvedConflicts, value);
                // HasConflicts is computed, so each flag's setter announces it too; without this,
                // a binding to HasConflicts would not refresh.
                RaisePropertyChanged(nameof(HasConflicts));
            }
        }
        
        public bool MustBeMergedManually
        {
            get => _mustBeMergedManually;
            set
            {
                SetProperty(ref _mustBeMergedManually, value);
                RaisePropertyChanged(nameof(HasConflicts));
            }
        }
        
        public bool HasConflicts => MustBeMergedManually || HasUnsolvedConflicts;
        
        public FormattedString LocationAndLevel
        {
            get
            {
                // Built anew on each read: the location name in bold dark style, a line break,
                // then the level code. Changes to LocationName raise no notification for it.
                var formatString = new FormattedStringBuilder()
                    .Span(LocationName, "bigLabelBoldDark")
                    .Span("\r\n", "bigLabel")
                    .Span(SupplyChainLevelCode, "bigLabel")
                    .Build();
            
                return formatString;
            }
        }

        public bool IsUploaded { get; set; }

        public QuestionnaireCardViewModel()
        {
            _translate = new TranslateExtension();
            // The translated "Unassigned" is the default assessment name, and PageTitle takes this
            // value once. Setting AssessmentName later does not change PageTitle.
            AssessmentName = _translate.GetTranslation("Unassigned", "Unassigned");
            PageTitle = AssessmentName;
        }
    }
}
