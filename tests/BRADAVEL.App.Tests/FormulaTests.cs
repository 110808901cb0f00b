/*
 * Tests the score formula engine: Helper builds a FormulaHelper over an ExpressionEvaluator with
 * answered questions, and Answer makes a one-answer question. Some formulas go through
 * FormulaSanitizer.Sanitize first, written with upper-case codes and functions; others are given
 * in the helper's own lower-case form. A last test checks an HMAC-MD5 digest against a known key
 * and message.
 */
using System.Collections.Generic;
using System.Globalization;
using BRADAVEL.ScoreFormula;
using welsaFen.Security.Cryptography;
using Xunit;

namespace BRADAVEL.App.Tests
{
    public class FormulaTests
    {
        static FormulaHelper Helper(params FormulaEntity[] answers)
        {
            return new FormulaHelper(new ExpressionEvaluator()) { Questions = new List<FormulaEntity>(answers) };
        }

        static FormulaEntity Answer(string code, string value, int answerType = 4) =>
            new FormulaEntity { Code = code, Answers = new List<string> { value }, PossibleValues = new List<string>(), AnswerType = answerType };

        [Fact]
        public void Job32_FormulasAreComputedFromTheAnswers()
        {
            var helper = Helper(Answer("q1", "4"), Answer("q2", "6"), Answer("q3", "1.5"));

            // Comparisons yield "1" or "0": 4 < 6 gives "1" and 4 > 6 gives "0".
            Assert.Equal("1", helper.ApplyFormula(global::ScoreFormula.FormulaSanitizer.Sanitize("Q1<Q2")));
            Assert.Equal("0", helper.ApplyFormula(global::ScoreFormula.FormulaSanitizer.Sanitize("Q1>Q2")));
            Assert.Equal("24", helper.ApplyFormula(global::ScoreFormula.FormulaSanitizer.Sanitize("Q1*Q2")));
            // A decimal answer counts as the same number whatever the device's culture.
            Assert.Equal("5.5", helper.ApplyFormula("sum(q1,q3)"));
            Assert.Equal("4", helper.ApplyFormula("max(q1,q3)"));
            Assert.Equal("1.5", helper.ApplyFormula("min(q1,q3)"));
            // de-DE uses a comma as its decimal separator, so these calls check that "1.5" is
            // still read as one and a half; finally restores the culture for later tests on the
            // thread.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", helper.ApplyFormula("sumval(q3)"));
                Assert.NotEqual("NaN", helper.ValidateFormula("sumval(q3)+1"));
                Assert.Equal("1.5", helper.ApplyFormula("max(1,0.5+1)"));
                Assert.Equal("3.5", helper.ApplyFormula("val(2.5)+1"));
            }
            finally { CultureInfo.CurrentCulture = culture; }

            // A repeated call or a code that prefixes another one is rewritten in place only.
            helper = Helper(Answer("q1", "4"), Answer("q2", "6"), Answer("q12", "10"));
            // q1 is a prefix of q12, and 1 + 4 + 10 = 15 holds only if q12 is resolved whole
            // rather than as q1 followed by "2".
            Assert.Equal("15", helper.ApplyFormula(global::ScoreFormula.FormulaSanitizer.Sanitize("1+Q1+Q12")));
            // Each identical IF gives 1 since 4 < 6 and 6 > 0, so "2" shows both copies were
            // rewritten.
            Assert.Equal("2", helper.ApplyFormula(global::ScoreFormula.FormulaSanitizer.Sanitize("IF(AND(Q1<Q2,Q2>0),1,0)+IF(AND(Q1<Q2,Q2>0),1,0)")));
            Assert.Equal("2", helper.ApplyFormula(global::ScoreFormula.FormulaSanitizer.Sanitize("IF(NOT(Q1>Q2),1,0)+IF(NOT(Q1>Q2),1,0)")));
            Assert.Equal("12", helper.ApplyFormula("max(q1,q2)+max(q1,q2)"));
            Assert.NotEqual("NaN", helper.ValidateFormula("max(q1,q2)+max(q1,q2)"));

            // iferror() falls back on an error as well as on NaN.
            Assert.Equal("7", helper.ApplyFormula("iferror(sum(q9),7)"));

            // Codes come back comma-joined in formula order, including q3 and q4, which no
            // question here holds.
            Assert.Equal("q1,q2,q3,q4", helper.GetQuestionsFromFormula("sumval(q1)+val(q2)+sumdays(q3,q4)"));
            Assert.Equal("q5,q6", helper.GetQuestionsFromFormula("daysbetween(q5,q6)"));
        }

        [Fact]
        public void HmacMd5GivesTheRfc2104Value()
        {
            var hash = new HMACMD5("Jefe").ComputeHash("what do ya want for nothing?");

            // Lower-casing makes the comparison independent of the upper-case hex
            // Convert.ToHexString produces.
            Assert.Equal("750c783e6ab0b503eaa86e310a5db738", System.Convert.ToHexString(hash).ToLowerInvariant());
        }
    }
}
