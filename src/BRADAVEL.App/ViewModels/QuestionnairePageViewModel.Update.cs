/*
 * Writes the answers edited on a questionnaire page back into the stored section. When the
 * questionnaire is being saved or is still new, it also sets the questionnaire in progress and
 * starts recalculating applicability, requirement scores and completion percentages. Update walks
 * the page's Questions, matches each one to its stored counterpart by Id and VersionId, and
 * converts the answer by cell type into the string kept in Value; global-variable answers are also
 * pushed onto the questionnaire. The status step then checks the whole questionnaire for
 * supply-chain, stock-status and tracer questions, and each kind found adds its own section,
 * located by the properties at the end, to every recalculation phase. The phases run on a
 * background task, so Update returns before they finish.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    public partial class QuestionnairePageViewModel : BaseQuestionnaireComponentViewModel
    {
        /// <summary>
        /// Copies each on-screen answer into the stored section's question, then, only when saving
        /// or when the questionnaire is still new, marks it in progress and starts the
        /// recalculations. Always returns true.
        /// </summary>
        public bool Update(bool saveQuestionnaire)
        {
            foreach (var q in Questions)
            {
                // The match needs both Id and VersionId. It runs before the label check, so a
                // label with no stored counterpart yields null here without harm, because it is
                // skipped next.
                var dm = Section.Questions
                    .FirstOrDefault(p => p.Id == q.Id && p.VersionId == q.VersionId);

                if (q.CellType == QuestionAnswerType.Label) { continue; }

                dm.Date = DateTime.Now;
                dm.IsApplicable = q.IsApplicable;
                // An answer marked not applicable is cleared to null whatever the screen holds,
                // and its calculated value and calculator parameters are left as stored.
                if (!q.IsApplicable)
                {
                    dm.Value = null;
                    dm.IsApplicable = false;
                }
                else
                {
                    string val = null;
                    switch (q.CellType)
                    {
                        case QuestionAnswerType.Multiselect:
                            // With no options, val stays null and the stored value is cleared at
                            // the end of the switch.
                            if ((q.Options?.Any()).GetValueOrDefault())
                            {
                                // The Values, not the keys, of the checked options are joined in
                                // option order. For example, checked options with values A and C
                                // give "A|C", and nothing checked gives an empty string.
                                val = string.Join("|", q.Options.Where(p => p.Checked).Select(p => p.Value).ToArray());

                                // Stored options are matched to screen options by Value, and a
                                // stored option with no match is left unchecked.
                                dm.Options.ForEach(ro =>
                                    ro.Checked = q.Options
                                    .FirstOrDefault(o => o.Value == ro.Value)
                                    ?.Checked ?? false
                                );
                            }
                            break;
                        case QuestionAnswerType.Select:
                            if ((q.Options?.Any()).GetValueOrDefault())
                            {
                                // The screen holds the selected key, and the stored answer is that
                                // option's Value, or null when no key matches.
                                val = q.Options.FirstOrDefault(o => o.Key == q.Value?.ToString())
                                    ?.Value;
                                dm.Value = val;

                            }
                            break;
                        case QuestionAnswerType.TimeAndDate:
                            var datePart = q.ValueDatePart;
                            var timePart = q.ValueTimePart;
                            // The time of day is added to the date, converted with ToUniversalTime
                            // and formatted as yyyyMMddTHHmmss. For example, a local time of 14:30
                            // at UTC+2 ends in T123000.
                            var answer = datePart.Add(timePart);
                            val = answer.ToUniversalTime().ToString("yyyyMMddTHHmmss");
                            break;
                        case QuestionAnswerType.Date:
                            var dateValue = DateTime.Now;
                            // TryParse sets dateValue to its default on failure, so the current
                            // time is assigned again. An empty or unparsable answer therefore
                            // stores the time of this update.
                            if (!DateTime.TryParse(q.Value?.ToString(), out dateValue)) { dateValue = DateTime.Now; }
                            val = dateValue.ToUniversalTime().ToString("yyyyMMddTHHmmss");
                            break;
                        case QuestionAnswerType.Tabular:
                            if (!string.IsNullOrWhiteSpace(q.Value?.ToString()))
                            {
                                // The answer is a JSON array of rows, each row an array of cell
                                // strings.
                                var list = JsonConvert.DeserializeObject<List<List<string>>>(q.Value.ToString());
                                // Rows whose cells are all blank are dropped, as are rows with no
                                // cells. For example, [["a","b"],["",""]] keeps only the first
                                // row.
                                list.RemoveAll(r => r.All(c => string.IsNullOrWhiteSpace(c)));
                                if (list.Any())
                                {
                                    // The table's columns are the section questions whose ParentId
                                    // is this question's Id, sorted by Order, and cell index col
                                    // is read as the column at the same position.
                                    var columns = Section.Questions.Where(sq => sq.ParentId == q.Id).OrderBy(sq => sq.Order).ToList();
                                    // AnswerType is stored as the enum's integer written as a
                                    // string, hence the comparison with ((int)...).ToString().
                                    // Conversion runs only when at least one column is a select or
                                    // a multiselect.
                                    if (columns.Any(sq => sq.AnswerType == ((int)QuestionAnswerType.Select).ToString() || sq.AnswerType == ((int)QuestionAnswerType.Multiselect).ToString()) && list.Any() && list[0].Any())
                                    {
                                        foreach (var row in list)
                                        {
                                            // Every row is indexed up to columns.Count, so each
                                            // row must have at least as many cells as there are
                                            // columns, or the indexing throws.
                                            for (var col = 0; col < columns.Count; col++)
                                            {
                                                // Blank cells and cells that already contain '|' are
                                                // left as they are; any other cell holds keys to be
                                                // turned into option values.
                                                if (!string.IsNullOrWhiteSpace(row[col]) && row[col].IndexOf('|') < 0)
                                                {
                                                    if (columns[col].AnswerType == ((int)QuestionAnswerType.Multiselect).ToString())
                                                    {
                                                        // A multiselect cell holds keys separated by ';'.
                                                        // They become the matching option values joined by
                                                        // '|' in the column's option order, so "3;1" with
                                                        // keys 1→A and 3→C gives "A|C". Unknown keys are
                                                        // dropped.
                                                        var selectedOptions = string.Join("|", columns[col].Options.Where(o => row[col].Split(';').Contains(o.Key)).Select(o => o.Value));
                                                        row[col] = selectedOptions;
                                                    }
                                                    else if (columns[col].AnswerType == ((int)QuestionAnswerType.Select).ToString())
                                                    {
                                                        // A select cell holding a key that is not among the
                                                        // options becomes null.
                                                        var selectedOption = columns[col].Options.FirstOrDefault(o => o.Key == row[col])?.Value;
                                                        row[col] = selectedOption;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Rows are serialized again even when nothing was converted, so a
                                // table made only of blank rows is stored as [].
                                val = JsonConvert.SerializeObject(list);
                            }
                            else
                            {
                                // A blank answer is stored unchanged, and null stays null.
                                val = q.Value?.ToString();
                            }
                            break;
                        default:
                            // Other answer types store the answer's string form as it is.
                            val = q.Value?.ToString();
                            break;
                    }
                    dm.Value = val;
                    dm.CalculatedValue = q.CalculatedValue;
                    dm.CalculatorParameters = q.CalculatorParameters;
                }
                if (q.GlobalVariable.HasValue)
                {
                    // The global variable is keyed by the enum's name and receives the raw screen
                    // value, not the converted val. For a select this is the key, and it is set
                    // even when the answer is not applicable.
                    Questionnaire.SetGlobalVariable(q.GlobalVariable.ToString(), q.Value?.ToString());
                }
            }

            // A new questionnaire is promoted to in progress on any update, even without
            // saveQuestionnaire.
            if (saveQuestionnaire || Questionnaire.StatusCode == QuestionnaireStatus.New.Code)
            {
                Questionnaire.StatusCode = QuestionnaireStatus.InProgress.Code;
                Questionnaire.LastModified = DateTimeOffset.Now;
                // These flags look at every section of the questionnaire, not at which answers
                // changed. A questionnaire holding any of these questions therefore triggers the
                // matching recalculation on every update that reaches here.
                var recalculateSupplyChainParameters = Questionnaire.Sections.Any(s => s.Questions.Any(q => q.GlobalVariable == QuestionGlobalVariable.RefrigeratedStorageCapacity
                        || q.GlobalVariable == QuestionGlobalVariable.AmbientStorageCapacity
                        || q.GlobalVariable == QuestionGlobalVariable.UsesVaccineCarriers
                        || q.GlobalVariable == QuestionGlobalVariable.VaccineCarrierCapacity
                        || q.GlobalVariable == QuestionGlobalVariable.UsesColdChainEquipment
                        || q.GlobalVariable == QuestionGlobalVariable.ColdChainEquipmentCapacity
                        || q.GlobalVariable == QuestionGlobalVariable.VaccinesDosesPerYear
                ));
                var recalculateStockStatus = Questionnaire.Sections.Any(s => s.Questions.Any(q =>
                    q.GlobalVariable == QuestionGlobalVariable.StockStatusE
                    || q.GlobalVariable == QuestionGlobalVariable.StockStatusF
                    || q.GlobalVariable == QuestionGlobalVariable.StockStatusJ
                ));
                var resetTracers = Questionnaire.Sections.Any(s => s.Questions.Any(q => IsTracer(q.GlobalVariable)));

                // These three calls run synchronously on the calling thread, before the background
                // task starts.
                if (recalculateSupplyChainParameters)
                {
                    UpdateSupplyChainParameters();
                }

                if (recalculateStockStatus)
                {
                    UpdateStockStatus();
                }

                if (resetTracers)
                {
                    UpdateTracerQuestions();
                }

                // The message is set here at once so the busy state shows before the task is
                // scheduled; the task sets it again on the main thread.
                BusyMessage = _recalculatingApplicability;

                // The task is neither awaited nor stored, so Update returns while it runs. It
                // works in three phases: applicability, then requirement scores, then completion
                // percentages. Each phase covers the current section first, then each extra
                // section flagged above, before the next phase starts.
                Task.Run(() =>
                {
                    // Every BusyMessage change made inside the task goes through
                    // BeginInvokeOnMainThread.
                    Device.BeginInvokeOnMainThread(() => BusyMessage = _recalculatingApplicability);
                    Utils.CalculateQuestionApplicabilityForSection(this.QuestionnaireId, this.QuestionnaireVersionId, this.SectionId, this.SectionVersionId, this.RepeatableSectionChildId);

                    if (recalculateSupplyChainParameters)
                    {
                        // Extra sections are passed with a null repeatable child id. Their ids
                        // come from the properties below, which read the questionnaire again on
                        // each access.
                        Utils.CalculateQuestionApplicabilityForSection(this.QuestionnaireId, this.QuestionnaireVersionId, QUIT_MODULE_SUPPLY_CHAIN_PARAMETERS_SECTION_ID, QUIT_MODULE_SUPPLY_CHAIN_PARAMETERS_SECTION_VERSION_ID, null);
                    }
                    if (resetTracers)
                    {
                        Utils.CalculateQuestionApplicabilityForSection(this.QuestionnaireId, this.QuestionnaireVersionId, QUIT_MODULE_TRACERS_SECTION_ID, QUIT_MODULE_TRACERS_SECTION_VERSION_ID, null);
                    }
                    if (recalculateStockStatus)
                    {
                        Utils.CalculateQuestionApplicabilityForSection(this.QuestionnaireId, this.QuestionnaireVersionId, QUIT_MODULE_FORECASTING_SECTION_ID, QUIT_MODULE_FORECASTING_SECTION_VERSION_ID, null);
                    }

                    Device.BeginInvokeOnMainThread(() => BusyMessage = _updatingRequirementScores);
                    Utils.UpdateRequirementScoresForSection(this.QuestionnaireId, this.QuestionnaireVersionId, this.SectionId, this.SectionVersionId, this.RepeatableSectionChildId);
                    if (recalculateSupplyChainParameters)
                    {
                        Utils.UpdateRequirementScoresForSection(this.QuestionnaireId, this.QuestionnaireVersionId, QUIT_MODULE_SUPPLY_CHAIN_PARAMETERS_SECTION_ID, QUIT_MODULE_SUPPLY_CHAIN_PARAMETERS_SECTION_VERSION_ID, null);
                    }
                    if (resetTracers)
                    {
                        Utils.UpdateRequirementScoresForSection(this.QuestionnaireId, this.QuestionnaireVersionId, QUIT_MODULE_TRACERS_SECTION_ID, QUIT_MODULE_TRACERS_SECTION_VERSION_ID, null);
                    }
                    if (recalculateStockStatus)
                    {
                        Utils.UpdateRequirementScoresForSection(this.QuestionnaireId, this.QuestionnaireVersionId, QUIT_MODULE_FORECASTING_SECTION_ID, QUIT_MODULE_FORECASTING_SECTION_VERSION_ID, null);
                    }

                    Device.BeginInvokeOnMainThread(() => BusyMessage = _updatingPercentages);
                    Utils.UpdateCompletionPercentagesForSection(this.QuestionnaireId, this.QuestionnaireVersionId, this.SectionId, this.SectionVersionId, this.RepeatableSectionChildId);
                    if (recalculateSupplyChainParameters)
                    {
                        Utils.UpdateCompletionPercentagesForSection(this.QuestionnaireId, this.QuestionnaireVersionId, QUIT_MODULE_SUPPLY_CHAIN_PARAMETERS_SECTION_ID, QUIT_MODULE_SUPPLY_CHAIN_PARAMETERS_SECTION_VERSION_ID, null);
                    }
                    if (resetTracers)
                    {
                        Utils.UpdateCompletionPercentagesForSection(this.QuestionnaireId, this.QuestionnaireVersionId, QUIT_MODULE_TRACERS_SECTION_ID, QUIT_MODULE_TRACERS_SECTION_VERSION_ID, null);
                    }
                    if (recalculateStockStatus)
                    {
                        Utils.UpdateCompletionPercentagesForSection(this.QuestionnaireId, this.QuestionnaireVersionId, QUIT_MODULE_FORECASTING_SECTION_ID, QUIT_MODULE_FORECASTING_SECTION_VERSION_ID, null);
                    }

                    // The menu shows the new percentages once they are stored.
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(new object(), "UpdatePercentages"));
                });
            }

            // The result does not reflect the background recalculation, which may still be
            // running.
            return true;
        }

        /// <summary>
        /// The sections the recalculations in Update revisit, read from the loaded questionnaire:
        /// each is the first section holding the question the module is built around, found as
        /// HandleSaveQuestions finds it. Null when the questionnaire has no such section.
        /// </summary>
        string QUIT_MODULE_SUPPLY_CHAIN_PARAMETERS_SECTION_ID => Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => q.IsSupplyChainParameters))?.Id;
        /// <summary>
        /// Id and VersionId are found with the same predicate, so each pair names one section.
        /// Every access scans the sections again.
        /// </summary>
        string QUIT_MODULE_SUPPLY_CHAIN_PARAMETERS_SECTION_VERSION_ID => Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => q.IsSupplyChainParameters))?.VersionId;
        /// <summary>
        /// These use the same IsTracer test as resetTracers in Update, so whenever that flag is
        /// set, these two are not null.
        /// </summary>
        string QUIT_MODULE_TRACERS_SECTION_ID => Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => IsTracer(q.GlobalVariable)))?.Id;
        string QUIT_MODULE_TRACERS_SECTION_VERSION_ID => Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => IsTracer(q.GlobalVariable)))?.VersionId;
        string QUIT_MODULE_FORECASTING_SECTION_ID => Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => q.IsStockStatus))?.Id;
        string QUIT_MODULE_FORECASTING_SECTION_VERSION_ID => Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => q.IsStockStatus))?.VersionId;
    }
}
