/*
 * Row model for a selectable category or criterion. It copies display fields from its model,
 * offers a command that toggles guidance, and reports selection through SelectedChanged so a page
 * can react, for example by passing ticks down to child rows.
 */
using System;
using System.Windows.Input;
using Prism.Mvvm;
using BRADAVEL.App.Model;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    public class RequirementFamilyMemberViewModel<T> : BindableBase where T : IRequirementsFamilyMemberModel
    {
        public string Id { get; set; }
        public string VersionId { get; set; }
        /// <summary>
        /// ParentId and GoToNextPage are not set by either constructor.
        /// </summary>
        public string ParentId { get; set; }
        public string Code { get; set; }
        public string Guidance { get; set; }
        public string Name { get; set; }

        public string CodeAndName => Code + ": " + Name;

        public ICommand ToggleGuidance
        {
            get;
            protected set;
        }

        public ICommand GoToNextPage
        {
            get;
            protected set;
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);
                // This runs even when SetProperty finds the value unchanged, so handlers fire on
                // every assignment, not only on real changes.
                OnSelectedChanged();
            }
        }

        private bool _showGuidance;
        public bool ShowGuidance
        {
            get => _showGuidance;
            set=> SetProperty(ref _showGuidance, value);
        }

        public event EventHandler SelectedChanged;

        protected virtual void OnSelectedChanged() => SelectedChanged?.Invoke(this, EventArgs.Empty);

        public RequirementFamilyMemberViewModel(T model)
        {
            Id = model.Id;
            VersionId = model.VersionId;
            Code = model.Code;
            Guidance = model.Guidance;
            Name = model.Name;
            ToggleGuidance = new Command(() => { ShowGuidance = !ShowGuidance; });

        }

        /// <summary>
        /// Leaves every display field null for callers to fill, as CategoryPageViewModel does for
        /// parent rows.
        /// </summary>
        public RequirementFamilyMemberViewModel()
        {
            ToggleGuidance = new Command(() => {
                ShowGuidance = !ShowGuidance;
            });
        }
    }
}
