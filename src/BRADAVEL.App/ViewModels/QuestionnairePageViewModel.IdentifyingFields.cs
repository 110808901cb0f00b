/*
 * Fills the pickers of a chain of vaccine identifying questions (type, manufacturer, doses per
 * primary container, pharmaceutical form, presentation) from the vaccine repository, filtered by
 * the answers already given. Once all five answers match exactly one vaccine, it copies that
 * vaccine's stored attributes into the questions flagged as auto-filled from the vaccination
 * schedule. State shared across calls is the Questions list, the last matched _vaccine and the
 * _isFirstTime/_isSecondTime flags that control clearing. Equipment identifying questions are
 * passed to SetUpEquipmentManufacturerQuestion, SetUpEquipmentModelQuestion and FillPQSValues.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using Prism.Navigation;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;

using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    public partial class QuestionnairePageViewModel : BaseQuestionnaireComponentViewModel
    {
        /// <summary>
        /// The sender must be the QuestionViewModel whose answer changed, since its SecondaryType
        /// picks the branch. Each of the first four branches refills only the next question's
        /// picker and returns. The final match runs for the presentation field, and also for any
        /// branch whose next question is not in Questions.
        /// </summary>
        protected virtual void OnVaccineIdentifyingFieldChanged(object sender, EventArgs e)
        {
            var question = sender as QuestionViewModel;
            // These are snapshots of all five answers taken before any branch auto-selects a
            // value, so later filters see the answers as they were on entry.
            var type = Questions.FirstOrDefault(q => q.SecondaryType.Equals(QuestionSecondaryType.VaccineTypeName))?.Value
                ?.ToString();
            var manufacturer = Questions
                .FirstOrDefault(q => q.SecondaryType.Equals(QuestionSecondaryType.VaccineManufacturer))?.Value
                ?.ToString();
            var doses = Questions
                .FirstOrDefault(q => q.SecondaryType.Equals(QuestionSecondaryType.VaccineDosesPrimaryContainer))
                ?.Value?.ToString();
            var pharmForm = Questions
                .FirstOrDefault(q => q.SecondaryType.Equals(QuestionSecondaryType.VaccinePharmaceuticalForm))
                ?.Value?.ToString();
            var presentation = Questions
                .FirstOrDefault(q => q.SecondaryType.Equals(QuestionSecondaryType.VaccinePresentation))?.Value
                ?.ToString();
            
            if (question.SecondaryType.Equals(QuestionSecondaryType.VaccineTypeName))
            {
                if (Questions.Any(q => q.SecondaryType.Equals(QuestionSecondaryType.VaccineManufacturer)))
                {
                    // The " " entry and the _generic entry always come first, followed by the
                    // distinct manufacturers of the chosen type. For example, type rows with
                    // manufacturers A, A and B give " ", _generic, A, B.
                    var manufacturers = new List<string>() {" ", _generic};
                    // LINQ queries are deferred, so the Count() and FirstOrDefault() calls below
                    // each run Get() and the filter again.
                    var manufacturersList = _vaccinesRepository.Get()
                        .Where(v => v.VaccineTypeName == question.Value?.ToString())
                        .Select(v => v.Manufacturer).Distinct();
                    manufacturers.AddRange(manufacturersList);

                    var nxtQuestion = Questions.FirstOrDefault(q =>
                        q.SecondaryType.Equals(QuestionSecondaryType.VaccineManufacturer));
                    // Clearing and refilling an existing collection keeps the instance already set
                    // on PickerItems, rather than replacing it.
                    if (nxtQuestion.PickerItems == null)
                    {
                        nxtQuestion.PickerItems = new ObservableCollection<string>(manufacturers);
                    }
                    else
                    {
                        nxtQuestion.PickerItems.Clear();
                        manufacturers.ForEach(o => nxtQuestion.PickerItems.Add(o));
                    }

                    // When only one manufacturer exists for the type, it is selected
                    // automatically, but only if the current value differs from it. For example,
                    // if type X has only manufacturer A, Value becomes A.
                    if (manufacturersList.Count() == 1 && (string) nxtQuestion.Value !=
                        manufacturersList.FirstOrDefault())
                    {
                        nxtQuestion.Value = manufacturersList.FirstOrDefault();
                    }

                    SetSelectedIndex(
                        Questions.FirstOrDefault(q =>
                            q.SecondaryType.Equals(QuestionSecondaryType.VaccineManufacturer)));
                    
                    // The first two type changes after these flags are set skip the clearing
                    // below. Only the third and later changes wipe the answers.
                    if (_isFirstTime)
                    {
                        _isFirstTime = false;
                        return;
                    }

                    if (_isSecondTime)
                    {
                        _isSecondTime = false;
                        return;
                    }
                    
                    // This clears every answer that is neither auto-filled from the schedule nor
                    // itself an identifying field. The manufacturer value set above is kept.
                    Questions.Where(q => !q.IsFromVaccinationScheduleAuto && !q.IsVaccineIdentifyingField)
                        .ForEach(c => { c.Value = null; });
                    return;
                }
            }

            // If the manufacturer snapshot is _generic, rows from every manufacturer of the type
            // are included. Otherwise only rows whose Manufacturer equals the chosen value are
            // used.
            if (question.SecondaryType.Equals(QuestionSecondaryType.VaccineManufacturer))
            {
                if (Questions.Any(q => q.SecondaryType.Equals(QuestionSecondaryType.VaccineDosesPrimaryContainer)))
                {
                    var dosesList = new List<string>() {" "};
                    // Doses are compared and sorted as strings, so counts 2 and 10 appear as " ",
                    // "10", "2". A row with a null DosesCount adds a null entry, which sorts
                    // before the others.
                    var dosesCounts = _vaccinesRepository.Get()
                        .Where(v => v.VaccineTypeName == type &&
                                    (manufacturer == _generic || v.Manufacturer == question.Value?.ToString()))
                        .Select(v => v.DosesCount?.ToString()).Distinct().OrderBy(v => v);
                    dosesList.AddRange(dosesCounts);

                    var nxtQuestion = Questions.FirstOrDefault(q =>
                        q.SecondaryType.Equals(QuestionSecondaryType.VaccineDosesPrimaryContainer));
                    if (nxtQuestion.PickerItems == null)
                    {
                        nxtQuestion.PickerItems = new ObservableCollection<string>(dosesList);
                    }
                    else
                    {
                        nxtQuestion.PickerItems.Clear();
                        dosesList.ForEach(o => nxtQuestion.PickerItems.Add(o));
                    }

                    // When the filtered rows hold a single doses count, it is selected
                    // automatically in the same way as the manufacturer.
                    if (dosesCounts.Count() == 1 && (string) nxtQuestion.Value !=
                        dosesCounts.FirstOrDefault())
                    {
                        nxtQuestion.Value = dosesCounts.FirstOrDefault();
                    }

                    SetSelectedIndex(
                        Questions.FirstOrDefault(q =>
                            q.SecondaryType.Equals(QuestionSecondaryType.VaccineDosesPrimaryContainer)));
                    return;
                }
            }

            // The chosen doses value is matched against each row's DosesCount converted to a
            // string. The manufacturer is taken from the snapshot.
            if (question.SecondaryType.Equals(QuestionSecondaryType.VaccineDosesPrimaryContainer))
            {
                if (Questions.Any(q => q.SecondaryType.Equals(QuestionSecondaryType.VaccinePharmaceuticalForm)))
                {
                    var phForms = new List<string>() {" "};
                    // A single form left after filtering is selected below. An empty result leaves
                    // only the " " entry.
                    var pharmFormsList = _vaccinesRepository.Get()
                        .Where(v => v.VaccineTypeName == type &&
                                    (manufacturer == _generic || v.Manufacturer == manufacturer) &&
                                    v.DosesCount?.ToString() == question.Value?.ToString())
                        .Select(v => v.PharmaceuticalForm?.ToString()).Distinct().OrderBy(v => v);
                    phForms.AddRange(pharmFormsList);

                    var nxtQuestion = Questions.FirstOrDefault(q =>
                        q.SecondaryType.Equals(QuestionSecondaryType.VaccinePharmaceuticalForm));
                    if (nxtQuestion.PickerItems == null)
                    {
                        nxtQuestion.PickerItems = new ObservableCollection<string>(phForms);
                    }
                    else
                    {
                        nxtQuestion.PickerItems.Clear();
                        phForms.ForEach(o => nxtQuestion.PickerItems.Add(o));
                    }

                    if (pharmFormsList.Count() == 1 && (string) nxtQuestion.Value !=
                        pharmFormsList.FirstOrDefault())
                    {
                        nxtQuestion.Value = pharmFormsList.FirstOrDefault();
                    }

                    SetSelectedIndex(
                        Questions.FirstOrDefault(q =>
                            q.SecondaryType.Equals(QuestionSecondaryType.VaccinePharmaceuticalForm)));
                    return;
                }
            }

            // This branch narrows by all four earlier answers, using the doses value from the
            // snapshot.
            if (question.SecondaryType.Equals(QuestionSecondaryType.VaccinePharmaceuticalForm))
            {
                if (Questions.Any(q => q.SecondaryType.Equals(QuestionSecondaryType.VaccinePresentation)))
                {
                    var presentations = new List<string>() {" "};
                    // Unlike the earlier lists, presentations are used as stored, without a
                    // ToString conversion.
                    var presentationsList = _vaccinesRepository.Get()
                        .Where(v => v.VaccineTypeName == type &&
                                    (manufacturer == _generic || v.Manufacturer == manufacturer) &&
                                    v.DosesCount?.ToString() == doses &&
                                    v.PharmaceuticalForm == question.Value?.ToString())
                        .Select(v => v.Presentation).Distinct().OrderBy(v => v);
                    presentations.AddRange(presentationsList);

                    var nxtQuestion = Questions.FirstOrDefault(q =>
                        q.SecondaryType.Equals(QuestionSecondaryType.VaccinePresentation));
                    if (nxtQuestion.PickerItems == null)
                    {
                        nxtQuestion.PickerItems = new ObservableCollection<string>(presentations);
                    }
                    else
                    {
                        nxtQuestion.PickerItems.Clear();
                        presentations.ForEach(o => nxtQuestion.PickerItems.Add(o));
                    }

                    if (presentationsList.Count() == 1 && (string) nxtQuestion.Value !=
                        presentationsList.FirstOrDefault())
                    {
                        nxtQuestion.Value = presentationsList.FirstOrDefault();
                    }

                    SetSelectedIndex(
                        Questions.FirstOrDefault(q =>
                            q.SecondaryType.Equals(QuestionSecondaryType.VaccinePresentation)));
                    return;
                }
            }

            // For a presentation change, the sender's own value is used for the final match.
            if (question.SecondaryType.Equals(QuestionSecondaryType.VaccinePresentation))
            {
                presentation = question.Value?.ToString();
            }

            // The match needs all five answers to agree. A _generic manufacturer makes the
            // manufacturer condition pass for every row.
            var vaccineList = _vaccinesRepository.Get()
                .Where(v => v.VaccineTypeName == type &&
                            (manufacturer == _generic || v.Manufacturer == manufacturer) &&
                            v.DosesCount?.ToString() == doses && v.PharmaceuticalForm == pharmForm &&
                            v.Presentation == presentation);

            // Zero or several matching rows leave _vaccine and every auto-filled answer unchanged.
            if (vaccineList.Count() == 1)
            {
                var vaccine = vaccineList.FirstOrDefault();

                // Comparing Ids means that choosing the same vaccine again does not rewrite the
                // auto-filled answers or call UpdateQuestionList.
                if (vaccine?.Id != _vaccine?.Id)
                {
                    _vaccine = vaccine;

                    foreach (var autoFill in Questions.Where(q => q.IsFromVaccinationScheduleAuto))
                    {
                        // OnValueChanged is detached while each value is written, so these
                        // assignments do not invoke it. It is attached again only for cells that
                        // are not typing cells.
                        autoFill.ValueChanged -= OnValueChanged;

                        if (autoFill.SecondaryType.Equals(QuestionSecondaryType.VaccineMDVPDiscardTime))
                            autoFill.Value = _vaccine?.MultidoseVialPolicy;
                        else if (autoFill.SecondaryType.Equals(QuestionSecondaryType.VaccineAdministrationRoute))
                            autoFill.Value = _vaccine?.AdministrationRoute;
                        else if (autoFill.SecondaryType.Equals(QuestionSecondaryType.VaccineStorageTemperature))
                            autoFill.Value = _vaccine?.VaccineStorageTemperature;
                        else if (autoFill.SecondaryType.Equals(QuestionSecondaryType.VaccineSecondaryVolume))
                            autoFill.Value = _vaccine?.VaccineSecondaryVolume;
                        else if (autoFill.SecondaryType.Equals(QuestionSecondaryType.VaccineTertiaryVolume))
                            autoFill.Value = _vaccine?.VaccineTertiaryVolume;
                        else if (autoFill.SecondaryType.Equals(QuestionSecondaryType.VaccineDiluentStorageTemperature))
                            autoFill.Value = _vaccine?.DiluentStorageTemperature;
                        else if (autoFill.SecondaryType.Equals(QuestionSecondaryType.VaccineDiluentSecondaryVolume))
                            autoFill.Value = _vaccine?.DiluentSecondaryVolume;
                        else if (autoFill.SecondaryType.Equals(QuestionSecondaryType.VaccineDiluentTertiaryVolume))
                            autoFill.Value = _vaccine?.DiluentTertiaryVolume;
                        else if (autoFill.SecondaryType.Equals(QuestionSecondaryType.VaccineDiluentBundled))
                            autoFill.Value = _vaccine == null ? null : _vaccine.DiluentBundled?.ToLower() == "yes" ? 1.ToString() : 0.ToString();

                        if (!autoFill.IsTypingCell)
                        {
                            autoFill.ValueChanged += OnValueChanged;
                        }
                    }
                    
                    // This runs once, after every auto-filled answer has been written.
                    UpdateQuestionList();
                }
            }
        }
        
        /// <summary>
        /// The equipment type answer is read first, because the manufacturer step needs it as well.
        /// A change to any other field does nothing.
        /// </summary>
        protected virtual void OnEquipmentIdentifyingFieldChanged(object sender, EventArgs e)
        {
            var question = sender as QuestionViewModel;
            
            var type = Questions
                .FirstOrDefault(q => q.SecondaryType.Equals(QuestionSecondaryType.EquipmentType))?.Value?.ToString();
            
            if (question.SecondaryType.Equals(QuestionSecondaryType.EquipmentType))
            {
                // The current type is passed to SetUpEquipmentManufacturerQuestion.
                SetUpEquipmentManufacturerQuestion(type);
            }

            else if (question.SecondaryType.Equals(QuestionSecondaryType.EquipmentManufacturer))
            {
                var manufacturer = Questions
                    .FirstOrDefault(q => q.SecondaryType.Equals(QuestionSecondaryType.EquipmentManufacturer))?.Value?.ToString();
                
                // The current type and manufacturer are passed to SetUpEquipmentModelQuestion.
                SetUpEquipmentModelQuestion(type, manufacturer);
            }

            else if (question.SecondaryType.Equals(QuestionSecondaryType.EquipmentModel))
            {
                var model = Questions
                    .FirstOrDefault(q => q.SecondaryType.Equals(QuestionSecondaryType.EquipmentModel))?.Value?.ToString();
                
                // The model answer read from Questions is passed to FillPQSValues, with false as
                // the second argument.
                FillPQSValues(model, false);
            }
        }
    }
}
