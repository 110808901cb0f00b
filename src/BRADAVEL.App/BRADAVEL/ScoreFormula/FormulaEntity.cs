/*
 * Data holder for one formula input: its code, allowed values, given answers and answer-type
 * number.
 */
using System.Collections.Generic;

namespace BRADAVEL.ScoreFormula
{
    public class FormulaEntity
    {
        public string Code { get; set; }

        public List<string> PossibleValues { get; set; }

        public List<string> Answers { get; set; }

        public int AnswerType { get; set; }
    }
}
