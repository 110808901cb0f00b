/*
 * Works out which sections the page's Back and Next buttons lead to, and keeps the page's answers
 * consistent by re-running applicability and autofill formulas until they stop changing.
 * PrepareNavigation picks neighbouring entries of Questionnaire.Sections by DisplayOrder, then
 * sets the Show flags and button texts. The UpdateQuestionList overloads repeat
 * CalculateApplicabilityAndAnswers, comparing a hash of ids, values and applicability taken before
 * and after each pass. CalculateApplicabilityAndAnswers unhooks the value-changed handlers while
 * it writes values and hooks them back afterwards.
 */
using System;
using System.Linq;
namespace BRADAVEL.App.ViewModels
{
    public partial class QuestionnairePageViewModel : BaseQuestionnaireComponentViewModel
    {
        #region Private methods
        /// <summary>
        /// Branches on the current section: a repeatable copy (non-null RepeatableSectionChildId),
        /// a top-level section (no ParentSectionId) or a subsection. Only the branch that finds a
        /// target assigns _previousSection or _nextSection.
        /// </summary>
        void PrepareNavigation()
        {
            if (Section.RepeatableSectionChildId != null)
            {
                // The first copy goes back to the repeatable section with the same Id. Copy 3 goes
                // back to copy 2 of the same Id.
                if (Section.RepeatableSectionChildNumber == 1)
                {
                    _previousSection = new SectionViewModel(Questionnaire.Sections.FirstOrDefault(s => s.IsRepeatable && s.Id == Section.Id));
                }
                else if (Section.RepeatableSectionChildNumber > 1)
                {
                    _previousSection = new SectionViewModel(Questionnaire.Sections.FirstOrDefault(s => s.Id == Section.Id && s.RepeatableSectionChildNumber == (Section.RepeatableSectionChildNumber - 1)));
                }

                // Goes to child n+1 only when a higher-numbered child exists. Otherwise it goes to
                // the first later section that is not a repeatable child, without the question
                // filter. The last copy of the last section has no next section.
                if (Questionnaire.Sections.Any(s => s.Id == Section.Id && s.RepeatableSectionChildNumber > Section.RepeatableSectionChildNumber))
                {
                    _nextSection = new SectionViewModel(Questionnaire.Sections.FirstOrDefault(s => s.Id == Section.Id && s.RepeatableSectionChildNumber == Section.RepeatableSectionChildNumber + 1));
                }
                else
                {
                    var nextSection = Questionnaire.Sections.Where(s => s.DisplayOrder > Section.DisplayOrder && s.RepeatableSectionChildId == null).OrderBy(s => s.DisplayOrder).FirstOrDefault();
                    if (nextSection != null)
                    {
                        _nextSection = new SectionViewModel(nextSection);
                    }
                }
            }
            else if (ParentSectionId == null)
            {
                // A candidate previous section is top-level or repeatable and earlier in
                // DisplayOrder. It qualifies if it has a non-tabular, applicable, visible
                // question, or has no questions but a direct child with one. Because && binds
                // tighter than ||, either condition is enough. The latest qualifying candidate
                // wins.
                var prevSection = Questionnaire.Sections.Where(s => (s.ParentId == null || s.IsRepeatable) && s.DisplayOrder < Section.DisplayOrder && (!s.Questions.Any() && Questionnaire.Sections.Any(ss => ss.ParentId == s.Id && ss.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible)) || s.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))).OrderByDescending(s => s.DisplayOrder).FirstOrDefault();
                if (prevSection != null)
                {
                    // A repeatable or childless candidate is used as is. Otherwise Back leads to
                    // its last child section that passes the same question test.
                    if (prevSection.IsRepeatable || !Questionnaire.Sections.Any(s => s.ParentId == prevSection.Id))
                    {
                        _previousSection = new SectionViewModel(prevSection);
                    }
                    else
                    {
                        var section = Questionnaire.Sections.Where(s =>
                            s.ParentId == prevSection.Id
                            && (!s.Questions.Any()
                                && Questionnaire.Sections.Any(ss =>
                                    ss.ParentId == s.Id
                                    && ss.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible)) || s.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))).OrderByDescending(s => s.DisplayOrder).FirstOrDefault();
                        _previousSection = new SectionViewModel(section);
                    }
                }

                // Next is the earliest later section, not a repeatable copy, passing the question
                // test. Unlike the previous-section search, it is not limited to top-level or
                // repeatable sections.
                var nextSection = Questionnaire.Sections.Where(s => (s.DisplayOrder > Section.DisplayOrder && s.RepeatableSectionChildId == null) && (
                                                              !s.Questions.Any() &&
                                                              Questionnaire.Sections.Any(ss =>
                                                                      ss.ParentId == s.Id &&
                                                                      ss.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))
                                                              ||
                                                              s.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))).OrderBy(s => s.DisplayOrder).FirstOrDefault();

                if (nextSection != null)
                {
                    _nextSection = new SectionViewModel(nextSection);
                }
            }
            else
            {
                // Within a parent, Back leads to the nearest earlier sibling passing the question
                // test. With no such sibling, it falls back to the parent section itself.
                _previousSection = new SectionViewModel(Questionnaire.Sections.Where(s => s.ParentId == Section.ParentId && s.DisplayOrder < Section.DisplayOrder
                                                              && (!s.Questions.Any() &&
                                                              Questionnaire.Sections.Any(ss =>
                                                                      ss.ParentId == s.Id &&
                                                                      ss.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))
                                                              ||
                                                              s.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))).OrderByDescending(s => s.DisplayOrder).FirstOrDefault()
                                                              ?? Questionnaire.Sections.FirstOrDefault(s => s.Id == Section.ParentId));

                // Checks that a later qualifying sibling exists before choosing it. The query
                // below repeats the same filter and takes the earliest by DisplayOrder.
                if (Questionnaire.Sections.Any(s =>
                        s.Id != SectionId &&
                        s.ParentId == Section.ParentId &&
                        s.DisplayOrder > Section.DisplayOrder &&
                        (!s.Questions.Any() &&
                        Questionnaire.Sections.Any(ss =>
                                ss.ParentId == s.Id &&
                                ss.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))
                        ||
                        s.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))))
                {
                    _nextSection = new SectionViewModel(Questionnaire.Sections.Where(s => s.ParentId == Section.ParentId && s.DisplayOrder > Section.DisplayOrder
                                                              && (!s.Questions.Any() &&
                                                              Questionnaire.Sections.Any(ss =>
                                                                      ss.ParentId == s.Id &&
                                                                      ss.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))
                                                              ||
                                                              s.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))).OrderBy(s => s.DisplayOrder).FirstOrDefault());
                }
                else
                {
                    // When the subsection is the last qualifying child, Next leaves the parent. It
                    // goes to the first top-level or repeatable section after the parent that
                    // passes the question test.
                    var parent = Questionnaire.Sections.FirstOrDefault(s => s.Id == Section.ParentId);

                    if (parent != null)
                    {
                        var nextSection = Questionnaire.Sections.Where(s => (s.ParentId == null || s.IsRepeatable) && s.DisplayOrder > parent.DisplayOrder && (!s.Questions.Any() &&
                                                              Questionnaire.Sections.Any(ss =>
                                                                      ss.ParentId == s.Id &&
                                                                      ss.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))
                                                              ||
                                                              s.Questions.Any(q => !q.IsFromTabular && q.IsApplicable && q.IsVisible))).OrderBy(s => s.DisplayOrder).FirstOrDefault();
                        if (nextSection != null)
                        {
                            _nextSection = new SectionViewModel(nextSection);
                        }
                    }
                }
            }

            // Each template's {0} is filled with the target section's Code. Here the Show flags
            // are only ever set to true, so a missing target leaves the button as it was.
            var translator = new TranslateExtension();

            if (_previousSection != null)
            {
                ShowPrevious = true;
                PreviousButtonText = string.Format(translator.GetTranslation("PreviousSectionButton", "Back: {0}", false), _previousSection.Code);
            }
            if (_nextSection != null)
            {
                ShowNext = true;
                NextButtonText = string.Format(translator.GetTranslation("NextSectionButton", "Next: {0}", false), _nextSection.Code);
            }
        }

        /// <summary>
        /// Builds one string from every question in list order. A question with Id 7, value 3 and
        /// applicable gives "7||3||1#". A null value adds nothing between the separators. Equal
        /// strings give equal hashes, which lets callers detect a pass that changed nothing.
        /// </summary>
        int GetQuestionsHash()
        {
            var value = "";

            foreach (var q in Questions)
            {
                value += q.Id + "||";
                value += q.Value + "||";
                value += (q.IsApplicable ? 1 : 0) + "#";
            }

            return value.GetHashCode();
        }

        protected void UpdateQuestionList()
        {
            // Does nothing until _isInitialized is set, so formulas are not evaluated while the
            // page is still loading.
            if (!_isInitialized) return;
            int prvHash;
            int currHash;

            // One pass can change a value or applicability that another question's formula reads.
            // Passes therefore repeat until a pass leaves the hash unchanged.
            do
            {
                prvHash = GetQuestionsHash();
                CalculateApplicabilityAndAnswers();
                currHash = GetQuestionsHash();
            } while (prvHash != currHash);
        }

        /// <summary>
        /// Runs the same settle loop, but only when some question lists code in its
        /// PrecedingQuestions. Unlike the overload above, it does not check _isInitialized.
        /// </summary>
        protected void UpdateQuestionList(string code)
        {
            if (Questions.Any(qs => qs.PrecedingQuestions.Contains(code)))
            {
                int prvHash = 0;
                int currHash = 0;

                do
                {
                    prvHash = GetQuestionsHash();
                    CalculateApplicabilityAndAnswers();
                    currHash = GetQuestionsHash();
                } while (prvHash != currHash);
            }
        }

        void CalculateApplicabilityAndAnswers()
        {
            // Called before the formula helper is built, and the helper takes AllQuestionValues as
            // its question set.
            GetQuestionViewModelValues();

            var service = new BRADAVEL.ScoreFormula.FormulaHelper(GetNewInstanceOf<BRADAVEL.ScoreFormula.IExpressionEvaluator>())
            {
                Questions = AllQuestionValues
            };

            // Only questions with an applicability or autofill formula are touched. The list is
            // fixed before the loop starts writing values.
            var autoFillQuestions = Questions.Where(q => !string.IsNullOrEmpty(q.ApplicabilityFormula) || !string.IsNullOrEmpty(q.AutofillFormula)).ToList();

            foreach (var q in autoFillQuestions)
            {
                // Both handlers are removed whatever the question's kind, so the writes below do
                // not raise them. They are reattached at the end of each iteration.
                q.ValueChanged -= OnValueChanged;
                q.ValueChanged -= OnVaccineIdentifyingFieldChanged;
                var wasApplicable = true;
                var changed = false;
                if (!string.IsNullOrEmpty(q.ApplicabilityFormula))
                {
                    // Only the result "1" makes a question applicable, and any other string makes
                    // it not applicable. A question without an applicability formula counts as
                    // applicable.
                    wasApplicable = service.ApplyFormula(q.ApplicabilityFormula) == "1";
                }
                // Set only when an applicable question becomes not applicable. Becoming applicable
                // does not count as a change.
                changed = q.IsApplicable && !wasApplicable;
                q.IsApplicable = wasApplicable;
                if (!q.IsApplicable)
                {
                    // Questions whose secondary type is one of the four net/gross storage kinds
                    // keep their value. Other non-applicable dates and date-times become
                    // default(DateTime), and every other type becomes null.
                    if (q.CellType != BRADAVEL.App.Model.QuestionAnswerType.Date
                        && q.CellType != BRADAVEL.App.Model.QuestionAnswerType.TimeAndDate
                        && !(new BRADAVEL.App.Model.QuestionSecondaryType?[] { BRADAVEL.App.Model.QuestionSecondaryType.NetStorageFreezer, BRADAVEL.App.Model.QuestionSecondaryType.NetStorageRefrigerator, BRADAVEL.App.Model.QuestionSecondaryType.GrossStorageRefrigerator, BRADAVEL.App.Model.QuestionSecondaryType.GrossStorageFreezer }).Contains(q.SecondaryType)
                        )
                        q.Value = null;
                    else if (!(new BRADAVEL.App.Model.QuestionSecondaryType?[] { BRADAVEL.App.Model.QuestionSecondaryType.NetStorageFreezer, BRADAVEL.App.Model.QuestionSecondaryType.NetStorageRefrigerator, BRADAVEL.App.Model.QuestionSecondaryType.GrossStorageRefrigerator, BRADAVEL.App.Model.QuestionSecondaryType.GrossStorageFreezer }).Contains(q.SecondaryType)
                        )
                        q.Value = default(DateTime);
                }
                else
                {
                    // A date or date-time cleared to default(DateTime) earlier is filled with
                    // today's date (and the current time) again when it becomes applicable.
                    if (q.CellType == BRADAVEL.App.Model.QuestionAnswerType.Date && ((q.Value == null || (q.Value is System.DateTime && (DateTime)q.Value == default(DateTime)))))
                    {
                        q.Value = DateTime.Now;
                    }
                    else if (q.CellType == BRADAVEL.App.Model.QuestionAnswerType.TimeAndDate && (q.Value == null || (q.Value is System.DateTime && (DateTime)q.Value == default(DateTime))))
                    {
                        q.ValueDatePart = DateTime.Now.Date;
                        q.ValueTimePart = DateTime.Now.TimeOfDay;
                    }
                }

                // Autofill runs only for applicable questions. It also runs after a date was just
                // refilled above, so the formula's result replaces that date.
                if (q.IsApplicable && !string.IsNullOrEmpty(q.AutofillFormula))
                {
                    var value = service.ApplyFormula(q.AutofillFormula);
                    // An empty or "NaN" result is stored as "0".
                    if (string.IsNullOrWhiteSpace(value) || value == "NaN")
                    {
                        value = "0";
                    }

                    if (q.CellType == BRADAVEL.App.Model.QuestionAnswerType.WholeNumber)
                    {
                        // The value is parsed with the invariant culture and rounded to even at
                        // midpoints. For example, "2.5" becomes "2" and "3.5" becomes "4".
                        value = System.Math.Round(double.Parse(value, System.Globalization.CultureInfo.InvariantCulture), 0).ToString();
                    }

                    if (!changed)
                    {
                        // Also counts as a change when the autofilled text differs from the
                        // current value's string form, such as "4" replacing "4.0".
                        if (q.Value?.ToString() != value)
                        {
                            changed = true;
                        }
                    }

                    q.Value = value;
                }
                if (changed)
                {
                    // Pushes this question's new value into the helper. Questions later in this
                    // pass then evaluate their formulas against it rather than the stale value.
                    service.SetQuestionValues(QuestionViewModelToFormulaEntity(q));
                }


                // Vaccine identifying fields get their own handler. Other questions get
                // OnValueChanged unless they are typing cells, which are left with neither
                // handler.
                if (q.IsVaccineIdentifyingField)
                {
                    q.ValueChanged += OnVaccineIdentifyingFieldChanged;
                }
                else if (!q.IsTypingCell)
                {
                    q.ValueChanged += OnValueChanged;
                }
            }
        }
        #endregion
    }
}
