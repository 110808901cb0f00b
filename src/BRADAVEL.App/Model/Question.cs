/*
 * Defines a Realm-persisted question record. It holds identity and version ids, display text,
 * formula strings and answer options, plus per-answer state such as value, author, date and flags.
 * The copy constructor builds a new instance from an existing one. Equality is decided by id,
 * version and current value only. Properties marked Ignored carry section placement in memory
 * without being stored.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace BRADAVEL.App.Model
{
    [Preserve(AllMembers = true)]
    public class Question : RealmObject
    {
        /// <summary>
        /// Realm needs a parameterless constructor to materialize stored objects, and Preserve
        /// keeps the linker from stripping it.
        /// </summary>
        [Preserve]
        public Question() { }
        /// <summary>
        /// Scalar members and Comment are assigned straight across, while Options and
        /// QuestionsEvolved are refilled with newly constructed items. RepeatableSectionId and
        /// SectionId are not carried over, so callers must set them again on the copy.
        /// </summary>
        public Question(Question q) 
        {
            this.Id = q.Id;
            this.VersionId = q.VersionId;
            this.ParentId = q.ParentId;
            this.ParentVersionId = q.ParentVersionId;

            this.AnswerType = q.AnswerType;
            this.Order = q.Order;
            this.Title = q.Title;
            this.Guidance = q.Guidance;
            this.Placeholder = q.Placeholder;
            this.ApplicabilityFormula = q.ApplicabilityFormula;
            this.ValidationFormula = q.ValidationFormula;
            this.Default = q.Default;
            this.Value = q.Value;
            this.Author = q.Author;
            this.Date = q.Date;
            this.Code = q.Code;
            this.IsApplicable = q.IsApplicable;
            this.IsVisible = q.IsVisible;
            this.Validation = q.Validation;
            this.SupplyChainLevels = q.SupplyChainLevels;
            this.Comment = q.Comment;
            this.Resources = q.Resources;
            this.IsFromTabular = q.IsFromTabular;
            this.AutofillFormula = q.AutofillFormula;
            this.SecondaryType = q.SecondaryType;
            this.GlobalVariable = q.GlobalVariable;
            this.QuestionType = q.QuestionType;
            this.UsesCapacityCalculator = q.UsesCapacityCalculator;
            this.IsFlagged = q.IsFlagged;           
            this.CalculatedValue = q.CalculatedValue;
            this.CalculatorParameters = q.CalculatorParameters;



            // Each option is rebuilt from only Id, Key, Value and Checked, so any other option
            // member is left at its default in the copy.
            foreach (QuestionAnswerOption o in q.Options) 
            { 
                this.Options.Add(new QuestionAnswerOption(o.Id, o.Key, o.Value, o.Checked));
            }

            // Evolved entries keep only their Code.
            foreach (QuestionEvolved qe in q.QuestionsEvolved) 
            {
                this.QuestionsEvolved.Add(new QuestionEvolved(qe.Code));
            }
        }

        [Preserve]
        public string Id { get; set; }

        [Preserve]
        public string VersionId { get; set; }

        [Preserve]
        public string ParentId { get; set; }

        [Preserve]
        public string ParentVersionId { get; set; }

        [Preserve]
        public string AnswerType { get; set; }

        [Preserve]
        public int Order { get; set; }

        [Preserve]
        public string Title { get; set; }

        [Preserve]
        public string Guidance { get; set; }


        [Preserve]
        public string Placeholder { get; set; }

        [Preserve]
        public string ApplicabilityFormula { get; set; }

        [Preserve]
        public string ValidationFormula { get; set; }

        [Preserve]
        public string AutofillFormula { get; set; }

        [Preserve]
        public IList<string> Default { get; }

        [Preserve]
        public IList<QuestionEvolved> QuestionsEvolved { get; }


        [Preserve]
        public IList<ApplicableSupplyChainLevel> SupplyChainLevels { get; }

        [Preserve]
        public IList<Validation> Validation { get; }

        [Preserve]
        public IList<QuestionAnswerOption> Options { get; }

        [Preserve]
        public QuestionComment Comment { get; set; }

        [Preserve]
        public IList<QuestionResource> Resources { get; }

        #region managing states


        [Preserve]
        public string Value { get; set; }

        [Preserve]
        public string Author { get; set; }

        /// <summary>
        /// Null means no answer date has been recorded.
        /// </summary>
        [Preserve]
        public DateTimeOffset? Date { get; set; }

        [Preserve]
        public string Code { get; set; }

        /// <summary>
        /// Equality ignores title, formulas and flags. Two questions with Id "a" and VersionId "1"
        /// compare equal only while their Value strings match, so "yes" against "no" gives false. A
        /// null or non-Question argument also gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var question = obj as Question;

            return question != null && question.Id == this.Id && question.VersionId == this.VersionId && question.Value == this.Value;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [Preserve]
        public bool IsApplicable { get; set; }

        [Preserve]
        public bool IsVisible { get; set; }

        #endregion

        [Preserve]
        public bool IsFromTabular { get; set; }

        [Preserve]
        public bool IsFlagged { get; set; }

        [Preserve]
        public string CalculatedValue { get; set; }

        [Preserve]
        public string CalculatorParameters { get; set; }

        [Preserve]
        public string SecondaryType { get; set; }

        /// <summary>
        /// Each check compares SecondaryType with an enum member's name using case-sensitive string
        /// equality, so a null or differently cased value yields false.
        /// </summary>
        public bool IsSupplyChainParameters => SecondaryType == QuestionSecondaryType.SupplyChainParameters.ToString();
        public bool IsVaccinationSchedule => SecondaryType == QuestionSecondaryType.VaccinationSchedule.ToString();
        public bool IsStockStatus => SecondaryType == QuestionSecondaryType.StockStatus.ToString();

        [Preserve]
        public bool UsesCapacityCalculator { get; set; }

        [Preserve]
        public string GlobalVariable { get; set; }

        [Preserve]
        public int QuestionType { get; set; }

        #region Virtual Properties

        /// <summary>
        /// Ignored keeps these two out of Realm storage; they hold placement data only while the
        /// object lives in memory.
        /// </summary>
        [Ignored]
        public string RepeatableSectionId { get; set; }

        [Ignored]
        public string SectionId { get; set; }
        #endregion
    }
}
