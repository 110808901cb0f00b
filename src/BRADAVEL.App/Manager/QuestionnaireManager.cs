using System;
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using BRADAVEL.App.ViewModels;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BRADAVEL.App.Manager
{
    /// <summary>
    /// Recalculates, in the stored questionnaires, the answers that follow from the vaccination
    /// schedule. Each method works on every stored questionnaire holding the given section, from that
    /// questionnaire's own schedule, and returns false when the work failed.
    /// </summary>
    public class QuestionnaireManager
    {
        public static QuestionnaireManager Instance { get; } = new QuestionnaireManager();

        private QuestionnaireManager()
        {
        }

        /// <summary>
        /// Rebuilds the supply chain parameters table of the section from the vaccination schedule:
        /// one row per non-blank schedule row, paired by position, with the vaccine type, target
        /// group, coverage and wastage copied and the other cells kept.
        /// </summary>
        public bool CalculateSupplyChainAnswers(string language, string sectionId, string sectionVersionId)
        {
            return UpdateQuestionnaires(sectionId, sectionVersionId, (questionnaire, section) =>
            {
                var question = section.Questions.FirstOrDefault(q => q.IsSupplyChainParameters);
                DeriveFromSchedule(questionnaire, section, question,
                    (QuestionSecondaryType.SupplyChainParametersVaccineType, QuestionSecondaryType.VaccineTypeName),
                    (QuestionSecondaryType.SupplyChainVaccineTargetGroup, QuestionSecondaryType.VaccineTargetGroup),
                    (QuestionSecondaryType.SupplyChainVaccineCoverageRate, QuestionSecondaryType.VaccineCoverageRate),
                    (QuestionSecondaryType.SupplyChainVaccineWastageRate, QuestionSecondaryType.VaccineWastageRate));
            });
        }

        /// <summary>
        /// Rebuilds the stock status table of the section from the vaccination schedule: one row per
        /// non-blank schedule row, paired by position, with the vaccine type copied and the other
        /// cells kept.
        /// </summary>
        public bool CalculateStockStatusForAnswers(string language, string sectionId, string sectionVersionId)
        {
            return UpdateQuestionnaires(sectionId, sectionVersionId, (questionnaire, section) =>
            {
                var question = section.Questions.FirstOrDefault(q => q.IsStockStatus);
                DeriveFromSchedule(questionnaire, section, question,
                    (QuestionSecondaryType.StockStatusVaccineType, QuestionSecondaryType.VaccineTypeName));
            });
        }

        /// <summary>
        /// Clears the answers of the section's tracer questions whose tracer has no vaccine left in
        /// the vaccination schedule. The language gives the word for a generic manufacturer, which
        /// matches any manufacturer.
        /// </summary>
        public bool ResetQuestionnaireTracers(string language, string sectionId, string sectionVersionId)
        {
            var translationsRepository = DependencyService.Resolve<ITranslationsRepository>();
            var vaccinesRepository = DependencyService.Resolve<IVaccinesRepository>();
            var tracerRepository = DependencyService.Resolve<IVaccineTracerRepository>();
            try
            {
                var generic = translationsRepository.GetTranslation(TranslationKeys.Generic, language)?.ResourceValue ?? "Generic";
                var vaccines = vaccinesRepository.Get().ToList();
                var tracers = tracerRepository.Get().ToList();

                return UpdateQuestionnaires(sectionId, sectionVersionId, (questionnaire, section) =>
                {
                    var tracerQuestions = section.Questions
                        .Where(q => QuestionnairePageViewModel.IsTracer(q.GlobalVariable) && !string.IsNullOrWhiteSpace(q.Value)).ToList();
                    if (!tracerQuestions.Any())
                    {
                        return;
                    }

                    var scheduleVaccines = GetScheduleVaccines(questionnaire, vaccines, generic);
                    foreach (var question in tracerQuestions)
                    {
                        var tracer = tracers.FirstOrDefault(t => t.Code == question.GlobalVariable);
                        if (tracer != null && !scheduleVaccines.Any(v => tracer.Options.Contains(v.Id)))
                        {
                            question.Value = null;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorAttachmentLog.AttachmentWithText(nameof(QuestionnaireManager), "Error resetting tracers " + ex);
                return false;
            }
            finally
            {
                translationsRepository.Dispose();
                vaccinesRepository.Dispose();
                tracerRepository.Dispose();
            }
        }

        private static bool UpdateQuestionnaires(string sectionId, string sectionVersionId, Action<Questionnaire, QuestionnaireSection> update)
        {
            var questionnaireRepository = DependencyService.Resolve<IQuestionnaireRepository>();
            try
            {
                foreach (var questionnaire in questionnaireRepository.Get().ToList())
                {
                    var section = questionnaire.Sections.FirstOrDefault(s => s.Id == sectionId && s.VersionId == sectionVersionId);
                    if (section != null)
                    {
                        questionnaire.Realm.Write(() => update(questionnaire, section));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorAttachmentLog.AttachmentWithText(nameof(QuestionnaireManager), "Error recalculating section " + sectionId + " " + ex);
                return false;
            }
            finally
            {
                questionnaireRepository.Dispose();
            }
        }

        /// <summary>
        /// Writes into the table question one row per non-blank schedule row; each (target, source)
        /// pair copies a schedule column into a column of the table.
        /// </summary>
        private static void DeriveFromSchedule(Questionnaire questionnaire, QuestionnaireSection section, Question table,
            params (QuestionSecondaryType target, QuestionSecondaryType source)[] copiedColumns)
        {
            var scheduleSection = FindScheduleSection(questionnaire);
            if (table == null || scheduleSection == null)
            {
                return;
            }

            var schedule = scheduleSection.Questions.First(q => q.IsVaccinationSchedule);
            var tableColumns = GetColumns(section, table);
            var scheduleColumns = GetColumns(scheduleSection, schedule);
            var copies = copiedColumns
                .Select(c => (target: IndexOf(tableColumns, c.target), source: IndexOf(scheduleColumns, c.source)))
                .Where(c => c.target != -1 && c.source != -1).ToList();

            var scheduleRows = ReadTable(schedule.Value);
            var existingRows = ReadTable(table.Value);
            var rows = new List<List<string>>();
            for (var r = 0; r < scheduleRows.Count; r++)
            {
                var scheduleRow = scheduleRows[r];
                if (scheduleRow.All(string.IsNullOrWhiteSpace))
                {
                    continue;
                }

                var row = r < existingRows.Count ? existingRows[r] : new List<string>();
                while (row.Count < tableColumns.Count)
                {
                    row.Add(string.Empty);
                }
                foreach (var (target, source) in copies)
                {
                    row[target] = source < scheduleRow.Count ? scheduleRow[source] : string.Empty;
                }
                rows.Add(row);
            }

            table.Value = JsonConvert.SerializeObject(rows);
        }

        /// <summary>
        /// The vaccines of the catalogue named by the schedule rows (type, manufacturer, doses,
        /// pharmaceutical form and presentation); the first match of each row is taken.
        /// </summary>
        private static List<V3PVaccine> GetScheduleVaccines(Questionnaire questionnaire, List<V3PVaccine> catalogue, string generic)
        {
            var scheduleSection = FindScheduleSection(questionnaire);
            if (scheduleSection == null)
            {
                return new List<V3PVaccine>();
            }

            var schedule = scheduleSection.Questions.First(q => q.IsVaccinationSchedule);
            var columns = GetColumns(scheduleSection, schedule);
            var type = IndexOf(columns, QuestionSecondaryType.VaccineTypeName);
            var manufacturer = IndexOf(columns, QuestionSecondaryType.VaccineManufacturer);
            var doses = IndexOf(columns, QuestionSecondaryType.VaccineDosesPrimaryContainer);
            var pharm = IndexOf(columns, QuestionSecondaryType.VaccinePharmaceuticalForm);
            var presentation = IndexOf(columns, QuestionSecondaryType.VaccinePresentation);

            string Cell(List<string> row, int index) => index >= 0 && index < row.Count ? row[index] : null;

            var vaccines = new List<V3PVaccine>();
            foreach (var row in ReadTable(schedule.Value))
            {
                var vaccine = catalogue.Find(v => v.VaccineTypeName == Cell(row, type)
                    && (v.Manufacturer == Cell(row, manufacturer) || Cell(row, manufacturer) == generic)
                    && v.DosesCount?.ToString() == Cell(row, doses)
                    && v.PharmaceuticalForm == Cell(row, pharm)
                    && v.Presentation == Cell(row, presentation));
                if (vaccine != null)
                {
                    vaccines.Add(vaccine);
                }
            }
            return vaccines;
        }

        private static QuestionnaireSection FindScheduleSection(Questionnaire questionnaire)
        {
            return questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => q.IsVaccinationSchedule));
        }

        /// <summary>
        /// A table's column questions in cell order.
        /// </summary>
        private static List<Question> GetColumns(QuestionnaireSection section, Question table)
        {
            return section.Questions.Where(q => q.ParentId == table.Id).OrderBy(q => q.Order).ToList();
        }

        private static int IndexOf(List<Question> columns, QuestionSecondaryType secondaryType)
        {
            return columns.FindIndex(c => c.SecondaryType == secondaryType.ToString());
        }

        /// <summary>
        /// A blank or malformed table reads as no rows.
        /// </summary>
        private static List<List<string>> ReadTable(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return new List<List<string>>();
            }
            try
            {
                return JsonConvert.DeserializeObject<List<List<string>>>(value) ?? new List<List<string>>();
            }
            catch (JsonException)
            {
                return new List<List<string>>();
            }
        }
    }
}
