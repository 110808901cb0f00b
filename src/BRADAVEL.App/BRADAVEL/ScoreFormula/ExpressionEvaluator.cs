using System;
using System.Globalization;
using NCalc;

namespace BRADAVEL.ScoreFormula
{
    /// <summary>
    /// Evaluates what FormulaHelper leaves of a formula (numbers, arithmetic, comparisons, &amp;&amp; ||,
    /// if() and the like, and mean()) with NCalc. A true result gives "1" and a false one "0"; numbers
    /// are written with the invariant culture, and a result that is no finite number gives "NaN".
    /// Text that cannot be evaluated throws.
    /// </summary>
    public class ExpressionEvaluator : IExpressionEvaluator
    {
        public string Evaluate(string expression)
        {
            var ncalcExpression = new Expression(expression,
                ExpressionOptions.IgnoreCaseAtBuiltInFunctions | ExpressionOptions.AllowBooleanCalculation | ExpressionOptions.NoCache)
            {
                CultureInfo = CultureInfo.InvariantCulture
            };
            // avg() reaches the evaluator renamed to mean(), which NCalc does not know.
            ncalcExpression.Functions["mean"] = args =>
            {
                double total = 0;
                for (var i = 0; i < args.Count; i++)
                {
                    total += Convert.ToDouble(args.Evaluate(i), CultureInfo.InvariantCulture);
                }
                return total / args.Count;
            };

            var result = ncalcExpression.Evaluate();
            if (result is bool boolean)
            {
                return boolean ? "1" : "0";
            }
            // FormulaHelper's iferror() falls back on "NaN", so a division by zero gives that too.
            if (result is double number && double.IsInfinity(number))
            {
                return "NaN";
            }
            return Convert.ToString(result, CultureInfo.InvariantCulture);
        }
    }
}
