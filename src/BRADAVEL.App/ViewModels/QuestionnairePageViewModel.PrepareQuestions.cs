/*
 * Builds the page's question view models for the current section of a questionnaire loaded from
 * the repository. Formula inputs are gathered from the whole questionnaire first. Each question of
 * the section is then numbered and given the requirements that name its code. Tabular questions
 * have their stored JSON rows parsed, reshaped and written back. Vaccination schedule tables key
 * each row by a new Guid in VaccinationScheduleRows and pair supply-chain and stock-status rows
 * with that key by position, and their AddRow and DeleteRow handlers keep these maps in step. Each
 * question is then wired to the page's change handlers and queued for adding to Questions on the
 * main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Prism.Navigation;
using BRADAVEL.App.Data;
using BRADAVEL.App.Domain.Entities;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Views;
using BRADAVEL.ScoreFormula;
using Xamarin.Forms;
using Question = BRADAVEL.App.Model.Question;
using QuestionAnswerType = BRADAVEL.App.Model.QuestionAnswerType;
using QuestionSecondaryType = BRADAVEL.App.Model.QuestionSecondaryType;
using Questionnaire = BRADAVEL.App.Model.Questionnaire;
using QuestionnaireSection = BRADAVEL.App.Model.QuestionnaireSection;
using QuestionnaireGlobalVariable = BRADAVEL.App.Model.QuestionnaireGlobalVariable;

namespace BRADAVEL.App.ViewModels
{
    public partial class QuestionnairePageViewModel : BaseQuestionnaireComponentViewModel
    {
        public void PrepareQuestions()
        {
            // The repository is disposed at the end of the method, after every read of the
            // questionnaire, including the searches for supply-chain and stock-status questions.
            var questionnaireRepository = GetNewInstanceOf<IQuestionnaireRepository>();
            var questionnaire = questionnaireRepository.Get(QuestionnaireId);
            // All resources are loaded once and used only to set HasRequirementResources for each
            // question.
            var resources = GetNewInstanceOf<IResourcesRepository>().Get();

            // The section is matched on id, version and copy id, so each copy of a repeatable
            // section opens its own questions. If none matches, the question query below fails.
            var section = questionnaire.Sections.SingleOrDefault(InQuestionnaireSection);

            // The list is replaced on each call, so values from an earlier preparation are not
            // kept.
            AllQuestionValues = new List<FormulaEntity>();
            // Values are gathered from every section, not only this one, so formulas can refer to
            // questions elsewhere in the questionnaire.
            AllQuestionValues.AddRange(
                questionnaire.Sections
                    .SelectMany(x => x.Questions)
                    .OrderBy(x => x.Order)
                    .ToList()
                    .GetQuestionValues(questionnaire.GetGlobalVariables()));

            // The questionnaire's full requirement list is used both to find the matches for a
            // question and to look up their head requirements.
            var requirements = questionnaire.Requirements;


            // Table columns are answered in the row editor, not as questions of their own.
            var questions = section.Questions
                .Where(q => q.IsVisible && !q.IsFromTabular)
                .OrderBy(q => q.Order)
                .Select(q => GetQuestionViewModel(q)).ToList();

            // All three maps are replaced on each call, so keys from an earlier preparation are
            // dropped and schedule rows get new keys below.
            VaccinationScheduleRows = new Dictionary<Guid, List<string>>();
            SupplyChainRows = new Dictionary<Guid, List<string>>();
            StockStatusRows = new Dictionary<Guid, List<string>>();

            // When no question is visible, the loop is skipped and nothing is numbered, wired to
            // events or added to Questions.
            if (questions.Any(x => x.IsVisible))
            {
                // Used below to replace global variable names in labels, descriptions and option
                // keys.
                var globalVariables = questionnaire.GetGlobalVariables();
                // Running counters for the display labels. The number counts top-level questions
                // and the letter counts sub-questions under the current parent.
                var number = 0;
                var letter = 0;

                // Holds the last top-level question seen, so a new one can be told apart from it.
                QuestionViewModel visibleParentQuestion = null;

                #region Questions

                foreach (var q in questions)
                {
                    if (q.IsVisible)
                    {
                        //Checks if there no parent question and if the question is not the same as visibleParentQuestion
                        //This condition evaluates to true everytime its reading question which is not sub question
                        if (q.ParentQuestionId == null)
                        {
                            // A top-level question that differs from the previous one restarts the
                            // letter count, so its sub-questions begin again at letter index 1.
                            if (q.Id != visibleParentQuestion?.Id)
                            {
                                letter = 0;
                            }
                        }

                        // Sub-questions leave this unchanged, so it keeps pointing at their
                        // top-level question.
                        visibleParentQuestion = (q.ParentQuestionId == null) ? q : visibleParentQuestion;

                        if (q.ParentQuestionId == null)
                        {
                            // Worked example: top-level A, sub-questions B and C, then top-level
                            // D. A gets "1", B and C get letter indexes 1 and 2, and D gets "2".
                            // Order is overwritten with this label after the list was already
                            // sorted, and invisible questions keep their stored Order.
                            q.Order = (++number).ToString();
                        }
                        else
                        {
                            q.Order = $"{Utils.NumberToLetter(++letter)}".ToString();
                            q.IsSubQuestion = true;
                        }
                    }

                    // Preparing Requirements
                    if (requirements.Any())
                    {
                        // This and all later steps run for every question, visible or not. A
                        // requirement matches when its QuestionsEvolved list names this question's
                        // code, compared as in NavigateToEditRowPage.
                        var requirementsFromQuestion = requirements.Where(r => !string.IsNullOrEmpty(r.QuestionsEvolved) &&
                            Utils.ListsQuestion(r.QuestionsEvolved, q.Code));

                        // Each matched requirement is wrapped in a RequirementViewModel for
                        // display. The raw matches are kept for the resource check below.
                        var requirementsFromQuestionParsed =
                            requirementsFromQuestion.Select(r => new RequirementViewModel(r)).ToList();

                        if (requirementsFromQuestionParsed != null)
                        {
                            var newParents = new List<RequirementViewModel>();

                            // For each top-level code among the matches, the list's head
                            // requirement is added. The head is the one whose Name equals its
                            // Code, compared case-insensitively in the current culture. It is
                            // skipped if an entry with that code is already present.
                            foreach (var parentListCode in requirementsFromQuestionParsed.Where(x =>
                                x.ParentId == null).Select(x => x.Code).Distinct())
                            {
                                if (!newParents.Any(x => x.Code == parentListCode))
                                {
                                    // The head is searched in the whole questionnaire, not only
                                    // among the matches, so a question that names only child
                                    // requirements still shows their list head.
                                    var parent = requirements.FirstOrDefault(x =>
                                        x.Code == parentListCode && string.Equals(x.Name, x.Code,
                                            StringComparison.CurrentCultureIgnoreCase));

                                    if (parent != null &&
                                        !requirementsFromQuestionParsed.Any(x => x.Code == parent.Code))
                                    {
                                        newParents.Add(new RequirementViewModel(parent));
                                    }
                                }
                            }

                            requirementsFromQuestionParsed.AddRange(newParents);
                            // The heads are merged into the matches and the list is sorted by Code
                            // with SortComparer, so each head sits among its list's entries by
                            // code.
                            requirementsFromQuestionParsed = requirementsFromQuestionParsed.Distinct()
                                .OrderBy(r => r.Code, new SortComparer()).ToList();

                            q.Requirements = new ObservableCollection<RequirementViewModel>(
                                requirementsFromQuestionParsed);

                            // True when a resource from the resources repository has an id listed
                            // by a requirement that names this question. Added head requirements
                            // are not counted, because the join reads requirementsFromQuestion
                            // rather than the parsed list.
                            q.HasRequirementResources = resources.Join(
                                    requirementsFromQuestion.SelectMany(y => y.Resources.Select(r => r.ResourceId)),
                                    x => x.Id,
                                    x => x, (x, y) => x)
                                .Any();
                        }
                    }

                    switch (q.CellType)
                    {
                        case QuestionAnswerType.Tabular:
                        {
                            // Rows can be added only to ordinary tables and to vaccination
                            // schedules of an orphan questionnaire. Stock status and supply-chain
                            // tables never allow it.
                            q.TabularCanAdd = !(q.IsStockStatus || q.IsSupplyChainParameters ||
                                                (q.IsVaccinationSchedule && !questionnaire.IsOrphan));

                            // Editing is blocked only for vaccination schedules in a questionnaire
                            // that is not orphan.
                            q.TabularCanEdit = !q.IsVaccinationSchedule ||
                                               (q.IsVaccinationSchedule && questionnaire.IsOrphan);

                            // Deleting follows the same rule as adding.
                            q.TabularCanDelete = q.TabularCanAdd;

                            // Headers come from every child of the table, hidden ones included, in
                            // Order. A title that repeats appears once.
                            var columnHeaders = section.Questions
                                .Where(x => x.ParentId == q.Id)
                                .OrderBy(x => x.Order)
                                .Select(x => x.Title)
                                .Distinct()
                                .ToList();
                            q.ColumnHeaders = columnHeaders;

                            // Counts the position of each child column, so the hidden-column
                            // indexes line up with the children in Order.
                            var index = 0;
                            var invisibleColumnsIndex = new List<int>();
                            // Each index is a position among this question's children in Order.
                            // Hidden children and Multiselect children are hidden columns.
                            foreach (var tabularQuestion in section.Questions
                                .Where(x => x.ParentId == q.Id)
                                .OrderBy(x => x.Order))
                            {
                                if (!tabularQuestion.IsVisible ||
                                    tabularQuestion.AnswerType == ((int) QuestionAnswerType.Multiselect).ToString())
                                {
                                    invisibleColumnsIndex.Add(index);
                                }

                                index++;
                            }

                            q.InvisibleColumnsIndexes = invisibleColumnsIndex;

                            var calculatedValueRows = new List<List<string>>();
                            var calculatorParametersRows = new List<List<string>>();
                            List<List<string>> valueRows;

                            // A blank answer gives no rows. Otherwise Value is JSON of rows of
                            // cells, for example [["a","b"],["c","d"]] for two rows of two cells.
                            // Unreadable JSON also gives no rows.
                            if (string.IsNullOrWhiteSpace(q.Value?.ToString()))
                            {
                                valueRows = new List<List<string>>();
                            }
                            else
                            {
                                try
                                {
                                    valueRows =
                                        JsonConvert
                                            .DeserializeObject<List<List<string>>>(q.Value?.ToString());
                                }
                                catch
                                {
                                    valueRows = new List<List<string>>();
                                }
                            }

                            // Stored calculated values are used as they are. Unreadable JSON
                            // leaves the list empty.
                            if (!string.IsNullOrWhiteSpace(q.CalculatedValue))
                            {
                                try
                                {
                                    calculatedValueRows =
                                        JsonConvert
                                            .DeserializeObject<List<List<string>>>(q.CalculatedValue);
                                }
                                catch
                                {
                                    //ignored
                                }
                            }
                            else
                            {
                                // With no stored calculated values, a blank grid of the same shape
                                // as the answer is built. For example, rows ["a","b"] and ["c"]
                                // give ["",""] and [""].
                                foreach (var valueRow in valueRows)
                                {
                                    var calculatedRow = new List<string>();

                                    foreach (var value in valueRow)
                                    {
                                        calculatedRow.Add(String.Empty);
                                    }

                                    calculatedValueRows.Add(calculatedRow);
                                }
                            }

                            // Calculator parameters follow the same rule: they are parsed when
                            // stored, and otherwise a blank grid shaped like the answer rows is
                            // built.
                            if (!string.IsNullOrWhiteSpace(q.CalculatorParameters))
                            {
                                try
                                {
                                    calculatorParametersRows =
                                        JsonConvert
                                            .DeserializeObject<List<List<string>>>(q.CalculatorParameters);
                                }
                                catch
                                {
                                    //ignored
                                }
                            }
                            else
                            {
                                foreach (var valueRow in valueRows)
                                {
                                    var calculatedRow = new List<string>();

                                    foreach (var value in valueRow)
                                    {
                                        calculatedRow.Add(String.Empty);
                                    }

                                    calculatorParametersRows.Add(calculatedRow);
                                }
                            }

                            // Option conversion runs only when at least one cell holds text, so an
                            // all-blank table is left unchanged.
                            if (valueRows.Any())
                            {
                                if (valueRows.SelectMany(x => x).Any(x => !string.IsNullOrWhiteSpace(x)))
                                {
                                    var valueQuestions = section.Questions
                                        .Where(x => x.ParentId == q.Id)
                                        .OrderBy(x => x.Order)
                                        .ToList();

                                    // Each row is indexed up to the number of child columns, so
                                    // every row must have at least that many cells. Extra cells
                                    // are left unchanged.
                                    if (valueQuestions.Any(x => x.AnswerType == ((int) QuestionAnswerType.Multiselect).ToString() || x.AnswerType == ((int) QuestionAnswerType.Select).ToString()) &&
                                        valueRows.Any() && valueRows[0].Any())
                                    {
                                        foreach (var row in valueRows)
                                        {
                                            for (var col = 0; col < valueQuestions.Count; col++)
                                            {
                                                if (!string.IsNullOrWhiteSpace(row[col]) &&
                                                    ((int) QuestionAnswerType.Multiselect).ToString() ==
                                                    valueQuestions[col].AnswerType)
                                                {
                                                    var tabularQuestion = valueQuestions[col];

                                                    // Multiselect cells hold semicolon-separated keys
                                                    // and become semicolon-joined option values in the
                                                    // Options order. For example, "k2;k1" gives k1's
                                                    // value then k2's. Keys with no matching option are
                                                    // dropped.
                                                    var mergedLabel = string.Join(";",
                                                        tabularQuestion.Options
                                                            .Where(x => row[col].Split(new string[] {";"},
                                                                StringSplitOptions.None).Contains(x.Key))
                                                            .Select(x => x.Value));

                                                    row[col] = mergedLabel;

                                                    continue;
                                                }

                                                if (!string.IsNullOrWhiteSpace(row[col]) &&
                                                    ((int) QuestionAnswerType.Select).ToString() ==
                                                    valueQuestions[col].AnswerType)
                                                {
                                                    // A Select cell is stored as the option value
                                                    // (Update) and edited as its key. A value with no
                                                    // matching option becomes null.
                                                    var opt = valueQuestions[col].Options
                                                        .FirstOrDefault(x => x.Value == row[col])?.Key;
                                                    row[col] = opt;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The view shows the converted rows: option values for Multiselect
                            // columns and keys for Select columns.
                            q.Rows = valueRows;
                            // Rows were changed in place, so the stored Value now holds option
                            // values for Multiselect columns. A blank or unreadable answer is
                            // stored as an empty JSON list.
                            q.Value = JsonConvert.SerializeObject(valueRows);

                            q.CalculatorParameterRows = calculatorParametersRows;
                            // Parameters and calculated values are written back as re-serialized
                            // JSON, so a missing or unreadable entry is stored as the blank grid
                            // or empty list built above.
                            q.CalculatorParameters = JsonConvert.SerializeObject(calculatorParametersRows);

                            q.CalculatedValueRows = calculatedValueRows;
                            q.CalculatedValue = JsonConvert.SerializeObject(calculatedValueRows);

                            // Every tabular question opens this page's row editor for an edited
                            // row.
                            q.EditRow += NavigateToEditRowPage;

                            if (q.SecondaryType == QuestionSecondaryType.VaccinationSchedule)
                            {
                                // Only the first supply-chain question and the first stock-status
                                // question in the whole questionnaire are read, from any section.
                                var supplyChainQuestion = questionnaire.Sections.SelectMany(x => x.Questions)
                                    .FirstOrDefault(x => x.IsSupplyChainParameters);

                                // A missing question, a missing value or a JSON null gives an
                                // empty list, so no supply-chain rows are paired.
                                var supplyChainData = (supplyChainQuestion?.Value == null)
                                    ? new List<List<string>>()
                                    : JsonConvert
                                        .DeserializeObject<List<List<string>>>(supplyChainQuestion.Value) ?? new List<List<string>>();

                                var stockStatusData = questionnaire.Sections.SelectMany(x => x.Questions)
                                    .FirstOrDefault(x => x.IsStockStatus);

                                List<List<string>> stockStatus;
                                // Stock status rows are read the same way: a missing question, a
                                // missing value or a JSON null gives an empty list.
                                if (stockStatusData?.Value != null)
                                {
                                    stockStatus = JsonConvert
                                        .DeserializeObject<List<List<string>>>(stockStatusData.Value) ?? new List<List<string>>();
                                }
                                else
                                {
                                    stockStatus = new List<List<string>>();
                                }

                                for (var r = 0; r < valueRows.Count; r++)
                                {
                                    // Each row gets a fresh key. Keys are inserted in row order,
                                    // and the delete handler depends on that order.
                                    var guid = Guid.NewGuid();

                                    // The map holds the same row list objects as q.Rows, so edits
                                    // made through one are seen through the other.
                                    VaccinationScheduleRows[guid] = valueRows[r];

                                    if (supplyChainQuestion != null && r < supplyChainData.Count)
                                    {
                                        // Supply-chain rows are paired with schedule rows by
                                        // position. A schedule row with no supply-chain row at
                                        // its index gets no entry.
                                        SupplyChainRows[guid] = supplyChainData[r];
                                    }

                                    if (stockStatusData != null && r < stockStatus.Count)
                                    {
                                        // Stock status rows are paired by position in the same way
                                        // as supply-chain rows.
                                        StockStatusRows[guid] = stockStatus[r];
                                    }
                                }

                                q.AddRow += (o, e) =>
                                {
                                    // OnAddRow has appended a blank row. It gets a key of its own
                                    // and is opened in this page's row editor like an edited row.
                                    var question = (QuestionViewModel) o;
                                    // The appended row is the last one, so its index is Count
                                    // minus one.
                                    question.SelectedRow = question.Rows.Count - 1;
                                    VaccinationScheduleRows[Guid.NewGuid()] = question.Rows[question.SelectedRow];
                                    NavigateToEditRowPage(o, e);
                                };

                                q.DeleteRow += (o, e) =>
                                {
                                    // The sender is the question (OnRemoveRow). Its SelectedRow is
                                    // the removed row's position in the key sequence, as in
                                    // VaccinationScheduleRow_OnRowDeleted. The map is rebuilt
                                    // without the key, because a removed key's slot would take the
                                    // next added key and the keys would no longer follow the rows.
                                    Guid key = VaccinationScheduleRows.Keys.ElementAt(((QuestionViewModel) o).SelectedRow);

                                    // SupplyChainRows and StockStatusRows are looked up by key, so
                                    // removing the entry there is enough.
                                    VaccinationScheduleRows = VaccinationScheduleRows.Where(r => r.Key != key).ToDictionary(r => r.Key, r => r.Value);
                                    SupplyChainRows.Remove(key);
                                    StockStatusRows.Remove(key);
                                };
                            }

                            break;
                        }
                    }

                    // Global variable names in the label and description are replaced for visible
                    // and hidden questions alike.
                    q.Label = Utils.ReplaceGlobalVariableNames(q.Label, globalVariables);
                    q.Description = Utils.ReplaceGlobalVariableNames(q.Description, globalVariables);

                    if (q.Options?.Any() ?? false)
                    {
                        foreach (var option in q.Options)
                        {
                            // Only option keys are rewritten. Option values are left as they are.
                            option.Key = Utils.ReplaceGlobalVariableNames(option.Key, globalVariables);
                        }
                    }

                    // Tracer questions are read-only unless the questionnaire is orphan, and PQS
                    // code questions are always read-only.
                    if ((!questionnaire.IsOrphan && q.IsTracerQuestion) ||
                        q.SecondaryType == QuestionSecondaryType.PQSCode)
                        q.IsEnabled = false;

                    // An answer re-runs the formulas and marks the page changed, as the row
                    // editor's cells do: typing cells when typing ends, the others on each change.
                    if (q.IsVaccineIdentifyingField)
                        q.ValueChanged += OnVaccineIdentifyingFieldChanged;
                    else if (q.IsTypingCell)
                        q.FinishedTyping += OnValueChanged;
                    else
                        q.ValueChanged += OnValueChanged;

                    // Questions is bound to the page, so each add is queued to the UI thread. The
                    // items can appear in Questions after this method returns.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Questions.Add(q);
                    });
                }

                #endregion
            }

            // Disposed here, after the last read of the questionnaire entities.
            questionnaireRepository.Dispose();
        }
    }
}
