/*
 * Fills the equipment manufacturer and model picker questions from three equipment repositories,
 * narrowing the entries by the chosen equipment type and manufacturer. The model setup also
 * enables or disables the storage and energy questions, depending on whether any catalogue model
 * matched. The navigation part leaves the page or moves to a neighbouring section. Before either,
 * it compares a fresh hash of the answers with the initial one, and on a difference it asks the
 * user to confirm or saves first.
 */
using System;
using System.Linq;
using BRADAVEL.App.Data;
using System.Collections.Generic;

using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using Realms;
using Xamarin.Forms;

using Model = BRADAVEL.App.Model;
using Helpers = BRADAVEL.App.Helpers;

namespace BRADAVEL.App.ViewModels {
	public partial class QuestionnairePageViewModel : BaseQuestionnaireComponentViewModel {
		#region Properties

        /// <summary>
        /// The type is matched by exact equality with translated labels, so an option in another
        /// language or spelling falls into the unfiltered branch. Only a blank type merges all
        /// three repositories; any non-blank type reads _e003Repository alone. The type filters are
        /// case-insensitive substring tests on eq.Type. For example, "Refrigerator/Freezer" matches
        /// only the combined option, "Chest Freezer" only Freezer, and "Upright Refrigerator" only
        /// Refrigerator.
        /// </summary>
        private void SetUpEquipmentManufacturerQuestion(string typeOption) {
            var manufacturerQuestion = Questions.FirstOrDefault(q => q.SecondaryType == Model.QuestionSecondaryType.EquipmentManufacturer);
            if (manufacturerQuestion == null)
                return;
            // Cleared before the lookup, so the previous choices never linger, even when no
            // manufacturer is found.
            manufacturerQuestion.PickerItems.Clear();

            List<string> manufacturers = new List<string>();
            if (!string.IsNullOrWhiteSpace(typeOption))
            {
                if (typeOption == _translate.GetTranslation("CombinedRefrigeratorAndFreezer", "Combined refrigerator-freezer", false))
                {
                    manufacturers = _e003Repository.Get()
                            .Where(eq => eq.Type.IndexOf("refrigerator", StringComparison.OrdinalIgnoreCase) >= 0 && eq.Type.IndexOf("freezer", StringComparison.OrdinalIgnoreCase) >= 0)
                            .Select(eq => eq.Manufacturer)
                            .ToList();
                } else if (typeOption == _translate.GetTranslation("Refrigerator", "Refrigerator", false))
                {
                    manufacturers = _e003Repository.Get()
                            .Where(eq => eq.Type.IndexOf("refrigerator", StringComparison.OrdinalIgnoreCase) >= 0 && eq.Type.IndexOf("freezer", StringComparison.OrdinalIgnoreCase) < 0)
                            .Select(eq => eq.Manufacturer)
                            .ToList();
                } else if (typeOption == _translate.GetTranslation("Freezer", "Freezer", false))
                {
                    manufacturers = _e003Repository.Get()
                            .Where(eq => eq.Type.IndexOf("refrigerator", StringComparison.OrdinalIgnoreCase) < 0 && eq.Type.IndexOf("freezer", StringComparison.OrdinalIgnoreCase) >= 0)
                            .Select(eq => eq.Manufacturer)
                            .ToList();
                } else
                {
                    manufacturers = _e003Repository.Get()
                            .Select(eq => eq.Manufacturer)
                            .ToList();
                }
            } else
            {
                // With no type chosen, manufacturers from all three repositories are collected;
                // duplicates are removed below.
                manufacturers = _e003Repository.Get()
                            .Select(eq => eq.Manufacturer)
                            .ToList();
                manufacturers.AddRange(_e004Repository.Get()
                            .Select(eq => eq.Manufacturer));
                manufacturers.AddRange(_e005Repository.Get()
                            .Select(eq => eq.Manufacturer));
            }

            // Reached on every path through the method, after the list is built and before the
            // picker is refilled.
            FillPQSValues(null, true);

            // Distinct collapses names found in several repositories or several entries, and
            // OrderBy sorts them with the default string comparer. For example,
            // ["Beta","Alpha","Beta"] becomes ["Alpha","Beta"].
            manufacturers = manufacturers.Distinct().OrderBy(o => o).ToList();
            manufacturers.ForEach(o => manufacturerQuestion.PickerItems.Add(o));
        }

        /// <summary>
        /// Mirrors the manufacturer setup but adds a manufacturer filter. A blank manufacturer sets
        /// isManNotPicked, which makes the manufacturer test pass for every entry. In the fallback
        /// branch for an unrecognised type, every e003 model is taken with neither the type nor the
        /// manufacturer filter applied.
        /// </summary>
        private void SetUpEquipmentModelQuestion(string type, string manufacturer) {
            var modelQuestion = Questions.FirstOrDefault(q => q.SecondaryType == Model.QuestionSecondaryType.EquipmentModel);
            if (modelQuestion == null)
                return;
            modelQuestion.PickerItems.Clear();

            List<string> models = new List<string>();
            bool isManNotPicked = string.IsNullOrWhiteSpace(manufacturer);
            if (!string.IsNullOrWhiteSpace(type))
            {
                if (type == _translate.GetTranslation("CombinedRefrigeratorAndFreezer", "Combined refrigerator-freezer", false))
                {
                    models = _e003Repository.Get()
                            .Where(eq => (isManNotPicked || eq.Manufacturer == manufacturer) && 
                                (eq.Type.IndexOf("refrigerator", StringComparison.OrdinalIgnoreCase) >= 0 && eq.Type.IndexOf("freezer", StringComparison.OrdinalIgnoreCase) >= 0))
                            .Select(eq => eq.Model)
                            .ToList();
                } else if (type == _translate.GetTranslation("Refrigerator", "Refrigerator", false))
                {
                    models = _e003Repository.Get()
                            .Where(eq => (isManNotPicked || eq.Manufacturer == manufacturer) &&
                                (eq.Type.IndexOf("refrigerator", StringComparison.OrdinalIgnoreCase) >= 0 && eq.Type.IndexOf("freezer", StringComparison.OrdinalIgnoreCase) < 0))
                            .Select(eq => eq.Model)
                            .ToList();
                } else if (type == _translate.GetTranslation("Freezer", "Freezer", false))
                {
                    models = _e003Repository.Get()
                            .Where(eq => (isManNotPicked || eq.Manufacturer == manufacturer) &&
                                (eq.Type.IndexOf("refrigerator", StringComparison.OrdinalIgnoreCase) < 0 && eq.Type.IndexOf("freezer", StringComparison.OrdinalIgnoreCase) >= 0))
                            .Select(eq => eq.Model)
                            .ToList();
                } else
                {
                    models = _e003Repository.Get()
                            .Select(eq => eq.Model)
                            .ToList();
                }
            } else
            {
                // With no type, models from all three repositories are gathered, each restricted
                // to the manufacturer when one is picked.
                models = _e003Repository.Get()
                            .Where(e => isManNotPicked || e.Manufacturer == manufacturer)
                            .Select(eq => eq.Model)
                            .ToList();
                models.AddRange(_e004Repository.Get()
                            .Where(e => isManNotPicked || e.Manufacturer == manufacturer)
                            .Select(eq => eq.Model));
                models.AddRange(_e005Repository.Get()
                            .Where(e => isManNotPicked || e.Manufacturer == manufacturer)
                            .Select(eq => eq.Model));
            }

            // Called with false here, whereas the manufacturer setup passes true.
            FillPQSValues(null, false);
            // The storage and energy questions are enabled only when no catalogue model matched.
            // Emptiness is unaffected by the later Distinct, so checking before it gives the same
            // result.
            SetStorageEnergyVisibility(!models.Any());

            models = models.Distinct().OrderBy(o => o).ToList();
            models.ForEach(o => modelQuestion.PickerItems.Add(o));
        }
        /// <summary>
        /// Uses the manufacturer question's current value with no type filter and always searches
        /// all three repositories. A null Value becomes a null string, so only entries whose
        /// Manufacturer is null compare equal. Unlike the other overload, this one does not call
        /// FillPQSValues.
        /// </summary>
        private void SetUpEquipmentModelQuestion(QuestionViewModel equipmentManufacturerQuestion) {
            var modelQuestion = Questions.FirstOrDefault(q => q.SecondaryType == Model.QuestionSecondaryType.EquipmentModel);
            if (modelQuestion == null)
                return;
            modelQuestion.PickerItems.Clear();

            var models = _e003Repository.Get()
                            .Where(eq => eq.Manufacturer == equipmentManufacturerQuestion.Value?.ToString())
                            .Select(eq => eq.Model)
                            .ToList();
            models.AddRange(_e004Repository.Get()
                            .Where(eq => eq.Manufacturer == equipmentManufacturerQuestion.Value?.ToString())
                            .Select(eq => eq.Model));
            models.AddRange(_e005Repository.Get()
                            .Where(eq => eq.Manufacturer == equipmentManufacturerQuestion.Value?.ToString())
                            .Select(eq => eq.Model));
            models = models.Distinct().OrderBy(o => o).ToList();

            models.ForEach(o => modelQuestion.PickerItems.Add(o));

            // Runs after the picker is filled; an empty model list enables the manual storage and
            // energy inputs.
            SetStorageEnergyVisibility(!models.Any());
        }

        /// <summary>
        /// Sets IsEnabled on the freezer storage, refrigerator storage and energy consumption
        /// questions. Any of them missing from Questions is skipped, not treated as an error.
        /// </summary>
        private void SetStorageEnergyVisibility(bool v)
        {
            var gfFreezer = Questions.FirstOrDefault(q => q.SecondaryType == Model.QuestionSecondaryType.GrossStorageFreezer);
            var gfFridge = Questions.FirstOrDefault(q => q.SecondaryType == Model.QuestionSecondaryType.GrossStorageRefrigerator);
            var energy = Questions.FirstOrDefault(q => q.SecondaryType == Model.QuestionSecondaryType.EquipmentEnergyConsumption);
            if (gfFreezer != null)
                gfFreezer.IsEnabled = v;
            if (gfFridge != null)
                gfFridge.IsEnabled = v;
            if (energy != null)
                energy.IsEnabled = v;
        }
        #endregion
        #region Navigation

        /// <summary>
        /// In tabular mode, leaving is handed entirely to HandleCancelChanges. Otherwise, an empty
        /// page or an unchanged hash leaves at once. A changed hash needs the user to accept the
        /// dialog, and cancelling keeps the user on the page.
        /// </summary>
        protected override async void GoBack()
		{
			if (_isTabular)
			{
				HandleCancelChanges();
			}
			else
			{
				_currentHash = GetQuestionsHash();
				var result = IsEmpty || _currentHash == _initialHash;

				if (!result)
					result = await _dialogService.DisplayAlertAsync(_warning, _leavePage, _ok, _cancel);

				if (result)
				{
					var nextPage = "QuestionnaireSectionListPage";
					// Child sections and repeatable-section children return to their cover page;
					// top-level sections return to the section list.
					if (Section.ParentId != null || Section.RepeatableSectionChildId != null)
						nextPage = "SectionCoverPage";

					// The questionnaire menu is told that nothing unsaved is left.
					MessagingCenter.Send(false.ToString(), "hasChanges");
					NavigateTo(nextPage);
				}
			}
		}

		private void OnGoToNext()
		{
			NavigateToSection(_nextSection);
		}

		private void OnGoToPrevious()
		{
			NavigateToSection(_previousSection);
		}

		/// <summary>
		/// Unsaved changes are saved first, and if saving fails, navigation stops. isNextSection is
		/// taken before saving because PrepareNavigation rebuilds _nextSection and
		/// _previousSection. The target is then read again from the refreshed fields, so it
		/// reflects any reordering.
		/// </summary>
		private async void NavigateToSection(SectionViewModel s)
        {
			_currentHash = GetQuestionsHash();
			var isNextSection = s.Id == _nextSection?.Id;

			if (_currentHash != _initialHash)
			{
				if (!await HandleSaveQuestions())
				{
					return;
				}

				//Since the order of the sections may have changed, we need to refresh the list and set the previous and NextSection.
				PrepareNavigation();

				if (isNextSection)
					s = _nextSection;
				else
					s = _previousSection;
			}

			// psid and psvid name the section itself when it is repeatable or top-level, and its
			// parent otherwise. For example, a non-repeatable child with Id 7 and ParentId 3 sends
			// sid 7 and psid 3, while a top-level section with Id 5 sends 5 for both.
			var parameters = new NavigationParameters
			{
				{ "qid", this.QuestionnaireId },
				{ "qvid", this.QuestionnaireVersionId },
				{ "sid", s.Id },
				{ "svid", s.VersionId },
				{ "psid", s.IsSectionRepeatable || s.ParentId == null ? s.Id : s.ParentId},
				{ "psvid", s.IsSectionRepeatable || s.ParentId == null ? s.VersionId : s.ParentVersionId },
				{ "rscId", s.RepeatableSectionChildId }
			};

			//If we are dealing with a section we need to display the sectionCoverPage
			var nextPage = "SectionCoverPage";

			//Unless we are dealing with a section that is a repeatable section. In that case we want to go to the questions right away
			if (!s.IsSectionRepeatable && !Questionnaire.Sections.Any(sc => sc.ParentId == s.Id && sc.ParentVersionId == s.VersionId))
				nextPage = "QuestionnairePage";

            //update icon in SectionCoverPage
            MessagingCenter.Send(s, "updateSectionIcon");
            // QuestionnairePage is used only for a non-repeatable section that has no child whose
            // parent id and version both match it; all other sections open SectionCoverPage.
            NavigateTo(nextPage, parameters);
		}
		#endregion
	}
}
