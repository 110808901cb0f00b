/*
 * Unit tests that build small questionnaires in memory through Q, Section and Questionnaire, then
 * check the results of Utils, SortComparer and FormulaHelper. The builders fill only the fields
 * those rules read, so each test sets up just the states it wants to compare. The applicability
 * test must register the expression evaluator with the Forms DependencyResolver before it calls
 * Utils. The other tests call their helpers directly and share no state.
 */
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using BRADAVEL.ScoreFormula;
using Xamarin.Forms.Internals;
using Xunit;

namespace BRADAVEL.App.Tests
{
    /// <summary>
    /// The rules the questionnaire jobs rest on: completion, applicability, the order of codes,
    /// sub-question letters and the evaluator's operators.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Id and Code are both the given code, and AnswerType holds the enum's integer value as a
        /// string; by default a question is applicable, visible, unanswered and has no formula.
        /// </summary>
        static Question Q(string code, QuestionAnswerType type, string value = null, bool applicable = true, bool visible = true, string formula = null) =>
            new Question
            {
                Id = code, Code = code, AnswerType = ((int)type).ToString(), Value = value,
                IsApplicable = applicable, IsVisible = visible, ApplicabilityFormula = formula
            };

        static QuestionnaireSection Section(string id, string parentId, params Question[] questions)
        {
            // ParentVersionId is set only for a child section, so a top section has both parent
            // fields null; the questionnaire and every section share VersionId "1".
            var section = new QuestionnaireSection { Id = id, VersionId = "1", Code = id, ParentId = parentId, ParentVersionId = parentId == null ? null : "1" };
            foreach (var question in questions)
            {
                section.Questions.Add(question);
            }
            return section;
        }

        static Questionnaire Questionnaire(params QuestionnaireSection[] sections)
        {
            var questionnaire = new Questionnaire { Id = "qn", VersionId = "1" };
            foreach (var section in sections)
            {
                questionnaire.Sections.Add(section);
            }
            return questionnaire;
        }

        [Fact]
        public void CompletionCountsAnswerableQuestionsAndApplicableTopSections()
        {
            var multiselect = Q("q6", QuestionAnswerType.Multiselect);
            // The option's last argument is true, which the test treats as checked, so the
            // multiselect counts as answered even though it has no Value.
            multiselect.Options.Add(new QuestionAnswerOption("o1", "One", "1", true));
            var column = Q("q8", QuestionAnswerType.Text);
            // IsFromTabular marks q8 as a column of a table, and the expected 50 for section a
            // holds only if q8 is left out of the count.
            column.IsFromTabular = true;
            var a = Section("a", null,
                Q("q1", QuestionAnswerType.Text, "x"),
                Q("q2", QuestionAnswerType.Text, " "),
                Q("q3", QuestionAnswerType.Label),
                Q("q4", QuestionAnswerType.Text, "x", applicable: false),
                Q("q5", QuestionAnswerType.Text, visible: false),
                multiselect,
                Q("q7", QuestionAnswerType.Tabular, "[[\"\",\"\"]]"),
                column);
            // Not applicable: its own 100 must not count.
            var b = Section("b", null, Q("q9", QuestionAnswerType.Text, "x", applicable: false));
            b.CompletionPercentage = 100;
            // A child section counts towards its parent only.
            var child = Section("c", "a", Q("q10", QuestionAnswerType.Text));
            var d = Section("d", null, Q("q11", QuestionAnswerType.Text, "x"));
            var questionnaire = Questionnaire(a, b, child, d);

            // a: q1 and the checked multiselect answered, q2 (blank) and the empty table not.
            Utils.CalculateSectionCompletionByQuestions(a, questionnaire);
            Utils.CalculateSectionCompletionByQuestions(d, questionnaire);
            Utils.CalculateQuestionnaireCompletion(questionnaire);

            // Section a counts only q1, q2, q6 and q7, since q3 is a label, q4 is not applicable,
            // q5 is hidden and q8 is a column; two of those four are answered, which gives 50.
            Assert.Equal(50, a.CompletionPercentage);
            Assert.Equal(100, d.CompletionPercentage);
            // 75 is the mean of a's 50 and d's 100; b's preset 100 and the child section c are
            // both left out.
            Assert.Equal(75, questionnaire.CompletionPercentage);

            // A section with nothing to answer is at 0.
            var labels = Section("e", null, Q("q12", QuestionAnswerType.Label));
            Utils.CalculateSectionCompletionByQuestions(labels, Questionnaire(labels));
            Assert.Equal(0, labels.CompletionPercentage);
        }

        [Fact]
        public void SectionApplicabilityFollowsVisibleQuestionsThenChildren()
        {
            var none = Section("a", null, Q("q1", QuestionAnswerType.Text, applicable: false), Q("q2", QuestionAnswerType.Text, applicable: false));
            var hiddenOnly = Section("b", null, Q("q3", QuestionAnswerType.Text, applicable: false), Q("q4", QuestionAnswerType.Text, visible: false));
            var one = Section("c", null, Q("q5", QuestionAnswerType.Text, applicable: false), Q("q6", QuestionAnswerType.Text));
            var parentOfNone = Section("p1", null);
            var childNone = Section("p1c", "p1", Q("q7", QuestionAnswerType.Text, applicable: false));
            var parentOfOne = Section("p2", null);
            var childNone2 = Section("p2a", "p2", Q("q8", QuestionAnswerType.Text, applicable: false));
            var childOne = Section("p2b", "p2", Q("q9", QuestionAnswerType.Text));
            var empty = Section("e", null);
            var questionnaire = Questionnaire(none, hiddenOnly, one, parentOfNone, childNone, parentOfOne, childNone2, childOne, empty);

            Assert.False(Utils.CheckSectionApplicability(questionnaire, none));
            Assert.False(Utils.CheckSectionApplicability(questionnaire, hiddenOnly));
            Assert.True(Utils.CheckSectionApplicability(questionnaire, one));
            // p1 has no questions of its own, so its result comes from its only child, p1c, which
            // has nothing applicable.
            Assert.False(Utils.CheckSectionApplicability(questionnaire, parentOfNone));
            Assert.True(Utils.CheckSectionApplicability(questionnaire, parentOfOne));
            // A section with neither questions nor children counts as applicable, unlike a section
            // whose questions are all ruled out.
            Assert.True(Utils.CheckSectionApplicability(questionnaire, empty));
        }

        [Fact]
        public void QuestionApplicabilityRunsFormulasUntilSettledAndClearsAnswers()
        {
            // Outside the app nothing has set Forms' resolver; Utils asks it for the evaluator.
            DependencyResolver.ResolveUsing(type => type == typeof(IExpressionEvaluator) ? new ExpressionEvaluator() : null);
            // q2 starts not applicable, so the pass has to switch it on: q1 is a Boolean holding
            // "1", so equals(q1,1) holds.
            var shown = Q("q2", QuestionAnswerType.Text, applicable: false, formula: "equals(q1,1)");
            // equals(q1,0) fails, so q3 is switched off and its answer "x" is cleared.
            var hidden = Q("q3", QuestionAnswerType.Text, "x", formula: "equals(q1,0)");
            var chained = Q("q4", QuestionAnswerType.Text, "y", formula: "isanswered(q3)");
            var noFormula = Q("q5", QuestionAnswerType.Text, "z", applicable: false);
            var questionnaire = Questionnaire(Section("a", null, Q("q1", QuestionAnswerType.Boolean, "1"), shown, hidden, chained, noFormula));

            Utils.CalculateQuestionApplicability(questionnaire);

            Assert.True(shown.IsApplicable);
            Assert.False(hidden.IsApplicable);
            Assert.Null(hidden.Value);
            // q4 only falls once q3's answer is gone: a later pass.
            Assert.False(chained.IsApplicable);
            Assert.Null(chained.Value);
            // A question without a formula keeps its stored flag and its value, even when it is
            // not applicable.
            Assert.False(noFormula.IsApplicable);
            Assert.Equal("z", noFormula.Value);
        }

        [Fact]
        public void SortComparerOrdersCodesNaturally()
        {
            var codes = new object[] { "1.2.10", "1.10", "1.2.9", "A10", "1.2", null, "a2", "1.2.1" };
            var numbers = new object[] { 10, 9.5, 2L };

            // Codes compare segment by segment as numbers: "1.2.9" comes before "1.2.10", "1.2"
            // before its extension "1.2.1", and "1.2.10" before "1.10" because 2 < 10 in the
            // second segment. Null sorts first, and "a2" comes before "A10" because 2 < 10.
            Assert.Equal(new object[] { null, "1.2", "1.2.1", "1.2.9", "1.2.10", "1.10", "a2", "A10" }, codes.OrderBy(c => c, new SortComparer()));
            // Numbers of different types (long, double and int) are ordered by value.
            Assert.Equal(new object[] { 2L, 9.5, 10 }, numbers.OrderBy(n => n, new SortComparer()));
            // A number against text compares as text, still by value.
            Assert.True(new SortComparer().Compare(9, "10") < 0);
        }

        [Fact]
        public void NumberToLetterCountsLikeColumnNames()
        {
            // The letters form a base-26 count with no zero digit: 27 = 1×26+1 gives "AA", 52 =
            // 1×26+26 gives "AZ", and 53 = 2×26+1 gives "BA".
            Assert.Equal("A", Utils.NumberToLetter(1));
            Assert.Equal("Z", Utils.NumberToLetter(26));
            Assert.Equal("AA", Utils.NumberToLetter(27));
            Assert.Equal("AZ", Utils.NumberToLetter(52));
            Assert.Equal("BA", Utils.NumberToLetter(53));
            // Zero has no letters, so the result is an empty string.
            Assert.Equal("", Utils.NumberToLetter(0));
        }

        [Fact]
        public void EvaluatorOperatorsThroughApplyFormula()
        {
            // With an empty Questions list the formulas refer to no question, so only literal
            // operands are evaluated.
            var helper = new FormulaHelper(new ExpressionEvaluator()) { Questions = new List<FormulaEntity>() };

            // 6 shows that the operators run left to right, since (7-2)+1 = 6 where 7-(2+1) would
            // give 4.
            Assert.Equal("6", helper.ApplyFormula("7-2+1"));
            // Division is not integer division: 9/2 gives 4.5 rather than 4.
            Assert.Equal("4.5", helper.ApplyFormula("9/2"));
            // A comparison yields "1" when true and "0" when false; "=" tests equality and "<>"
            // inequality.
            Assert.Equal("1", helper.ApplyFormula("3=3"));
            Assert.Equal("1", helper.ApplyFormula("2<=2"));
            Assert.Equal("0", helper.ApplyFormula("3>=4"));
            Assert.Equal("1", helper.ApplyFormula("3<>4"));
            // && and || combine those 0/1 results: false and true gives 0, and false or true gives
            // 1.
            Assert.Equal("0", helper.ApplyFormula("(1=1 && 2=3)"));
            Assert.Equal("1", helper.ApplyFormula("(1=2 || 2=2)"));
            // IF returns its second argument when the condition holds, so 2>1 gives 10; AVG of 2
            // and 4 is 3.
            Assert.Equal("10", helper.ApplyFormula("IF(2>1,10,20)"));
            Assert.Equal("3", helper.ApplyFormula("AVG(2,4)"));
            // A division by zero gives NaN, which iferror() replaces.
            Assert.Equal("NaN", helper.ApplyFormula("1/0"));
            Assert.Equal("5", helper.ApplyFormula("iferror(1/0,5)"));
        }
    }
}
