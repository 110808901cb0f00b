/*
 * Checks the questionnaire's answers, copies immunization schedule rows into the supply chain
 * parameters table and keeps tracer questions in step with the vaccines in that schedule, all by
 * mutating the view model's shared Questionnaire, Section, Questions, VaccinationScheduleRows and
 * SupplyChainRows. Validation sets IsNotValid and InvalidMessage on each question view model,
 * using type checks first and a validation formula second. GetImmunizationScheduleVaccines reads
 * the schedule question's JSON table and matches each row against the vaccine repository.
 * UpdateTracerQuestions and PrepareTracerQuestions both build on that list: the first clears stale
 * tracer answers, the second fills tracer pickers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using BRADAVEL.ScoreFormula;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    public partial class QuestionnairePageViewModel : BaseQuestionnaireComponentViewModel
    {
        /// <summary>
        /// Sets IsNotValid and InvalidMessage on every question that has an answer. Blank answers
        /// are reset to valid, and questions that are answered but hidden or not applicable are
        /// left unchanged.
        /// </summary>
        private void ValidateQuestions()
        {
            // Runs before the formula helper is built from AllQuestionValues, so the helper is
            // created after this call.
            GetQuestionViewModelValues();
            var formulaHelper = new FormulaHelper(GetNewInstanceOf<IExpressionEvaluator>())
            {
                Questions = AllQuestionValues
            };
            // A blank answer is never invalid, whatever an earlier pass found.
            foreach (var q in Questions.Where(q => string.IsNullOrWhiteSpace(q.Value?.ToString())))
            {
                q.IsNotValid = false;
                q.InvalidMessage = null;
            }

            // Only applicable, visible and non-blank answers are checked. Hidden or not applicable
            // questions keep whatever IsNotValid and InvalidMessage they had before.
            var relevantQuestions = Questions.Where(q => q.IsApplicable && q.IsVisible && !string.IsNullOrWhiteSpace(q.Value?.ToString()));

            foreach (var q in relevantQuestions)
            {
                // Each branch below ends with continue, so a question gets at most one failure:
                // type checks come first, and a validation formula runs only when the type checks
                // pass.
                q.InvalidMessage = null;

                if (q.CellType == QuestionAnswerType.WholeNumber && !int.TryParse(q.Value.ToString(), out int oN))
                {
                    q.IsNotValid = true;
                    q.InvalidMessage = _translate.GetTranslation("InvalidWholeNumberMessage", "Invalid answer, must be a whole number");
                    continue;
                }

                // Every dot is turned into a comma before parsing with the current culture, so
                // "3.5" is parsed as "3,5".
                if (q.CellType == QuestionAnswerType.RealNumber && !decimal.TryParse(q.Value.ToString().Replace('.', ','), out decimal m))
                {
                    q.IsNotValid = true;
                    q.InvalidMessage = _translate.GetTranslation("InvalidWholeNumberMessage", "Invalid answer, must be a real number");
                    continue;
                }

                // The phone value must match this whole fixed pattern, anchored at both ends.
                if (q.CellType == QuestionAnswerType.Phone && !Regex.IsMatch(q.Value.ToString(), "^((\\+\\d{1,3}(-| )?\\(?\\d\\)?(-| )?\\d{1,5})|(\\(?\\d{2,6}\\)?))(-| )?(\\d{3,4})(-| )?(\\d{4})(( x| ext)\\d{1,5}){0,1}$"))
                {
                    q.IsNotValid = true;
                    q.InvalidMessage = _translate.GetTranslation("InvalidTelephoneNumberMessage", "Invalid answer, must be a valid phone number");
                    continue;
                }

                // The email value must match this whole fixed pattern, anchored at both ends.
                if (q.CellType == QuestionAnswerType.Email && !Regex.IsMatch(q.Value.ToString(), "^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$"))
                {
                    q.IsNotValid = true;
                    q.InvalidMessage = _translate.GetTranslation("InvalidEmailAddressMessage", "Invalid answer, must be a valid email address");
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(q.ValidationFormula))
                {
                    // A formula result of exactly "1" means valid; any other string, including "0"
                    // or an empty result, marks the answer invalid and gives no message.
                    q.IsNotValid = formulaHelper.ApplyFormula(q.ValidationFormula) != "1";
                    q.InvalidMessage = null;
                    continue;
                }

                // Reached only when no type check failed and there is no formula, so an answer
                // that failed before is cleared once it becomes acceptable.
                q.IsNotValid = false;
                q.InvalidMessage = null;
            }
        }

        /// <summary>
        /// Rebuilds the supply chain parameters table from the immunization schedule rows. It keeps
        /// the extra columns of rows that already exist and drops rows whose schedule row is gone
        /// or entirely blank.
        /// </summary>
        private void UpdateSupplyChainParameters()
        {
            // Nothing happens when no section holds a supply chain parameters question.
            var supChainSection = Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(qt => qt.IsSupplyChainParameters));

            if (supChainSection != null)
            {
                var supChainQuestion = supChainSection.Questions.FirstOrDefault(qt => qt.IsSupplyChainParameters);

                // The child questions of the table, sorted by Order, define the column order: a
                // column's index in this list is its position in each row.
                var supChainRows = supChainSection.Questions.Where(qt => qt.ParentId == supChainQuestion.Id).OrderBy(qt => qt.Order).ToList();

                // The vaccination schedule question is looked up only in the current Section,
                // while the supply chain question may be in any section.
                var vsQuestion = Section.Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.VaccinationSchedule.ToString());

                var immScheduleRows = Section.Questions.Where(qt => qt.ParentId == vsQuestion.Id).OrderBy(qt => qt.Order).ToList();

                // IndexOf on a FirstOrDefault result yields -1 when no column has the secondary
                // type, which the -1 checks below rely on.
                var supChainVaccineType = supChainRows.IndexOf(supChainRows.FirstOrDefault(cq => cq.SecondaryType == QuestionSecondaryType.SupplyChainParametersVaccineType.ToString()));
                var supChainTargetGroup = supChainRows.IndexOf(supChainRows.FirstOrDefault(cq => cq.SecondaryType == QuestionSecondaryType.SupplyChainVaccineTargetGroup.ToString()));
                var supChainCoverage = supChainRows.IndexOf(supChainRows.FirstOrDefault(cq => cq.SecondaryType == QuestionSecondaryType.SupplyChainVaccineCoverageRate.ToString()));
                var supChainWastage = supChainRows.IndexOf(supChainRows.FirstOrDefault(cq => cq.SecondaryType == QuestionSecondaryType.SupplyChainVaccineWastageRate.ToString()));

                var immScheduleVaccineType = immScheduleRows.IndexOf(immScheduleRows.FirstOrDefault(cq => cq.SecondaryType == QuestionSecondaryType.VaccineTypeName.ToString()));
                var immScheduleTargetGroup = immScheduleRows.IndexOf(immScheduleRows.FirstOrDefault(cq => cq.SecondaryType == QuestionSecondaryType.VaccineTargetGroup.ToString()));
                var immScheduleCoverage = immScheduleRows.IndexOf(immScheduleRows.FirstOrDefault(cq => cq.SecondaryType == QuestionSecondaryType.VaccineCoverageRate.ToString()));
                var immScheduleWastage = immScheduleRows.IndexOf(immScheduleRows.FirstOrDefault(cq => cq.SecondaryType == QuestionSecondaryType.VaccineWastageRate.ToString()));

                var rows = new List<List<string>>();

                var immunizationScheduleSupply = new Dictionary<Guid, List<string>>();
                foreach (var item in VaccinationScheduleRows.Keys)
                {
                    var immScheduleRow = VaccinationScheduleRows[item];

                    // A schedule row whose cells are all null or whitespace produces no supply
                    // chain row and is left out of the new SupplyChainRows.
                    if (immScheduleRow.All(s => string.IsNullOrWhiteSpace(s)))
                    {
                        continue;
                    }

                    var supChainRow = new List<string>();
                    // TryGetValue replaces the placeholder list with the stored row, so an
                    // existing row is updated in place and keeps values typed into the other
                    // columns.
                    var existingRow = SupplyChainRows.TryGetValue(item, out supChainRow);

                    if (existingRow)
                    {
                        supChainRow[supChainVaccineType] = immScheduleRow[immScheduleVaccineType];
                        if (supChainTargetGroup != -1)
                        {
                            supChainRow[supChainTargetGroup] = immScheduleRow[immScheduleTargetGroup];
                        }
                        if (supChainCoverage != -1)
                        {
                            supChainRow[supChainCoverage] = immScheduleRow[immScheduleCoverage];
                        }
                        if (supChainWastage != -1)
                        {
                            supChainRow[supChainWastage] = immScheduleRow[immScheduleWastage];
                        }
                    }
                    else
                    {
                        // A new row gets one cell per supply chain column. With columns [type,
                        // target group, stock, coverage, wastage], the result is [schedule type,
                        // schedule target group, "", schedule coverage, schedule wastage].
                        supChainRow = new List<string>();

                        for (int i = 0; i < supChainRows.Count; i++)
                        {
                            if (i == supChainVaccineType)
                            {
                                supChainRow.Add(immScheduleRow[immScheduleVaccineType]);
                            }
                            else if (i == supChainTargetGroup)
                            {
                                supChainRow.Add(immScheduleRow[immScheduleTargetGroup]);
                            }
                            else if (i == supChainCoverage)
                            {
                                supChainRow.Add(immScheduleRow[immScheduleCoverage]);
                            }
                            else if (i == supChainWastage)
                            {
                                supChainRow.Add(immScheduleRow[immScheduleWastage]);
                            }
                            else
                            {
                                supChainRow.Add(string.Empty);
                            }
                        }
                    }

                    // Rows are serialized in the order the schedule keys are enumerated.
                    rows.Add(supChainRow);
                    immunizationScheduleSupply[item] = supChainRow;
                }

                supChainQuestion.Value = JsonConvert.SerializeObject(rows);
                // Replacing the dictionary, rather than merging into it, discards entries for
                // schedule rows that were removed or blanked.
                SupplyChainRows = immunizationScheduleSupply;
            }
        }

        /// <summary>
        /// Builds the formula input for one question. Answer text is lowercased, except for Boolean
        /// and Trinean answers, which are taken as they are.
        /// </summary>
        private FormulaEntity QuestionViewModelToFormulaEntity(QuestionViewModel q)
        {
            var question = new FormulaEntity();
            var questionAnswers = new List<string>();
            var possibleAnswers = new List<string>();
            switch (q.CellType)
            {
                case QuestionAnswerType.Boolean:
                case QuestionAnswerType.Trinean:
                    // A blank Boolean or Trinean answer becomes "0", so formulas always receive a
                    // value for these types.
                    questionAnswers.Add(
                        string.IsNullOrWhiteSpace(q.Value?.ToString())
                        ? "0"
                        : q.Value.ToString());
                    break;
                case QuestionAnswerType.Multiselect:
                    // Answers holds the lowercased Value of each checked option, and
                    // PossibleValues holds the Value of every option.
                    q.Options?.Where(o => o.Checked).ForEach(o => questionAnswers.Add(o.Value?.ToLower()));
                    q.Options?.ForEach(o => possibleAnswers.Add(o.Value.ToLower()));
                    break;
                case QuestionAnswerType.Select:
                    if (!string.IsNullOrWhiteSpace(q.Value?.ToString()))
                    {
                        // The stored answer is an option Key; the option's lowercased Value is
                        // what goes in. For example, a stored "2" with the option Key "2" and
                        // Value "Yes" gives "yes", and a key with no matching option adds null.
                        questionAnswers.Add(q.Options.FirstOrDefault(o => o.Key == q.Value.ToString())?.Value.ToLower());
                    }
                    q.Options?.ForEach(o => possibleAnswers.Add(o.Value.ToLower()));
                    break;
                default:
                    // Any other answer type adds its lowercased text, or nothing at all when the
                    // value is null.
                    if (q.Value != null)
                    {
                        questionAnswers.Add(q.Value.ToString().ToLower());
                    }
                    break;
            }

            question.Answers = questionAnswers;
            question.PossibleValues = possibleAnswers;
            question.Code = q.Code.ToLower();
            // AnswerType carries the enum's integer value.
            question.AnswerType = (int)q.CellType;

            return question;
        }

        /// <summary>
        /// Clears the answers of tracer questions whose tracer has no vaccine left in the immunization schedule.
        /// </summary>
        private void UpdateTracerQuestions()
        {
            // Questions are collected from every section, not only the current one, and only if
            // they are tracers with a non-blank answer.
            var tracerQuestions = Questionnaire.Sections
                .SelectMany(s => s.Questions.Where(q => IsTracer(q.GlobalVariable) && !string.IsNullOrWhiteSpace(q.Value))).ToList();

            // Returning early skips parsing the schedule and reading the repositories when there
            // is nothing to check.
            if (!tracerQuestions.Any())
            {
                return;
            }

            var vaccines = GetImmunizationScheduleVaccines();
            var tracers = _tracerRepository.Get().ToList();
            foreach (var q in tracerQuestions)
            {
                var tracer = tracers.FirstOrDefault(tr => tr.Code == q.GlobalVariable.ToString());
                // An answer is cleared only when its tracer is known and none of the schedule
                // vaccines' Ids appear in the tracer's Options; answers for an unknown tracer code
                // are kept.
                if (tracer != null && !vaccines.Any(v => tracer.Options.Contains(v.Id)))
                {
                    q.Value = null;
                }
            }
        }

        /// <summary>
        /// Fetches the vaccines in immunization schedule as entities.
        /// </summary>
        private List<V3PVaccine> GetImmunizationScheduleVaccines()
        {
            // The ?? false treats a section with null Questions as having no schedule question.
            var vaccScheduleSection = Questionnaire.Sections.FirstOrDefault(s => s.Questions?.Any(q => q.SecondaryType == QuestionSecondaryType.VaccinationSchedule.ToString()) ?? false);

            var immunizationSchedule = vaccScheduleSection.Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.VaccinationSchedule.ToString());

            var immScheduleRows = vaccScheduleSection.Questions.Where(q => q.ParentId == immunizationSchedule.Id).ToList();

            var immScheduleTable = new List<List<string>>();

            // Any exception while parsing the schedule's JSON value gives an empty vaccine list
            // instead of an error.
            try
            {
                immScheduleTable = JsonConvert.DeserializeObject<List<List<string>>>(immunizationSchedule.Value);
            }
            catch
            {
                return new List<V3PVaccine>();
            }

            // A column's position is its Order minus the smallest Order among the schedule's child
            // questions. With children ordered 10 to 14, the type column at Order 10 is cell 0 and
            // the manufacturer column at Order 12 is cell 2, so this matches list positions only
            // when the Orders are consecutive.
            var firstOrder = vaccScheduleSection.Questions.Where(q => q.ParentId == immunizationSchedule.Id).Min(q => q.Order);
            var typeOrder = immScheduleRows.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.VaccineTypeName.ToString())?.Order - firstOrder;
            var manufacturerOrder = immScheduleRows.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.VaccineManufacturer.ToString())?.Order - firstOrder;
            var dosesOrder = immScheduleRows.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.VaccineDosesPrimaryContainer.ToString())?.Order - firstOrder;
            var pharmOrder = immScheduleRows.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.VaccinePharmaceuticalForm.ToString())?.Order - firstOrder;
            var presentationOrder = immScheduleRows.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.VaccinePresentation.ToString())?.Order - firstOrder;

            var vaccines = new List<V3PVaccine>();

            var repositoryVaccines = _vaccinesRepository.Get().ToList();

            foreach (var row in immScheduleTable)
            {
                var type = row[typeOrder.Value];
                var manufacturer = row[manufacturerOrder.Value];
                var doses = row[dosesOrder.Value];
                var pharm = row[pharmOrder.Value];
                var presentation = row[presentationOrder.Value];
                var vacc = repositoryVaccines.Find(v =>
                {
                    // A row matches a vaccine when the type, the dose count (as text), the
                    // pharmaceutical form and the presentation are all equal; the manufacturer
                    // must also be equal unless the cell holds _generic, which matches any
                    // manufacturer.
                    return v.VaccineTypeName == type && (v.Manufacturer == manufacturer || manufacturer == _generic) && v.DosesCount?.ToString() == doses && v.PharmaceuticalForm == pharm && v.Presentation == presentation;
                });

                // Rows with no matching repository vaccine are dropped, and two rows that match
                // the same vaccine add it twice.
                if (vacc != null)
                {
                    vaccines.Add(vacc);
                }
            }

            return vaccines;
        }

        /// <summary>
        /// Fills each tracer question's picker with a leading " " entry followed by the distinct
        /// vaccine type names, sorted, of the schedule vaccines whose Id is in that tracer's
        /// Options.
        /// </summary>
        private void PrepareTracerQuestions()
        {

            var vaccinesInSchedule = GetImmunizationScheduleVaccines();

            var localTracers = _tracerRepository.Get().ToList();

            foreach (var q in Questions.Where(q => q.IsTracerQuestion))
            {
                var tracer = localTracers.Find(tr => tr.Code == q.GlobalVariable.ToString());
                var items = new List<string> { " " };

                var vaccineTypes = new List<string>();

                // When the tracer is unknown or shares no vaccine with the schedule, the picker
                // holds only the " " entry.
                if (tracer != null && tracer.Options.Intersect(vaccinesInSchedule.Select(v => v.Id)).Any())
                {
                    foreach (var opt in tracer.Options.Intersect(vaccinesInSchedule.Select(v => v.Id)))
                    {
                        // Every opt comes from the intersection with the schedule Ids, so this
                        // lookup finds a vaccine.
                        vaccineTypes.Add(vaccinesInSchedule.FirstOrDefault(v => v.Id == opt).VaccineTypeName);
                    }
                }

                items.AddRange(vaccineTypes.Distinct().OrderBy(v => v));

                q.PickerItems = new ObservableCollection<string>(items);
                // A count of two means exactly one vaccine type qualifies, so it is chosen
                // automatically. For example, options {A, B, C} with A and C both of type "BCG" in
                // the schedule give [" ", "BCG"] and index 1.
                if (q.PickerItems.Count == 2)
                {
                    q.SelectedIndex = 1;
                }
                else
                {
                    SetSelectedIndex(q);
                }
            }
        }

        /// <summary>
        /// True only when the text equals the name of one of the nine tracer global variables; the
        /// comparison is case-sensitive, and null gives false.
        /// </summary>
        internal static bool IsTracer(string globalVariable)
        {
            var tracersName = new[] {
                    QuestionnaireGlobalVariable.AAA_tracer.ToString(),
                    QuestionnaireGlobalVariable.Freeze_dried_tracer.ToString(),
                    QuestionnaireGlobalVariable.No_Freeze_sensitive_tracer.ToString(),
                    QuestionnaireGlobalVariable.Freeze_sensitive_tracer.ToString(),
                    QuestionnaireGlobalVariable.MDVP_tracer.ToString(),
                    QuestionnaireGlobalVariable.No_MDVP_tracer.ToString(),
                    QuestionnaireGlobalVariable.Shake_test_tracer.ToString(),
                    QuestionnaireGlobalVariable.VVM2_tracer.ToString(),
                    QuestionnaireGlobalVariable.VVM_tracer.ToString()
                };

            return tracersName.Contains(globalVariable);
        }

    }
}
