/*
 * Saves the page's answers into the stored questionnaire and runs the tabular mode, where one row
 * of a table question is edited as its own list of cell questions. HandleSaveQuestions validates
 * the answers, writes them in one Realm write, resets the change hash and then runs the supply
 * chain, stock status and tracer recalculations on a background task. HandleConfirmChanges copies
 * the edited row back into the table question, serializes it to JSON and rebuilds Questions from
 * PreSavedQuestions; HandleCancelChanges rebuilds Questions the same way but keeps none of the
 * row's edits. _tabInitialHash and _tabCurrentHash decide whether leaving tabular mode warns the
 * user or raises the "hasChanges" message. UpdateStockStatus feeds vaccine names from
 * VaccinationScheduleRows into the stock status table.
 */
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
using BRADAVEL.App.Controls;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Manager;
using BRADAVEL.App.Model;
using BRADAVEL.App.Resources;
using System;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    public partial class QuestionnairePageViewModel : BaseQuestionnaireComponentViewModel
    {
        /// <summary>
        /// Returns true once validation passes and the Realm write succeeds. A recalculation that
        /// returns false only ends the background task early, so the method still returns true. An
        /// exception from that task is caught by the outer catch, which returns false.
        /// </summary>
        private async Task<bool> HandleSaveQuestions()
        {
            // Each of these three flags needs an orphan questionnaire, a vaccination schedule
            // question on this page, and a matching question somewhere in the questionnaire. The
            // tracer check matches on the global variable, not SecondaryType.
            var recalculateSupplyChainParameters = Questionnaire.IsOrphan && Questions.Any(q => q.SecondaryType == QuestionSecondaryType.VaccinationSchedule)
                && Questionnaire.Sections.Any(s => s.Questions.Any(q => q.SecondaryType == QuestionSecondaryType.SupplyChainParameters.ToString()));
            var recalculateStockStatus = Questionnaire.IsOrphan && Questions.Any(q => q.SecondaryType == QuestionSecondaryType.VaccinationSchedule)
                && Questionnaire.Sections.Any(s => s.Questions.Any(q => q.SecondaryType == QuestionSecondaryType.StockStatus.ToString()));
            var resetTracers = Questionnaire.IsOrphan && Questions.Any(q => q.SecondaryType == QuestionSecondaryType.VaccinationSchedule)
                && Questionnaire.Sections.Any(s => s.Questions.Any(q => IsTracer(q.GlobalVariable)));
            try
            {
                // ValidateQuestions sets IsNotValid on each question. IsBusy has not been set yet
                // at this point, so returning here needs no reset.
                ValidateQuestions();
                if (Questions.Any(q => q.IsNotValid))
                {
                    await _dialogService.DisplayAlertAsync(_error, _hasInvalidAnswers, _ok);
                    return false;
                }

                IsBusy = true;
                try
                {
                    var questionnaireRepository = GetNewInstanceOf<IQuestionnaireRepository>();
                    var questionnaireEntity = questionnaireRepository.Get(QuestionnaireId, QuestionnaireVersionId);
                    // Every answer and the Update(true) call go into one write transaction, so the
                    // stored questionnaire is updated as a whole.
                    questionnaireEntity.Realm.Write(() =>
                    {
                        foreach (var questionViewModel in Questions)
                        {
                            // Looked up in this page's section, since copies of a repeatable
                            // section share question ids. First throws if a view model has no
                            // matching stored question. The inner catch reports that as a failed
                            // save.
                            var question = questionnaireEntity.Sections.First(InQuestionnaireSection).Questions
                                .First(q => q.Id == questionViewModel.Id);
                            // Value is stored as plain text, and a null answer stays null.
                            // Update(true) inside the same write then turns it into its stored
                            // form.
                            question.Value = questionViewModel.Value?.ToString();
                            question.CalculatedValue = questionViewModel.CalculatedValue;
                            question.CalculatorParameters = questionViewModel.CalculatorParameters;
                            question.Author = CurrentUser;
                            question.Date = DateTimeOffset.Now;
                        }
                        // Update stores each answer in its stored form (option value, UTC date
                        // text), marks the questionnaire in progress and starts the applicability,
                        // score and completion recalculations.
                        Update(true);
                    });
                    // The repository is disposed only after the write has finished.
                    questionnaireRepository.Dispose();
                }
                catch (Exception ex)
                {
                    ErrorAttachmentLog.AttachmentWithText("QuestionnairePageViewModel", "Error after saving questionnaire " + ex);
                    IsBusy = false;
                    await _dialogService.DisplayAlertAsync(_error, _couldNotBeSaved, _ok).ConfigureAwait(true);
                    return false;
                }
                // Each id stays null unless its flag is set. The background task skips a step when
                // either its section id or its version id is null. The lookup uses the same
                // predicate as the flag, so a set flag always finds a section.
                var supplyChainParameterSectionId = recalculateSupplyChainParameters ? Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => q.SecondaryType == QuestionSecondaryType.SupplyChainParameters.ToString()))?.Id : null;
                var supplyChainParameterSectionVersionId = recalculateSupplyChainParameters ? Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => q.SecondaryType == QuestionSecondaryType.SupplyChainParameters.ToString()))?.VersionId : null;
                var stockStatusSectionId = recalculateStockStatus ? Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => q.SecondaryType == QuestionSecondaryType.StockStatus.ToString()))?.Id : null;
                var stockStatusSectionVersionId = recalculateStockStatus ? Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => q.SecondaryType == QuestionSecondaryType.StockStatus.ToString()))?.VersionId : null;
                var tracersSectionId = resetTracers ? Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => IsTracer(q.GlobalVariable)))?.Id : null;
                var tracersSectionVersionId = resetTracers ? Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(q => IsTracer(q.GlobalVariable)))?.VersionId : null;
                // Resetting _initialHash to the current hash makes the saved answers count as
                // unchanged in later comparisons, and subscribers are told there are no pending
                // changes.
                _initialHash = GetQuestionsHash();
                MessagingCenter.Send(false.ToString(), "hasChanges");
                // The recalculations run one after another, off the UI thread. The first one that
                // returns false stops the others. IsBusy is cleared again after the await,
                // whichever way the task ends.
                await Task.Run(() =>
                {
                    if (supplyChainParameterSectionId != null && supplyChainParameterSectionVersionId != null && !QuestionnaireManager.Instance.CalculateSupplyChainAnswers(LanguageManager.Instance.GetCurrentLanguage(), supplyChainParameterSectionId, supplyChainParameterSectionVersionId))
                    {
                        return;
                    }
                    if (stockStatusSectionId != null && stockStatusSectionVersionId != null && !QuestionnaireManager.Instance.CalculateStockStatusForAnswers(LanguageManager.Instance.GetCurrentLanguage(), stockStatusSectionId, stockStatusSectionVersionId))
                    {
                        return;
                    }
                    if (tracersSectionId != null && tracersSectionVersionId != null && !QuestionnaireManager.Instance.ResetQuestionnaireTracers(LanguageManager.Instance.GetCurrentLanguage(), tracersSectionId, tracersSectionVersionId))
                    {
                        return;
                    }
                    IsBusy = false;
                });
                // If a subscriber to "UpdatePercentages" throws, the answers are already stored.
                // The user is told the save worked with an error, and the method still returns
                // true.
                try
                {
                    MessagingCenter.Send(new object(), "UpdatePercentages");
                }
                catch
                {
                    await _dialogService.DisplayAlertAsync(_error, _savedButError, _ok).ConfigureAwait(true);
                }
                MessagingCenter.Send("bottom", "ScrollTo");
                IsBusy = false;
                BusyMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                // This catch handles failures from validation, the dialog, the hash and the
                // recalculation task. An exception from the task arrives through the await after
                // the write has already been committed.
                ErrorAttachmentLog.AttachmentWithText(nameof(QuestionnairePageViewModel), "Error when saving questionnaire " + ex);
                IsBusy = false;
                await _dialogService.DisplayAlertAsync(_error, _couldNotBeSaved, _ok).ConfigureAwait(true);
                return false;
            }
        }

        /// <summary>
        /// Name of the signed-in user, stored as the author of each answer saved.
        /// </summary>
        string CurrentUser => GetNewInstanceOf<Services.IAuthentication>().GetValidAuthenticationAsync(false).Result?.Username;

        /// <summary>
        /// Rebuilds the stock status table from VaccinationScheduleRows. Each schedule row that is
        /// not blank gets one stock row under the same Guid, and its VaccineTypeName cell is copied
        /// into the StockStatusVaccineType column. Example: schedule row ["", "BCG", "2"] with the
        /// name at index 1, and three stock columns with the vaccine at index 0, gives a new stock
        /// row ["BCG", "", ""].
        /// </summary>
        private void UpdateStockStatus()
        {
            var stockStatusSection = Questionnaire.Sections.FirstOrDefault(s => s.Questions.Any(qt => qt.SecondaryType == QuestionSecondaryType.StockStatus.ToString()));
            if (stockStatusSection != null)
            {
                var stockStatusQuestion = stockStatusSection.Questions.FirstOrDefault(qt => qt.SecondaryType == QuestionSecondaryType.StockStatus.ToString());
                var rowsCountQuestion = stockStatusSection.Questions.Where(qt => qt.ParentId == stockStatusQuestion.Id).OrderBy(qt => qt.Order).ToList();
                // The schedule question is looked up in this page's Section, not in the whole
                // questionnaire.
                var vsQuestion = Section.Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.VaccinationSchedule.ToString());
                var vsRowsCountQuestions = Section.Questions.Where(qt => qt.ParentId == vsQuestion.Id).OrderBy(qt => qt.Order).ToList();
                var vaccineColumnIndex = rowsCountQuestion.IndexOf(rowsCountQuestion.FirstOrDefault(cq => cq.SecondaryType == QuestionSecondaryType.StockStatusVaccineType.ToString()));
                var vsColumnIndex = vsRowsCountQuestions.IndexOf(vsRowsCountQuestions.FirstOrDefault(cq => cq.SecondaryType == QuestionSecondaryType.VaccineTypeName.ToString()));
                var values = new List<List<string>>();
                var stockStatusRows = new Dictionary<Guid, List<string>>();
                foreach (var guid in VaccinationScheduleRows.Keys)
                {
                    var vsValue = VaccinationScheduleRows[guid];
                    // A schedule row whose cells are all blank gets no stock row. Because
                    // StockStatusRows is replaced below, any stock row it had before is dropped.
                    if (vsValue.All(s => string.IsNullOrWhiteSpace(s))) continue;
                    var row = new List<string>();
                    // A Guid without a stock row gets a new row of empty cells, one per stock
                    // column, with only the vaccine cell filled in.
                    if (!StockStatusRows.TryGetValue(guid, out row))
                    {
                        row = new List<string>();
                        for (var i = 0; i < rowsCountQuestion.Count; i++)
                        {
                            if (i == vaccineColumnIndex)
                            {
                                row.Add(vsValue[vsColumnIndex]);
                            }
                            else
                            {
                                row.Add(string.Empty);
                            }
                        }
                    }
                    else
                    {
                        // An existing stock row keeps its other cells. Only the vaccine name is
                        // overwritten, in place.
                        row[vaccineColumnIndex] = vsValue[vsColumnIndex];
                    }
                    values.Add(row);
                    stockStatusRows[guid] = row;
                }
                // Stored as a JSON array of string arrays, for example [["BCG","",""]], in the
                // order in which the dictionary yields its keys.
                stockStatusQuestion.Value = JsonConvert.SerializeObject(values);
                StockStatusRows = stockStatusRows;
            }
        }
        /// <summary>
        /// Leaves tabular mode without copying the row back. If the row's hash has changed, the
        /// user is asked first: OK discards the edits, and Cancel keeps the row editor open.
        /// </summary>
        private async void HandleCancelChanges()
        {
            _tabCurrentHash = GetQuestionsHash();
            var goBack = _tabCurrentHash != _tabInitialHash && !await _dialogService.DisplayAlertAsync(_warning, _leavePage, _ok, _cancel);
            if (goBack)
            {
                return;
            }
            _isTabular = false;
            // Restoring the list from PreSavedQuestions drops the cell view models. The table
            // question's Rows are not touched.
            Questions.Clear();
            foreach (var question in PreSavedQuestions)
            {
                Questions.Add(question);
            }
            ShowCancel = false;
            ShowOk = false;
            ShowSave = true;
            ShowNext = _nextSection != null;
            ShowPrevious = _previousSection != null;
            // Zeroed hashes mean no tabular edit is in progress. HandleConfirmChanges resets them
            // the same way.
            _tabInitialHash = 0;
            _tabCurrentHash = 0;
            _isTabularInitialized = false;
            // "hasChanges" false is sent only when the page-level hashes match; otherwise the
            // existing change state stays as it is.
            if (_currentHash == _initialHash)
            {
                var hasChanges = false;
                MessagingCenter.Send(hasChanges.ToString(), "hasChanges");
            }
            PageTitle = Section.Code + " " + Section.Title;
        }

        /// <summary>
        /// list must be the RepeaterView whose ItemsSource holds one QuestionViewModel per column
        /// of the selected row. The counter i maps each item to a column, so the item order must
        /// match the column order of Rows. When validation fails, OK and Cancel are shown again so
        /// the user can correct the row.
        /// </summary>
        private async void HandleConfirmChanges(object list)
        {
            ShowCancel = false;
            ShowOk = false;
            ValidateQuestions();
            if (Questions.Any(q => q.IsNotValid))
            {
                ShowOk = ShowCancel = true;
                await _dialogService.DisplayAlertAsync(_error, _hasInvalidAnswers, _ok);
                return;
            }

            var i = 0;
            // The table question being edited is found in PreSavedQuestions by ParentQuestionId.
            // Its SelectedRow picks which row receives the cells.
            var preSavedQuestion = PreSavedQuestions.FirstOrDefault(q => q.Id == ParentQuestionId);
            foreach (QuestionViewModel question in ((RepeaterView)list).ItemsSource)
            {
                if (!question.IsApplicable)
                {
                    // A cell that is not applicable is cleared on its view model only, to null or
                    // a default DateTimeOffset for date types. The stored cell and its calculated
                    // value keep their earlier contents.
                    question.Value = question.CellType != QuestionAnswerType.Date && question.CellType != QuestionAnswerType.TimeAndDate ? null : (object)new DateTimeOffset();
                }
                else
                {
                    switch (question.CellType)
                    {
                        case QuestionAnswerType.Boolean:
                            if (question.Value != null)
                            {
                                // A Boolean cell with no value leaves the earlier cell text in
                                // place.
                                preSavedQuestion.Rows[preSavedQuestion.SelectedRow][i] = question.Value.ToString();
                            }
                            break;
                        case QuestionAnswerType.Multiselect:
                            // Stores the keys of the checked options joined by ';', for example
                            // "A;C". With nothing checked this gives an empty string.
                            preSavedQuestion.Rows[preSavedQuestion.SelectedRow][i] = string.Join(";", question.Options.Where(p => p.Checked).Select(p => p.Key).ToArray());
                            break;
                        case QuestionAnswerType.TimeAndDate:
                            var datepart = question.ValueDatePart;
                            var timepart = question.ValueTimePart;
                            var newdate = datepart.Add(timepart);
                            // The combined date and time is formatted as compact yyyyMMddTHHmmss
                            // text without converting to UTC, unlike the Date case below.
                            preSavedQuestion.Rows[preSavedQuestion.SelectedRow][i] = newdate.ToString("yyyyMMddTHHmmss");
                            break;
                        case QuestionAnswerType.Date:
                            var newvalue = DateTime.Now;
                            // If parsing fails, TryParse sets newvalue to DateTime.MinValue, and
                            // that value is what gets formatted. A parsed value is converted to
                            // UTC first.
                            DateTime.TryParse(question.Value?.ToString(), out newvalue);
                            preSavedQuestion.Rows[preSavedQuestion.SelectedRow][i] = newvalue.ToUniversalTime().ToString("yyyyMMddTHHmmss");
                            break;
                        default:
                            preSavedQuestion.Rows[preSavedQuestion.SelectedRow][i] = question.Value?.ToString();
                            break;
                    }
                    preSavedQuestion.CalculatedValueRows[preSavedQuestion.SelectedRow][i] = question.CalculatedValue;
                    preSavedQuestion.CalculatorParameterRows[preSavedQuestion.SelectedRow][i] = question.CalculatorParameters;
                }
                i += 1;
            }
            if (preSavedQuestion.SecondaryType == QuestionSecondaryType.VaccinationSchedule)
            {
                // The schedule dictionary now holds the same row list object, so UpdateStockStatus
                // sees this edit.
                VaccinationScheduleRows[_vaccinationRowId.Value] = preSavedQuestion.Rows[preSavedQuestion.SelectedRow];
            }
            // This hash is compared with _tabInitialHash below to decide whether to send
            // "hasChanges".
            _tabCurrentHash = GetQuestionsHash();
            _isTabular = false;
            _isTabularInitialized = false;
            Questions.Clear();
            foreach (var question in PreSavedQuestions)
            {
                Questions.Add(question);
            }
            // Rows, calculated values and calculator parameters go back into the table question as
            // JSON strings, in the form the save path stores.
            preSavedQuestion.Value = JsonConvert.SerializeObject(preSavedQuestion.Rows);
            preSavedQuestion.CalculatedValue = JsonConvert.SerializeObject(preSavedQuestion.CalculatedValueRows);
            preSavedQuestion.CalculatorParameters = JsonConvert.SerializeObject(preSavedQuestion.CalculatorParameterRows);
            UpdateQuestionList();
            ShowSave = true;
            ShowNext = _nextSection != null;
            ShowPrevious = _previousSection != null;
            // Only a change is sent; an unchanged row leaves the existing change state.
            if (_tabInitialHash != _tabCurrentHash)
            {
                var hasChanges = true;
                MessagingCenter.Send(hasChanges.ToString(), "hasChanges");
            }
            _tabInitialHash = 0;
            _tabCurrentHash = 0;
            _vaccine = null;
            PageTitle = Section.Code + " " + Section.Title;
        }

        /// <summary>
        /// Selects the picker item equal to the question's value as text. A value that is not
        /// found, including null, selects index 0, the first item.
        /// </summary>
        private void SetSelectedIndex(QuestionViewModel q)
        {
            var selectedIndex = q.PickerItems.IndexOf(q.Value?.ToString());
            if (selectedIndex == -1)
            {
                selectedIndex = 0;
            }
            q.SelectedIndex = selectedIndex;
        }
    }
}
