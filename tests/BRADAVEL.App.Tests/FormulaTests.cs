using System.Collections.Generic;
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

            Assert.Equal("1", helper.ApplyFormula(global::ScoreFormula.FormulaSanitizer.Sanitize("Q1<Q2")));
            Assert.Equal("0", helper.ApplyFormula(global::ScoreFormula.FormulaSanitizer.Sanitize("Q1>Q2")));
            Assert.Equal("24", helper.ApplyFormula(global::ScoreFormula.FormulaSanitizer.Sanitize("Q1*Q2")));
            // A decimal answer counts as the same number whatever the device's culture.
            Assert.Equal("5.5", helper.ApplyFormula("sum(q1,q3)"));
            Assert.Equal("4", helper.ApplyFormula("max(q1,q3)"));
        }

        [Fact]
        public void HmacMd5GivesTheRfc2104Value()
        {
            var hash = new HMACMD5("Jefe").ComputeHash("what do ya want for nothing?");

            Assert.Equal("750c783e6ab0b503eaa86e310a5db738", System.Convert.ToHexString(hash).ToLowerInvariant());
        }
    }
}
