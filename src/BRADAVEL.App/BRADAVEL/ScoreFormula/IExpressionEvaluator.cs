namespace BRADAVEL.ScoreFormula
{
    /// <summary>
    /// Interface that describes an object that is able to evaluate a mathematical expression
    /// </summary>
    public interface IExpressionEvaluator
    {
        /// <summary>
        /// Evaluates a mathematical expression represented in a string
        /// </summary>
        /// <param name="expression">The expression to be evaluated</param>
        /// <returns>The result of the mathematical operation</returns>
        string Evaluate(string expression);
    }
}
