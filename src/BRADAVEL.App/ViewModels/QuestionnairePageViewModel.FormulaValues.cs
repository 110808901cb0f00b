/*
 * Collects the answers on this questionnaire page into the shared AllQuestionValues list as
 * FormulaEntity records keyed by lowercased question code, for score formulas to read. Old entries
 * for the page's codes are removed first, then plain questions add entries by answer type and
 * tabular questions expand their JSON grid into one entry per row per child question. When the
 * page asks for a vaccine type, the matching row of a supply-chain or vaccination-schedule table
 * is looked up and its cells are published under the table's child codes. Small helpers list
 * equipment manufacturers, test sections, build question view models and drop vaccination schedule
 * rows.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using BRADAVEL.ScoreFormula;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    public partial class QuestionnairePageViewModel : BaseQuestionnaireComponentViewModel
    {
        /// <summary>
        /// Works by mutating AllQuestionValues in place rather than returning a result, so entries
        /// for other pages survive while entries for this page's codes are replaced. Answers may
        /// end up empty, and PossibleValues is filled only for option-based types.
        /// </summary>
        public void GetQuestionViewModelValues()
        {
            foreach (QuestionViewModel q in Questions)
            {
                // The case-insensitive match means a stored "Q1" is removed by a question coded
                // "q1", so running this again after edits leaves no duplicates.
                AllQuestionValues.RemoveAll(qt => string.Equals(qt.Code, q.Code, StringComparison.CurrentCultureIgnoreCase));
                // A question with a GlobalVariable is also published under that name further down,
                // so its old alias entry must go too.
                if (q.GlobalVariable != null)
                    AllQuestionValues.RemoveAll(qt => string.Equals(qt.Code, q.GlobalVariable.ToString(), StringComparison.CurrentCultureIgnoreCase));
            }

            // Tabular questions are skipped here because their Value is a JSON grid, handled by
            // the later loop.
            foreach (QuestionViewModel q in Questions.Where(qt => qt.CellType != QuestionAnswerType.Tabular))
            {
                List<string> valueList = new List<string>();
                List<string> possibleAnswers = new List<string>();

                switch (q.CellType)
                {
                    case QuestionAnswerType.Boolean:
                    case QuestionAnswerType.Trinean:
                        // A blank boolean or trinean answer becomes "0", so formulas always see
                        // exactly one value for these types.
                        valueList.Add(string.IsNullOrWhiteSpace(q.Value?.ToString()) ? "0" : q.Value.ToString());
                        break;
                    case QuestionAnswerType.Multiselect:
                        // Only checked options count as answers, while every option is a possible
                        // value; both are lowercased so they compare directly.
                        q.Options?.Where(o => o.Checked).ForEach(o => valueList.Add(o.Value?.ToLower()));
                        q.Options?.ForEach(o => possibleAnswers.Add(o.Value.ToLower()));
                        break;
                    case QuestionAnswerType.Select:
                        // Value holds the chosen option's Key, which is mapped to that option's
                        // Value text; if no key matches, the null-conditional yields null and that
                        // null is what gets added.
                        if (!string.IsNullOrWhiteSpace(q.Value?.ToString()))
                            valueList.Add(q.Options.FirstOrDefault(o => o.Key == q.Value.ToString())?.Value.ToLower());
                        q.Options?.ForEach(o => possibleAnswers.Add(o.Value.ToLower()));
                        break;
                    case QuestionAnswerType.TimeAndDate:
                        var datepart = q.ValueDatePart;
                        var timepart = q.ValueTimePart;

                        // The date part plus the time-of-day part gives one moment, converted to
                        // UTC so the stamp does not depend on the device time zone; ToLower turns
                        // the literal T separator into t.
                        var date = datepart.Add(timepart);
                        valueList.Add(date.ToUniversalTime().ToString("yyyyMMddTHHmmss").ToLower());
                        break;
                    case QuestionAnswerType.Date:
                        // An empty or unparsable value leaves the answer list empty instead of
                        // throwing.
                        if (DateTime.TryParse(q.Value?.ToString(), out var p))
                            valueList.Add(p.ToUniversalTime().ToString("yyyyMMddTHHmmss").ToLower());
                        break;
                    default:
                        // A null Value gives an entity with no answers rather than no entity.
                        if (q.Value != null)
                            valueList.Add(q.Value.ToString().ToLower());
                        break;
                }

                AllQuestionValues.Add(new FormulaEntity() { Answers = valueList, PossibleValues = possibleAnswers, Code = q.Code.ToLower(), AnswerType = (int)q.CellType });

                if (q.GlobalVariable != null)
                {
                    // Both entities reference the same two list instances, so the alias always
                    // carries identical answers.
                    AllQuestionValues.Add(new FormulaEntity() { Answers = valueList, PossibleValues = possibleAnswers, Code = q.GlobalVariable.ToString().ToLower(), AnswerType = (int)q.CellType });
                }
            }

            // Value is a JSON array of rows, each row a list of cell strings whose positions
            // follow the child questions' Order.
            foreach (QuestionViewModel pq in Questions.Where(qt => qt.CellType == QuestionAnswerType.Tabular && !string.IsNullOrWhiteSpace(qt?.Value?.ToString())))
            {
                var answers = JsonConvert.DeserializeObject<List<List<string>>>(pq.Value.ToString());
                // A grid whose cells are all blank is skipped, so any existing entries for its
                // children stay as they were.
                if (answers.Any(r => r.Any(v => !string.IsNullOrWhiteSpace(v))))
                {
                    // Children are read from the repository copy of the questionnaire, matched by
                    // ParentId and sorted by Order, so column cix lines up with the child at that
                    // position; the third child by Order reads answers[rix][2].
                    var childQuestions = GetNewInstanceOf<IQuestionnaireRepository>().Get(QuestionnaireId).Sections.SelectMany(s => s.Questions).Where(q => q.ParentId == pq.Id).OrderBy(q => q.Order).ToList();
                    // Child entries are cleared once, before any row is added, so after the loops
                    // each child code has one entry per row.
                    AllQuestionValues.RemoveAll(e => childQuestions.Select(q => q.Code.ToLower()).Contains(e.Code.ToLower()));

                    // Rows go in row-major order: for 2 rows and 3 children, six entities are
                    // added, row 0 columns 0 to 2 and then row 1 columns 0 to 2. Every row needs
                    // at least as many cells as there are children.
                    for (int rix = 0; rix < answers.Count; rix++)
                    {
                        for (int cix = 0; cix < childQuestions.Count; cix++)
                        {
                            var q = childQuestions[cix];
                            var valueList = new List<string>();
                            var possibleAnswers = new List<string>();

                            // Enum.Parse accepts a numeric string, and the int.Parse below
                            // requires one, so the stored AnswerType must be the enum's number as
                            // text.
                            var t = Enum.Parse(typeof(QuestionAnswerType), q.AnswerType);

                            // The switch is the only body of this pattern check; the entity below
                            // is added whether or not it matched.
                            if (t is QuestionAnswerType answerType)

                                switch (answerType)
                                {
                                    case QuestionAnswerType.Boolean:
                                    case QuestionAnswerType.Trinean:
                                        {
                                            valueList.Add(string.IsNullOrWhiteSpace(answers[rix][cix]) ? "0" : answers[rix][cix]);
                                        }
                                        break;
                                    case QuestionAnswerType.Multiselect:

                                        // Leaving here skips the option list too, so a blank
                                        // multiselect cell yields no answers and no possible
                                        // values.
                                        if (string.IsNullOrWhiteSpace(answers[rix][cix])) break;

                                        // Multiselect cells hold the chosen values joined by '|'.
                                        // They are lowercased to match the possible values.
                                        valueList.AddRange(answers[rix][cix].Split('|').Select(v => v.ToLower()));
                                        q.Options.ForEach(o => possibleAnswers.Add(o.Value.ToLower()));

                                        break;
                                    case QuestionAnswerType.Select:
                                        {
                                            if (!string.IsNullOrWhiteSpace(answers[rix][cix])) valueList.Add(answers[rix][cix]);
                                            q.Options?.ForEach(o => possibleAnswers.Add(o.Value.ToLower()));
                                            break;
                                        }

                                    case QuestionAnswerType.Date:
                                    case QuestionAnswerType.TimeAndDate:
                                        {
                                            // Both date kinds are parsed from the cell text and
                                            // stamped in UTC with the same format as above.
                                            if (DateTime.TryParse(answers[rix][cix], out var p))
                                                valueList.Add(p.ToUniversalTime().ToString("yyyyMMddTHHmmss"));
                                        }
                                        break;
                                    default:
                                        {
                                            valueList.Add(answers[rix][cix]?.ToLower());
                                        }
                                        break;
                                }
                            AllQuestionValues.Add(new FormulaEntity() { Answers = valueList, PossibleValues = possibleAnswers, Code = q.Code.ToLower(), AnswerType = int.Parse(q.AnswerType) });
                        }
                    }
                }
            }

            // A VaccineTypeName answer on this page selects the row of the supply-chain parameters
            // table whose vaccine type column holds the same text.
            if (Questions.Any(q => q.SecondaryType == QuestionSecondaryType.VaccineTypeName))
            {
                var repo = GetNewInstanceOf<IQuestionnaireRepository>();
                var questionnaire = repo.Get(QuestionnaireId);
                // Question.SecondaryType on the stored model is a string, so it is compared with
                // the enum member's name.
                var supplyChainParams = questionnaire.Sections.SelectMany(s => s.Questions)
                    .FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.SupplyChainParameters.ToString());
                if (supplyChainParams != null && !string.IsNullOrWhiteSpace(supplyChainParams.Value))
                {
                    var supChainChildQuestions = questionnaire.Sections.SelectMany(s => s.Questions)
                        .Where(q => q.ParentId == supplyChainParams.Id).OrderBy(q => q.Order).ToList();
                    // Because child entries are cleared before the lookup, a vaccine type with no
                    // matching row leaves these codes with no entries at all.
                    AllQuestionValues.RemoveAll(e => supChainChildQuestions.Select(q => q.Code.ToLower()).Contains(e.Code.ToLower()));
                    var supplyChainParamRows = new List<List<string>>();
                    // Unreadable JSON is swallowed and the list stays empty, which skips the
                    // lookup.
                    try
                    {
                        supplyChainParamRows =
                        JsonConvert.DeserializeObject<List<List<string>>>(supplyChainParams.Value);
                    }
                    catch { }
                    if (supplyChainParamRows.Any())
                    {
                        // The column holding the vaccine type is the position of the child flagged
                        // SupplyChainParametersVaccineType among the ordered children.
                        var scTypeIx = supChainChildQuestions.IndexOf(
                            supChainChildQuestions.FirstOrDefault(q =>
                                q.SecondaryType == QuestionSecondaryType.SupplyChainParametersVaccineType
                                    .ToString()));

                        var vaccineType = Questions.FirstOrDefault(q =>
                            q.SecondaryType == QuestionSecondaryType.VaccineTypeName)?.Value?.ToString();
                        // An exact, case-sensitive comparison; the first matching row wins.
                        var row = supplyChainParamRows.FirstOrDefault(r => r[scTypeIx] == vaccineType);

                        if (row != null)
                        {
                            AllQuestionValues.RemoveAll(e => supChainChildQuestions.Select(q => q.Code.ToLower())
                                .Contains(e.Code.ToLower()));
                            foreach (var q in supChainChildQuestions)
                            {
                                var valueList = new List<string>();
                                var possibleAnswers = new List<string>();

                                // Each child takes the cell at its own position; a blank cell
                                // still produces an entity, with no answers, so every child code
                                // is present after a match.
                                if (!string.IsNullOrWhiteSpace(row[supChainChildQuestions.IndexOf(q)]))
                                {

                                    valueList.Add(row[supChainChildQuestions.IndexOf(q)].ToLower());

                                }

                                AllQuestionValues.Add(new FormulaEntity()
                                {
                                    Answers = valueList,
                                    PossibleValues = possibleAnswers,
                                    Code = q.Code.ToLower(),
                                    AnswerType = int.Parse(q.AnswerType)
                                });
                            }
                        }
                    }
                }
                // The repository was created just for this block and is disposed once the lookup
                // is finished.
                repo.Dispose();
            }

            // Same lookup against the vaccination schedule table, keyed by the stock status
            // vaccine type; here child entries are removed only when a row matches, so a miss
            // keeps earlier values.
            if (Questions.Any(q => q.SecondaryType == QuestionSecondaryType.StockStatusVaccineType))
            {
                var repo = GetNewInstanceOf<IQuestionnaireRepository>();
                var questionnaire = repo.Get(QuestionnaireId);
                var immSchedule = questionnaire.Sections.SelectMany(s => s.Questions)
                    .FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.VaccinationSchedule.ToString());
                var immScheduleRows = new List<List<string>>();
                if (immSchedule != null && !string.IsNullOrWhiteSpace(immSchedule.Value))
                {
                    try
                    {
                        immScheduleRows =
                        JsonConvert.DeserializeObject<List<List<string>>>(immSchedule.Value);
                    }
                    catch (Exception)
                    {

                    }
                    if (immScheduleRows.Any())
                    {
                        var immSCParams = questionnaire.Sections.SelectMany(s => s.Questions)
                            .Where(q => q.ParentId == immSchedule.Id).OrderBy(q => q.Order).ToList();
                        var vaccineTypeQ =
                            immSCParams.FirstOrDefault(q => q.SecondaryType ==
                                                            QuestionSecondaryType
                                                                .VaccineTypeName
                                                                .ToString());
                        var vaccineTypeIx = immSCParams.IndexOf(vaccineTypeQ);

                        // The Any check above guarantees a match, so the result is dereferenced
                        // without a null check.
                        var vaccineType = Questions.FirstOrDefault(q =>
                                q.SecondaryType == QuestionSecondaryType.StockStatusVaccineType)
                            .Value?.ToString();
                        var row = immScheduleRows.FirstOrDefault(r => r[vaccineTypeIx] == vaccineType);

                        if (row != null)
                        {
                            var immScheduleChildQuestions = questionnaire.Sections.SelectMany(s => s.Questions)
                                .Where(q => q.ParentId == immSchedule.Id).OrderBy(q => q.Order).ToList();
                            // Codes are materialised once, so the removal predicate does not
                            // re-project the children for every entry.
                            var immSCCodes = immScheduleChildQuestions.Select(q => q.Code.ToLower()).ToList();
                            AllQuestionValues.RemoveAll(e => immSCCodes.Contains(e.Code.ToLower()));
                            foreach (var q in immScheduleChildQuestions)
                            {
                                var valueList = new List<string>();
                                var possibleAnswers = new List<string>();

                                if (!string.IsNullOrWhiteSpace(row[immScheduleChildQuestions.IndexOf(q)]))
                                {

                                    valueList.Add(row[immScheduleChildQuestions.IndexOf(q)].ToLower());

                                }

                                AllQuestionValues.Add(new FormulaEntity()
                                {
                                    Answers = valueList,
                                    PossibleValues = possibleAnswers,
                                    Code = q.Code.ToLower(),
                                    AnswerType = int.Parse(q.AnswerType)
                                });
                            }
                        }

                    }
                }
                repo.Dispose();
            }
        }

        /// <summary>
        /// Joins manufacturer names from three equipment repositories, drops duplicates with
        /// case-sensitive string equality and sorts the rest; "B", "A", "B" becomes "A", "B".
        /// </summary>
        private List<string> GetEquipmentManufacturers()
        {
            var allManufacturers = _e003Repository.Get().Select(eq => eq.Manufacturer).ToList();
            allManufacturers.AddRange(_e004Repository.Get().Select(eq => eq.Manufacturer));
            allManufacturers.AddRange(_e005Repository.Get().Select(eq => eq.Manufacturer));

            return allManufacturers.Distinct().OrderBy(o => o).ToList();
        }

        /// <summary>
        /// Matches only the exact section instance: copies of a repeatable section share Id and
        /// version but differ in RepeatableSectionChildId.
        /// </summary>
        private bool InQuestionnaireSection(QuestionnaireSection s)
        {
            return s.Id == SectionId && s.VersionId == SectionVersionId && s.RepeatableSectionChildId == RepeatableSectionChildId;
        }

        /// <summary>
        /// Picks non-repeatable sections other than the current one, comparing Id only, not
        /// version.
        /// </summary>
        private bool OtherQuestionnaireSection(QuestionnaireSection s)
        {
            return !s.IsRepeatable && s.Id != SectionId;
        }

        /// <summary>
        /// Binds a model question to this page's questionnaire, section and repeat-child context,
        /// passing its applicability formula, calculated value and calculator parameters; the
        /// trailing flags are the same for every question built here.
        /// </summary>
        private QuestionViewModel GetQuestionViewModel(Question q)
        {
            return new QuestionViewModel(q, QuestionnaireId, QuestionnaireVersionId,
                                         SectionId, SectionVersionId, RepeatableSectionChildId,
                                         q.ApplicabilityFormula, null, _navigationService, q.CalculatedValue,
                                         q.CalculatorParameters, q.IsApplicable, true, false, true);
        }

        /// <summary>
        /// The sender must be a QuestionViewModel whose SelectedRow is below the number of keys, or
        /// the cast or ElementAt fails.
        /// </summary>
        private void VaccinationScheduleRow_OnRowDeleted(object sender, EventArgs e)
        {
            // The sender's SelectedRow is used as a position in the key sequence, so the rows and
            // the dictionary keys must stay in the same order: the map is rebuilt without the key,
            // as a removed key's slot would take the next added key.
            Guid key = VaccinationScheduleRows.Keys.ElementAt((sender as QuestionViewModel).SelectedRow);
            VaccinationScheduleRows = VaccinationScheduleRows.Where(r => r.Key != key).ToDictionary(r => r.Key, r => r.Value);
        }
    }
}
