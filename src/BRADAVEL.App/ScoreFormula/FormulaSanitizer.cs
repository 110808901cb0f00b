/*
 * Rewrites a spreadsheet-style criteria formula into a string of val(), equals(), IF() calls and
 * &&/|| operators, ready for a later parser. Sanitize runs a fixed chain of text substitutions,
 * calling ParseAndOr, ParseNot and ReplaceWithVal in that order. The order matters: commas inside
 * function calls are masked before ParseAndOr splits on commas and restored only after
 * ReplaceWithVal. IFERROR is renamed around ParseAndOr so its "OR(" is not rewritten. Every step
 * uses string Replace, so each rewrite hits every identical occurrence in the formula, not just
 * the matched position.
 */
namespace ScoreFormula
{
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Criteria formula/expression sanitizer class that serves as a preparation 
    /// step before parsing to code-usable methods
    /// </summary>
    public static class FormulaSanitizer
    {
        /// <summary>
        /// Placeholder for commas inside calls matched by FunctionsRegex, so that ParseAndOr's
        /// Split(',') does not cut their arguments apart.
        /// </summary>
        private const string CommaSubstitute = "###commasubstitute###";

        public static readonly Regex QuestionRegex = new Regex(@"Q[0-9]+", RegexOptions.IgnoreCase);
        public static readonly Regex QuestionTextValueRegex = new Regex(@"Q[0-9]+=\""[^\""]+\""", RegexOptions.IgnoreCase);
        public static readonly Regex QuestionTextValueDifferentRegex = new Regex(@"Q[0-9]+<>\""[^\""]+\""", RegexOptions.IgnoreCase);
        public static readonly Regex VariableTextValueRegex = new Regex(@"[a-zA-Z0-9]+(_[a-zA-Z0-9]+)*=\""[^\""]+\""", RegexOptions.IgnoreCase);
        public static readonly Regex VariableTextValueDifferentRegex = new Regex(@"[a-zA-Z0-9]+(_[a-zA-Z0-9]+)*<>\""[^\""]+\""", RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches a question, an operator and a literal number, e.g. "Q3&gt;=10" or "Q2=-1.5";
        /// "&gt;=" still matches because the engine backtracks past "&gt;" when no digit follows
        /// it.
        /// </summary>
        public static readonly Regex QuestionNumberValueRegex = new Regex(@"Q[0-9]+(=|>|<|>=|<=|!=|<>|\/|\+|-|\*|,)-?\d+(?:(\.|,)\d+)?", RegexOptions.IgnoreCase);
        public static readonly Regex QuestionNumberValuePreRegex = new Regex(@"(=|>|<|>=|<=|!=|<>|\/|\+|-|\*|,)Q[0-9]+", RegexOptions.IgnoreCase);
        public static readonly Regex QuestionNumberFunctionRegex = new Regex(@"Q[0-9]+(=|>|<|>=|<=|!=|<>|\/|\+|-|\*)(num|contains|max|min|Q[0-9]+|year|today)", RegexOptions.IgnoreCase);
        /// <summary>
        /// The argument list ends at the first ')', so a call nested inside the arguments is cut
        /// short there.
        /// </summary>
        public static readonly Regex FunctionsRegex = new Regex(@"(contains|numval|numcontains|m(ax|in)|equals|search)[(][^[)]*[)]", RegexOptions.IgnoreCase);

        public static string Sanitize(string formula)
        {
            // Case-insensitive and unanchored, so "isnumber" is replaced even inside a longer
            // word.
            Regex isnumberRegex = new Regex("isnumber", RegexOptions.IgnoreCase);

            // Special case: to make formulas mentioning Survey General section "Questions!" works
            formula = formula.Replace("Questions!", "");
            // Only CRLF pairs are removed; a lone '\n' stays in the formula.
            formula = formula.Replace("\r\n", "");

            // Replace isnumber with isanswered, we deal with casting numbers with the "num" function
            formula = isnumberRegex.Replace(formula, "isanswered");

            // Trim spaces at the end of formula
            formula = formula.Trim(' ');

            // In case the formula is one single variable
            var isolatedVariableRegex = new Regex(@"[a-zA-Z0-9]+(_[a-zA-Z0-9]+)*", RegexOptions.IgnoreCase);
            // A whole formula that is one token becomes a value lookup, e.g. "Q5" → "val(Q5)" (a
            // lone "7" gives "val(7)"). "Q5>3" yields two matches, so it falls through.
            if (isolatedVariableRegex.Matches(formula).Count == 1)
            {
                foreach (Match var in isolatedVariableRegex.Matches(formula))
                {
                    if (var.ToString().Length == formula.Length)
                    {
                        return "val(" + formula + ")";
                    }
                }
            }

            // Non-question text comparisons, e.g. Score_A="high" → equals(Score_A,high), with the
            // text kept in its case. Any left side containing Q plus digits is skipped and handled
            // after the val wrapping.
            foreach (Match var in VariableTextValueRegex.Matches(formula))
            {
                int startPos = var.ToString().IndexOf('=');
                string varPart = var.ToString().Substring(0, startPos);
                if (FormulaSanitizer.QuestionRegex.IsMatch(varPart) == false)
                {
                    var startTextIndex = var.ToString().IndexOf("\"") + 1;
                    var endTextIndex = var.ToString().LastIndexOf("\"");
                    string textPart = var.ToString().Substring(startTextIndex, endTextIndex - startTextIndex);
                    formula = formula.Replace(var.ToString(), "equals(" + varPart + "," + textPart + ")");
                }
            }

            // Same rewrite for "<>", with "=0" appended to negate the result of equals.
            foreach (Match var in VariableTextValueDifferentRegex.Matches(formula))
            {
                int startPos = var.ToString().IndexOf('<');
                string varPart = var.ToString().Substring(0, startPos);
                if (FormulaSanitizer.QuestionRegex.IsMatch(varPart) == false)
                {
                    var startTextIndex = var.ToString().IndexOf("\"") + 1;
                    var endTextIndex = var.ToString().LastIndexOf("\"");
                    string textPart = var.ToString().Substring(startTextIndex, endTextIndex - startTextIndex);
                    formula = formula.Replace(var.ToString(), "equals(" + varPart + "," + textPart + ")=0");
                }
            }


            // Substitute: Question Answer (general)
            Regex yes_substitute = new Regex(@"""yes""", RegexOptions.IgnoreCase);
            Regex no_substitute = new Regex(@"""no""", RegexOptions.IgnoreCase);
            Regex na_substitute = new Regex(@"""na""", RegexOptions.IgnoreCase);
            // Quoted yes/no/na become 1, 0 and -1, so Q1="Yes" turns into Q1=1 and is later
            // wrapped as a number comparison. Non-question variables already lost their quotes at
            // the equals step, so they keep the words.
            formula = yes_substitute.Replace(formula, "1");
            formula = no_substitute.Replace(formula, "0");
            formula = na_substitute.Replace(formula, "-1");


            // HACK: Solve conflict between the comma used in function and the if formula
            // Substitute all commas used between parenthesis
            foreach (Match var in FunctionsRegex.Matches(formula))
            {
                // Only the commas in the call's text change; the Replace then applies to every
                // identical call in the formula.
                string strJoin = var.ToString().Replace(",", CommaSubstitute);
                formula = formula.Replace(var.ToString(), strJoin);
            }


            // HACK: Avoid substituting all the functions with val(), e.g. for numval or NOT
            formula = formula.Replace("IFERROR(", "IFERRO_R(");


            // Parse AND/OR functions
            formula = ParseAndOr(formula);


            // Restores the IFERROR name once ParseAndOr has finished, since its regex is
            // case-sensitive and no longer sees "OR(" in "IFERRO_R(".
            formula = formula.Replace("IFERRO_R(", "IFERROR(");


            // Parse NOT() function, convert to an equivalent IF formula
            formula = ParseNot(formula);


            // Runs after the NOT expansion, so the IF(...,0,1) text is scanned as well.
            formula = ReplaceWithVal(formula);


            // Restore commas to the formula
            formula = formula.Replace(CommaSubstitute, ",");


            // Replace Q1="XXXX"    with    Equals(Q1,XXXX)
            foreach (Match var in QuestionTextValueRegex.Matches(formula))
            {
                // The text between the first and last quote is taken, so Q1="Abc" gives
                // equals(Q1,abc) after lowercasing.
                var startTextIndex = var.ToString().IndexOf("\"") + 1;
                var endTextIndex = var.ToString().LastIndexOf("\"");
                string textPart = var.ToString().Substring(startTextIndex, endTextIndex - startTextIndex);
                string varPart = FormulaSanitizer.QuestionRegex.Match(var.ToString()).ToString();

                // It is case insensitive
                var newFormula = "equals(" + varPart + "," + textPart.ToLower() + ")";

                formula = formula.Replace(var.ToString(), newFormula);
            }


            // Replace Q1<>"XXXX"   with    Equals(Q1,XXXX)=0
            foreach (Match var in QuestionTextValueDifferentRegex.Matches(formula))
            {
                var startTextIndex = var.ToString().IndexOf("\"") + 1;
                var endTextIndex = var.ToString().LastIndexOf("\"");
                string textPart = var.ToString().Substring(startTextIndex, endTextIndex - startTextIndex);
                string varPart = FormulaSanitizer.QuestionRegex.Match(var.ToString()).ToString();

                // It is case insensitive
                var newFormula = "equals(" + varPart + "," + textPart.ToLower() + ")=0";

                formula = formula.Replace(var.ToString(), newFormula);
            }

            // Drops any quotes left over. isnumber(SEARCH(...)) was renamed to isanswered(SEARCH
            // earlier, and here it loses the wrapper name; the match is case-sensitive.
            return formula.Replace("\"", "").Replace("isanswered(SEARCH", "(SEARCH");
        }

        private static string ParseAndOr(string formula)
        {
            // Right-to-left matches are rewritten from the end backwards, so text before each
            // earlier match index stays unchanged. Inner calls are expanded first:
            // "AND(OR(a,b),c)" → "AND((a || b),c)" → "((a || b) && c)".
            Regex m = new Regex(@"AND\(|OR\(", System.Text.RegularExpressions.RegexOptions.RightToLeft);

            foreach (Match var in m.Matches(formula))
            {
                int startPos = var.Index + var.Length;
                // The end is searched in the current, already partly rewritten formula, not the
                // one the matches came from.
                int endPos = FindMatchingClosingParenthesis(startPos, formula);
                string fullExp = formula.Substring(var.Index, endPos - var.Index + 1);
                string varsParams = formula.Substring(startPos, endPos - startPos);
                string varNewFormula = string.Empty;
                string[] split = varsParams.Split(',');

                if (split.Length >= 2)
                {
                    if (fullExp.StartsWith("AND") || fullExp.StartsWith("OR"))
                    {
                        varNewFormula = "(";
                        // Arguments are joined untrimmed, e.g. "AND(a,b,c)": "(" → "(a &&" → "(a
                        // && b &&" → "(a && b && c)".
                        string funcName = fullExp.StartsWith("AND") ? " &&" : fullExp.StartsWith("OR") ? " ||" : "";
                        for (int i = 0; i < split.Length - 1; i++)
                        {
                            varNewFormula += "" + split[i] + "" + funcName;
                        }
                        varNewFormula += " " + split.Last() + ")";
                    }
                }
                else
                {
                    // A single argument is only put in parentheses.
                    varNewFormula = string.Format("({0})", varsParams);
                }

                formula = formula.Substring(0, var.Index) + varNewFormula + formula.Substring(endPos + 1);
            }

            return formula;
        }
        private static string ParseNot(string formula)
        {
            // Right-to-left for the same reason as in ParseAndOr, e.g. NOT(NOT(a)) →
            // NOT(IF(a,0,1)) → IF(IF(a,0,1),0,1).
            Regex m = new Regex(@"NOT\(", System.Text.RegularExpressions.RegexOptions.RightToLeft);

            foreach (Match var in m.Matches(formula))
            {
                int startPos = var.Index + var.Length;
                int endPos = FindMatchingClosingParenthesis(startPos, formula);
                string varsParams = formula.Substring(startPos, endPos - startPos);
                // Set the new formula variable IF(param,0,1)
                string varNewFormula = string.Format("IF({0},0,1)", varsParams);
                formula = formula.Substring(0, var.Index) + varNewFormula + formula.Substring(endPos + 1);
            }

            return formula;
        }

        private static int FindMatchingClosingParenthesis(int startPos, string formula)
        {
            // startPos is the index just after an opening parenthesis, so the count starts at 1.
            // For "AND(a,(b))" with startPos 4, the count goes to 2 at index 6, to 1 at 8 and to 0
            // at 9, so 9 is returned. -1 is returned when no match is found.
            int parenthesisCount = 1;
            for (int i = startPos; i < formula.Length; ++i)
            {
                switch (formula[i])
                {
                    case '(':
                        parenthesisCount++;
                        break;
                    case ')':
                        parenthesisCount--;
                        break;
                }
                if (parenthesisCount == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        // Q[0-9]*(=|>|<|>=|<=|!=|<>)   -->   val(Q[0-9]*)(=|>|<|>=|<=|!=|<>)
        private static string ReplaceWithVal(string formula)
        {
            // Q1=1
            foreach (Match var in QuestionNumberValueRegex.Matches(formula))
            {
                string v = var.ToString();
                string q = FormulaSanitizer.QuestionRegex.Match(v).ToString();
                // The Replace works on the matched text only, so "Q1=1" becomes "val(Q1)=1".
                v = v.Replace(q, "val(" + q + ")");
                formula = formula.Replace(var.ToString(), v);
            }

            // =1Q1
            foreach (Match var in QuestionNumberValuePreRegex.Matches(formula))
            {
                string v = var.ToString();
                string q = FormulaSanitizer.QuestionRegex.Match(v).ToString();
                v = v.Replace(q, "val(" + q + ")");
                // The lookahead (?![0-9]) keeps "=Q1" from also rewriting the front of "=Q12".
                // Regex.Escape makes operators like '+' or '*' literal.
                formula = Regex.Replace(formula, Regex.Escape(var.ToString()) + "(?![0-9])", v);
            }

            // Q1=1+max(
            foreach (Match var in QuestionNumberFunctionRegex.Matches(formula))
            {
                string v = var.ToString();
                foreach (Match var2 in FormulaSanitizer.QuestionRegex.Matches(v))
                {
                    // Every question in the match is wrapped, e.g. "Q3<max" → "val(Q3)<max".
                    v = v.Replace(var2.ToString(), string.Format("val({0})", var2));
                }
                formula = Regex.Replace(formula, Regex.Escape(var.ToString()) + "(?![0-9])", v);
            }

            // Q17/Q55  (not covered by the prefix 'val(' of previous regel)
            Regex QuestionDivNumberRegex = new Regex(@"(ABS[(])?Q[0-9]+(\/|\+|-|\*)", RegexOptions.IgnoreCase);
            // Catches questions still unwrapped before an arithmetic operator. For Q17/Q55, the
            // prefix step already gave "Q17/val(Q55)", and this step gives "val(Q17)/val(Q55)".
            // Questions that are already wrapped are followed by ')', so they do not match again.
            foreach (Match var in QuestionDivNumberRegex.Matches(formula))
            {
                string v = var.ToString();
                foreach (Match var2 in FormulaSanitizer.QuestionRegex.Matches(v))
                {
                    v = v.Replace(var2.ToString(), string.Format("val({0})", var2));
                }
                formula = formula.Replace(var.ToString(), v);
            }

            // Q17=Q90
            Regex QuestionNumberNumberRegex = new Regex(@"Q[0-9]+(=|>|<|>=|<=|!=|<>|\/|\+|-|\*)(val)", RegexOptions.IgnoreCase);
            // Finishes question-to-question comparisons: for Q17=Q90, the prefix step produced
            // "Q17=val(Q90)", and "Q17=val" matches here, giving "val(Q17)=val(Q90)".
            foreach (Match var in QuestionNumberNumberRegex.Matches(formula))
            {
                string v = var.ToString();
                foreach (Match var2 in FormulaSanitizer.QuestionRegex.Matches(v))
                {
                    v = v.Replace(var2.ToString(), string.Format("val({0})", var2));
                }
                formula = formula.Replace(var.ToString(), v);
            }

            return formula;
        }
    }
}
