/*
 * Bindable row for one questionnaire section, filled from a stored QuestionnaireSection. Code,
 * title, completion, icon and applicability notify the view when they change. The remaining
 * properties are plain and do not notify.
 */
using Prism.Mvvm;
using BRADAVEL.App.Model;
using System.Windows.Input;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    public class SectionViewModel : BindableBase
    {
        private string _code;
        private string _title;
        private double _completionPercentage;
        private string _menuIcon;
        private bool _isApplicable;
        public string Id { get; set; }
        public string VersionId { get; set; }

        public string ParentId { get; set; }
        public string ParentVersionId { get; set; }

        public string Code
        {
            get => _code;
            set => SetProperty(ref _code, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// This value is built on each read and raises no change notification of its own. It serves
        /// as the title of the remove confirmation.
        /// </summary>
        public string CodeTitle => Code + " " + Title;

        public string Guidance { get; set; }
        public bool ShowGuidance { get; set; }
        
        public bool IsSectionRepeatable { get; set; }
        public string RepeatableSectionChildId { get; set; }
        /// <summary>
        /// The 1-based number of a repeatable copy. It is null for sections that are not copies.
        /// </summary>
        public int? RepeatableSectionChildNumber { get; set; }
        public ICommand ToggleGuidanceCommand { get; set; }
        public double CompletionPercentage
        {
            get => _completionPercentage;
            set => SetProperty(ref _completionPercentage, value);
        }

        public string MenuIcon
        {
            get => _menuIcon;
            set => SetProperty(ref _menuIcon, value);
        }

        public bool IsApplicable
        {
            get => _isApplicable;
            set => SetProperty(ref _isApplicable, value);
        }

        public bool IsChildless { get; set; }

        public SectionViewModel(QuestionnaireSection model)
        {
            // A null model leaves every property at its default, including ToggleGuidanceCommand.
            if (model is null)
                return;
            Id = model.Id;
            VersionId = model.VersionId;
            ParentId = model.ParentId;
            ParentVersionId = model.ParentVersionId;
            Code = model.Code;
            Title = model.Title;
            Guidance = model.Guidance;
            CompletionPercentage = model.CompletionPercentage;
            IsSectionRepeatable = model.IsRepeatable;
            RepeatableSectionChildId = model.RepeatableSectionChildId;
            RepeatableSectionChildNumber = model.RepeatableSectionChildNumber;
            ToggleGuidanceCommand = new Command(OnToggleGuidance);
        }

        public SectionViewModel()
        {
            ToggleGuidanceCommand = new Command(OnToggleGuidance);
        }

        /// <summary>
        /// ShowGuidance is a plain property, so its change is raised here by hand.
        /// </summary>
        private void OnToggleGuidance()
        {
            ShowGuidance = !ShowGuidance;
            RaisePropertyChanged(nameof(ShowGuidance));
        }
    }
}
