/*
 * Fills equipment answers from catalogue data, tracks unsaved answer changes, and opens one table
 * row as a page of editable cells. FillPQSValues merges three equipment catalogues and looks up a
 * PQS number by model and manufacturer. It copies positive capacities and energy figures into the
 * matching questions, or blanks them and unlocks them when there is no match. OnValueChanged
 * refreshes the question list and compares question hashes with their baselines to announce
 * changes. NavigateToEditRowPage saves the page's questions, rebuilds Questions from the selected
 * row's child questions on a background task, then sets pickers and takes the row's baseline hash;
 * both handlers share the hash fields and the _isTabular flags.
 */
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using Xamarin.Forms;
using System.ComponentModel;
using Newtonsoft.Json;

namespace BRADAVEL.App.ViewModels
{
public partial class QuestionnairePageViewModel : BaseQuestionnaireComponentViewModel
{
    /// <summary>
    /// Each catalogue is projected to the same anonymous shape, with string.Empty for fields a
    /// catalogue lacks, so that Union can merge them. Union removes entries whose fields are all
    /// equal. The e004 and e005 lists are merged first, and the result is appended after the e003
    /// entries. Calling with no model clears the model answer, and clearManufacturer also clears
    /// the manufacturer answer.
    /// </summary>
    private void FillPQSValues(string model = null, bool clearManufacturer = false)
    {
            var eqList = _e003Repository.Get().Select(e3 => new
            {
                Manufacturer = e3.Manufacturer,
                Model = e3.Model,
                PQSNumber = e3.PQSNumber,
                RefrigeratorGrossStorageCapacity = e3.RefrigeratorGrossStorageCapacity,
                RefrigeratorNetStorageCapacity=e3.RefrigeratorNetStorageCapacity,
                FreezerNetStorageCapacity=e3.FreezerNetStorageCapacity,
                FreezerGrossStorageCapacity=e3.FreezerGrossStorageCapacity,
                NetStorageCapacity = string.Empty,
                EnergyConsumption=e3.EnergyConsumption,
                FreezeProtection = e3.FreezeProtection,
            }).Union(_e004Repository.Get().Select(e4 => new
            {
                Manufacturer = e4.Manufacturer,
                Model = e4.Model,
                PQSNumber = e4.PQSNumber,
                RefrigeratorGrossStorageCapacity = string.Empty,
                RefrigeratorNetStorageCapacity=string.Empty,
                FreezerNetStorageCapacity =string.Empty,
                FreezerGrossStorageCapacity=string.Empty,
                NetStorageCapacity = e4.VaccineNetStorageCapacity,
                EnergyConsumption=string.Empty,
                FreezeProtection = string.Empty
            }).Union(_e005Repository.Get().Select(e5 => new
            {
                Manufacturer = e5.Manufacturer,
                Model = e5.Model,
                PQSNumber = e5.PQSNumber,
                RefrigeratorGrossStorageCapacity=string.Empty,
                RefrigeratorNetStorageCapacity = string.Empty,
                FreezerNetStorageCapacity = string.Empty,
                FreezerGrossStorageCapacity =string.Empty,
                NetStorageCapacity = e5.NominalCapacity,
                EnergyConsumption = string.Empty,
                FreezeProtection = string.Empty
            })));

        var pqsq = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.PQSCode);


        var manufacturer = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.EquipmentManufacturer)?.Value?.ToString();
        // A blank manufacturer answer matches any manufacturer. FirstOrDefault takes the first hit
        // in union order, so e003 entries win over e004 and e005 entries. A null model matches
        // only entries whose Model is null.
        var pqsNumber = eqList.FirstOrDefault(eq=>eq.Model == model && (string.IsNullOrWhiteSpace(manufacturer) || eq.Manufacturer==manufacturer))?.PQSNumber;
        if(pqsq!=null)
            pqsq.Value = pqsNumber!=null?pqsNumber:"NA";

        var fgsq = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.GrossStorageFreezer);
        var fnsq = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.NetStorageFreezer);
        var rgsq = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.GrossStorageRefrigerator);
        var rnsq = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.NetStorageRefrigerator);
        var nscq = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.NetStorageCapacity);
        var ecq = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.EquipmentEnergyConsumption);
        var fpq = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.FreezeProtection);

        if (!string.IsNullOrWhiteSpace(pqsNumber))
        {
            // The second lookup goes by PQS number. If several entries share that number, the
            // first in union order supplies the values, even if it is not the entry matched by
            // model.
            var eq = eqList.FirstOrDefault(item => item.PQSNumber == pqsNumber);

            if (eq != null)
            {
                // Each field is copied only if it parses as a number greater than zero, using the
                // current culture. For example "120.5" is copied, while "", "0" or "n/a" leave the
                // question unchanged. An unchanged question keeps any value it had before.
                double dwert = 0;
                if(double.TryParse(eq.FreezerGrossStorageCapacity,out dwert))
                    if (dwert > 0)
                    {
                        if (fgsq != null)
                        {
                            fgsq.Value = eq.FreezerGrossStorageCapacity;
                            // Gross capacities and energy consumption are locked once filled from
                            // the catalogue. The net capacities stay editable.
                            fgsq.IsEnabled = false;
                        }
                    }

                dwert = 0;
                if (double.TryParse(eq.FreezerNetStorageCapacity, out dwert))
                    if (dwert > 0)
                    {
                        if (fnsq != null)
                        {
                            fnsq.Value = eq.FreezerNetStorageCapacity;
                        }
                    }

                dwert = 0;
                if (double.TryParse(eq.RefrigeratorGrossStorageCapacity, out dwert))
                    if(dwert>0)
                    {
                        if (rgsq != null)
                        {
                            rgsq.Value = eq.RefrigeratorGrossStorageCapacity;
                            rgsq.IsEnabled = false;
                        }
                    }

                dwert = 0;
                if (double.TryParse(eq.RefrigeratorNetStorageCapacity, out dwert))
                    if (dwert > 0)
                    {
                            if (rnsq != null)
                            {
                                rnsq.Value = eq.RefrigeratorNetStorageCapacity;
                            }
                    }

                dwert = 0;
                if (double.TryParse(eq.NetStorageCapacity, out dwert))
                    if (dwert > 0)
                    {
                        if (nscq != null)
                        {
                            nscq.Value = eq.NetStorageCapacity;
                        }
                    }

                dwert = 0;
                if (double.TryParse(eq.EnergyConsumption, out dwert))
                    if (dwert > 0)
                    {
                        if (ecq != null)
                        {
                            ecq.Value = eq.EnergyConsumption;
                            ecq.IsEnabled = false;
                        }
                    }

                // Freeze protection is copied whenever it is not blank, with no numeric check, and
                // its enabled state is not changed.
                if (fpq!=null && !string.IsNullOrWhiteSpace(eq.FreezeProtection))
                {
                    fpq.Value = eq.FreezeProtection;
                }
            }
        }
        else
        {
            // Every dependent answer is blanked. The gross, net and energy questions are
            // re-enabled so they can be typed in, while the enabled state of net storage capacity
            // and freeze protection is not changed.
            if (fgsq != null)
            {
                fgsq.Value = null;
                fgsq.IsEnabled = true;
            }

            if (fnsq != null)
            {
                fnsq.Value = null;
                fnsq.IsEnabled = true;
           }


            if (rgsq != null)
            {
                rgsq.Value = null;
                rgsq.IsEnabled = true;
            }

            if (rnsq != null)
            {
                rnsq.Value = null;
                rnsq.IsEnabled = true;
           }

            if (nscq != null)
            {
                nscq.Value = null;
            }

            if (fpq != null)
            {
                fpq.Value = null;
            }

            if (ecq != null)
            {
                ecq.Value = null;
                ecq.IsEnabled = true;
            }

            // Only a call without a model resets the identifying answers; a model with no
            // catalogue match keeps what the user chose.
            if (model == null)
            {
                if (clearManufacturer)
                {
                    var mq = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.EquipmentManufacturer);
                    if (mq != null)
                        mq.Value = null;
                }

                var moq = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.EquipmentModel);
                if (moq != null)
                    moq.Value = null;
            }
        }

    }

    /// <summary>
    /// A QuestionViewModel sender limits the refresh to its own code, and any other sender triggers
    /// a full refresh. Hashes are tracked only after initialisation.
    /// </summary>
    protected virtual void OnValueChanged(object sender, EventArgs e)
    {
        if (sender is QuestionViewModel qvmChanged)
        {
            UpdateQuestionList(qvmChanged.Code);
        }
        else
        {
            UpdateQuestionList();
        }

        if (_isInitialized)
        {
            // In row mode the current hash is updated only once the row page has finished loading,
            // so answers set while the cells are built do not count as edits.
            if (_isTabular && _isTabularInitialized)
            {
                _tabCurrentHash = GetQuestionsHash();
            }
            else if (!_isTabular)
            {
                _currentHash = GetQuestionsHash();
            }


            if (!IsEmpty)
            {
                // Only "True" is sent on "hasChanges"; the notice is never withdrawn here. In row
                // mode a difference in the main page hash also counts, since _currentHash was
                // taken when the row page opened.
                if (_currentHash != _initialHash || (_isTabular && _tabCurrentHash != _tabInitialHash))
                    MessagingCenter.Send(true.ToString(), "hasChanges");
            }
        }
    }

    private async void NavigateToEditRowPage(object sender, EventArgs e)
    {
        // The sender must be a QuestionViewModel for a table question, because its ids and the
        // SelectedRow index drive the rebuild below.
        var qvm = sender as QuestionViewModel;

        // A new list holds references to the page's questions, so clearing Questions below does
        // not empty the saved set.
        PreSavedQuestions = new List<QuestionViewModel> ();

        PreSavedQuestions.AddRange (Questions);

        // The hash is taken before Questions is cleared, so it reflects the main page's answers.
        _currentHash = GetQuestionsHash();

        Questions.Clear();
        _isTabular = true;

        _isFirstTime = _isSecondTime = true;
        IsBusy = true;
        // View model properties are set on a worker thread. Handler subscription and Questions.Add
        // are queued on the main thread.
        await Task.Run(() =>
        {

                QuestionnaireId = qvm.QuestionnaireId;
                QuestionnaireVersionId = qvm.QuestionnaireVersionId;
                SectionId = qvm.SectionId;
                SectionVersionId = qvm.SectionVersionId;
                // A blank child id becomes null so that it matches sections stored without one.
                RepeatableSectionChildId = string.IsNullOrWhiteSpace(qvm.RepeatableSectionChildId) ? null : qvm.RepeatableSectionChildId;
                ParentQuestionId = qvm.QuestionId;
                ParentQuestionVersionId = qvm.QuestionVersionId;

                if (qvm.SecondaryType == QuestionSecondaryType.VaccinationSchedule)
                {
                    // The row id is the dictionary key at the same position as SelectedRow in the
                    // dictionary's enumeration.
                    _vaccinationRowId = VaccinationScheduleRows.Keys.ElementAt(qvm.SelectedRow);
                }


                // Each of the three tables is indexed first by row and then by child-question
                // position. The selected row needs at least as many entries as there are child
                // questions.
                var rows = qvm.Rows[qvm.SelectedRow];
                var rowsParameters = qvm.CalculatorParameterRows[qvm.SelectedRow];
                var rowsCalculated = qvm.CalculatedValueRows[qvm.SelectedRow];

                var repo = BasePageViewModel.GetNewInstanceOf<IQuestionnaireRepository>();
                var questionnaire = repo.Get(QuestionnaireId, QuestionnaireVersionId);

                var section = questionnaire.Sections.SingleOrDefault(s => s.Id == SectionId && s.VersionId == SectionVersionId && s.RepeatableSectionChildId == RepeatableSectionChildId);
                // The title is set here for the loading phase and replaced by the parent
                // question's title once the cells are built.
                PageTitle = section.Code + " " + section.Title;


                var qParent = section.Questions.First(p => p.Id == ParentQuestionId && p.VersionId == ParentQuestionVersionId);


                // Sorting by Order fixes the column mapping: the n-th child question reads entry n
                // of the row.
                var questions = section.Questions.Where(p => p.ParentId == ParentQuestionId && p.ParentVersionId == ParentQuestionVersionId).OrderBy(ct => ct.Order).Distinct().ToList();
                // This query is lazy and is filtered again for each child question inside the
                // loop.
                var requirements = questionnaire.Requirements.Where(r => !string.IsNullOrEmpty(r.QuestionsEvolved));

                if (questions.Count > 0)
                {
                    Dictionary<QuestionnaireGlobalVariable, string> globalVariables = questionnaire.GetGlobalVariables();
                    int q_order = 1;
                    int rc = 0;
                    foreach (var q in questions)
                    {


                        // Null cells become empty strings before they reach the cell view model.
                        var rowValue = rows[rc] == null ? "" : rows[rc];
                        var rowCalcParams = rowsParameters[rc] == null ? "" : rowsParameters[rc];
                        var rowCalcValue = rowsCalculated[rc] == null ? "" : rowsCalculated[rc];

                        var qvmr = new QuestionViewModel(q, QuestionnaireId, QuestionnaireVersionId, SectionId, SectionVersionId, RepeatableSectionChildId, q.ApplicabilityFormula, rowValue, _navigationService, rowCalcValue, rowCalcParams, true, true, true, true);

                        // Cells are numbered from 1 in display order.
                        qvmr.Order = (q_order++).ToString();

                        // These four types are read-only cells; PQS code and freeze protection are
                        // filled by FillPQSValues.
                        qvmr.IsEnabled = !(new QuestionSecondaryType?[] { QuestionSecondaryType.SupplyChainParametersVaccineType, QuestionSecondaryType.StockStatusVaccineType, QuestionSecondaryType.PQSCode, QuestionSecondaryType.FreezeProtection }.Contains(qvmr.SecondaryType)) ? true : false;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (qvmr.IsVaccineIdentifyingField)
                            {
                                qvmr.ValueChanged += OnVaccineIdentifyingFieldChanged;
                            }
                            else if (qvmr.IsEquipmentIdentifyingField)
                            {
                                // An equipment type picker reacts as soon as its value changes.
                                // Other identifying fields, such as manufacturer and model, react
                                // only when typing has finished.
                                if(qvmr.SecondaryType==QuestionSecondaryType.EquipmentType)
                                    qvmr.ValueChanged+= OnEquipmentIdentifyingFieldChanged;
                                else
                                    qvmr.FinishedTyping += OnEquipmentIdentifyingFieldChanged;
                            }
                            else if (qvmr.IsTypingCell)
                            {
                                qvmr.FinishedTyping += OnValueChanged;
                            }
                            else
                            {
                                qvmr.FinishedTyping += OnValueChanged;
                            }


                        });

                        // Appending "," to both sides matches whole codes. With "Q10,Q2" as the
                        // list, code "Q1" looks for ",Q1," in ",Q10,Q2,", which is absent. The match
                        // ignores case.
                        var requirementsL = from r in requirements
                                            where Helpers.Utils.ListsQuestion(r.QuestionsEvolved, q.Code)
                                            select new RequirementViewModel(r) { ApplicabilityImpacted = r.ApplicabilityFormula?.ToLower().Contains(q.Code.ToLower()) ?? false, ScoreImpacted = r.ScoreFormula?.ToLower().Contains(q.Code.ToLower()) ?? false };

                        // Requirements are attached only when at least one requirement lists this
                        // question's code; otherwise the cell keeps the collection it was built
                        // with.
                        if (requirementsL.Any())
                        {
                            qvmr.Requirements = new ObservableCollection<RequirementViewModel>(requirementsL.Distinct());
                        }

                        // Placeholders in the label and description are replaced with the
                        // questionnaire's global variable values.
                        qvmr.Label = Helpers.Utils.ReplaceGlobalVariableNames(qvmr.Label, globalVariables);
                        qvmr.Description = Helpers.Utils.ReplaceGlobalVariableNames(qvmr.Description, globalVariables);


                        // Adds are queued in loop order, so cells appear in the sorted Order.
                        Device.BeginInvokeOnMainThread(() =>
                        {

                                Questions.Add(qvmr);

                        });

                        rc++;
                    }
                }

                // The row page is titled by the table question that owns the row.
                PageTitle = qParent.Title;

        });
        // The cells' Questions.Add calls were queued on the main thread; yielding lets them run
        // before the questions are read below.
        await Task.Yield();



        var vq = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.VaccineTypeName);
        if (vq != null)
        {
            var distinctVaccineNames = _vaccinesRepository.Get().Select(v => v.VaccineTypeName).OrderBy(v => v).Distinct();
            // The leading " " item gives the picker a blank choice ahead of the sorted vaccine
            // names.
            var plist = new ObservableCollection<string> { " " };
            foreach (string vn in distinctVaccineNames)
            {
                plist.Add(vn);
            }

            // The bound picker clears the answer when its items change, so the answer is put back.
            var value = vq.Value;
            vq.PickerItems = plist;
            vq.Value = value;

            SetSelectedIndex(vq);
        }


        var equipmentManufacturerQuestion = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.EquipmentManufacturer);

        if (equipmentManufacturerQuestion != null)
        {
            // The manufacturer picker is refilled on every opening, so items from an earlier row
            // do not build up.
            equipmentManufacturerQuestion.PickerItems.Clear();
            GetEquipmentManufacturers().ForEach(m => equipmentManufacturerQuestion.PickerItems.Add(m));
            SetUpEquipmentModelQuestion(equipmentManufacturerQuestion);
        }

        // A full refresh with no code runs over every cell once all of them exist.
        UpdateQuestionList();

        IsBusy = false;


        // The row baseline is taken after the pickers and the list refresh, so those adjustments
        // are not reported as changes. OnValueChanged compares _tabCurrentHash with this value.
        _tabInitialHash = GetQuestionsHash();
        _tabCurrentHash = _tabInitialHash;

        MessagingCenter.Send<string>("top", "ScrollTo");

        // This flag is set last, so value events raised during loading leave _tabCurrentHash
        // untouched.
        _isTabularInitialized = true;
        // The row page offers only OK and Cancel; Save and the page navigation buttons are hidden.
        ShowSave = false;
        ShowNext = false;
        ShowPrevious = false;
        ShowOk = true;
        ShowCancel = true;
        BackgroundColor = "#59C6B9";



    }

}
}
