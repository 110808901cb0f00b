/*
 * Turns text formulas over a list of answered question entities into results. Each recognised
 * function call is rewritten into literal text, and the remaining expression is handed to the
 * injected evaluator. GetQuestionsFromFormula records each call's argument text and puts "0" in
 * its place. ValidateFormula puts a random non-zero number in its place to test whether the
 * expression shape evaluates. ApplyFormula puts a value computed from Questions in its place, so
 * Questions must be filled through SetQuestionValues first. All three repeatedly take the
 * rightmost call of one function name, find its closing parenthesis, and go through the names in a
 * fixed order in which a longer name ending in a shorter one is handled first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace BRADAVEL.ScoreFormula
{
    /// <summary>
    /// Keeps one mutable entity list that the Perform helpers read. ApplyFormula and its helpers
    /// call each other recursively, through iferror, max, min, sumdays and daysbetween, all against
    /// that same list.
    /// </summary>
    public class FormulaHelper
    {
        /// <summary>
        /// Receives the fully rewritten formula text from ValidateFormula and ApplyFormula. Its
        /// string result is returned to their callers unchanged, and any exception it throws is
        /// turned into "NaN" or "Error: ..." by their catch blocks.
        /// </summary>
        private readonly IExpressionEvaluator _evaluator;
        /// <summary>
        /// Boolean results are written into the expression as "1" and "0", so they stay numeric
        /// text that the evaluator can combine with other terms.
        /// </summary>
        private const string TrueString = "1";
        private const string FalseString = "0";

        /// <summary>
        /// Has no initializer and the constructor does not set it, so it must be assigned before
        /// SetQuestionValues or ApplyFormula runs. It may hold several entities with the same Code.
        /// Lookups match Code exactly against formula text that has been lowercased, so only
        /// entities with lowercase codes are ever found.
        /// </summary>
        public List<FormulaEntity> Questions { get; set; }
        /// <summary>
        /// Stores the evaluator and compiles the rejection pattern once, so repeated calls on the
        /// same instance reuse it.
        /// </summary>
        public FormulaHelper(IExpressionEvaluator expressionEvaluator)
        {
            _evaluator = expressionEvaluator; 
            // The pattern matches: "(" directly followed by a comma, =, >, <, +, *, &&, || or /;
            // any of those or - directly before ")"; && or || next to another operator or comma,
            // with optional whitespace between them; any letter other than q followed by digits;
            // or text that starts with /, *, && or ||. For example "(+2)" and "x1+2" match and are
            // rejected, while "(-2)" and "q1+2" do not match.
            _badFormulaRegex = new Regex(@"(\((,|=|>|<|\+|\*|&&|\|\||\/)|(,|=|>|<|\+|-|\*|&&|\|\||\/)\))|((&&|\|\|)\s*(,|=|<|>|\+|\*|\/))|((,|=|<|>|\+|\*|-|\/)\s*(&&|\|\|))|(([a-pA-P]|[r-zR-Z])\d+)|(^(\/|\*|&&|\|\|))");
        }

        /// <summary>
        /// Removes every entity carrying this code, then appends the new one, so afterwards the
        /// code has exactly one entity, at the end of the list. Example: [q1(a), q2, q1(b)] with
        /// q1(c) set becomes [q2, q1(c)].
        /// </summary>
        public void SetQuestionValues(FormulaEntity entity)
        {
            Questions.RemoveAll(q => q.Code == entity.Code);
            Questions.Add(entity);
        }

        /// <summary>
        /// First removes existing entities for each distinct incoming code, then appends the whole
        /// list. Codes absent from the input are left untouched, and duplicates inside the input
        /// survive as several entities per code, which nument counts and numval and sumval add up.
        /// An empty list changes nothing.
        /// </summary>
        public void SetQuestionValues(List<FormulaEntity> questions)
        {
            foreach (var qt in questions.Select(a => a.Code).Distinct())
            {
                Questions.RemoveAll(q => q.Code == qt);
            }
            Questions.AddRange(questions);
        }

        /// <summary>
        /// Checked only after every call has been substituted, just before evaluation. A match
        /// makes the caller return null instead of evaluating.
        /// </summary>
        private readonly Regex _badFormulaRegex;

        /// <summary>
        /// NextDouble is in [0, 1), so the result lies in [0.001, 1.0) and is never zero; a
        /// substituted call used as a divisor therefore cannot produce division by zero. Example:
        /// NextDouble 0.5 gives 0.001 + 0.4995 = 0.5005.
        /// </summary>
        private double randomNumber(Random random)
        {
            return 0.001 + random.NextDouble() * 0.999;
        }

        /// <summary>
        /// Returns the argument texts of the recognised calls joined by commas, in the order they
        /// were taken. It returns "" for null or empty input, and returns an exception's message
        /// instead of throwing. Example: "sum(q1,q2)+count(q3)" records "q3" in the count pass,
        /// leaving "sum(q1,q2)+0", and then "q1,q2" in the sum pass, giving "q3,q1,q2".
        /// </summary>
        public string GetQuestionsFromFormula(string formula)
        {
            if (string.IsNullOrEmpty(formula)) return "";

            string sub, comp;
            int i, j, f;

            List<string> subs = new List<string>();
            // With spaces removed and case lowered, name searches and the recorded codes are
            // space-free and lowercase. After "avg" becomes "mean", no loop below looks for that
            // name, so its arguments are not recorded.
            formula =  formula.Replace(" ", "").ToLower().Replace("avg", "mean");

            try
            {

                // f is the rightmost "count(", i the first character after its "(", and j the
                // index of the matching ")". Replace swaps every identical copy of the call text
                // at once, so "count(q1)+count(q1)" records "q1" only once and becomes "0+0".
                // Because each call shrinks to "0", the loop ends once no copy is left.
                while (formula.LastIndexOf("count(") >= 0)
                {
                    f = formula.LastIndexOf("count(");
                    i = f + 6;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }

               
                // Inner calls are taken by earlier loops, so an outer call records their "0"
                // placeholder. Example: "sum(count(q1))" becomes "sum(0)" in the count pass, and
                // the sum pass then records "0", giving "q1,0".
                while (formula.LastIndexOf("sum(") >= 0)
                {
                    f = formula.LastIndexOf("sum(");
                    i = f + 4;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }

                // "count(" never occurs inside "countif(", so the count pass above cannot consume
                // a countif call and the order between the two loops does not matter.
                while (formula.LastIndexOf("countif(") >= 0)
                {
                    f = formula.LastIndexOf("countif(");
                    i = f + 8;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }


                while (formula.LastIndexOf("max(") >= 0)
                {
                    f = formula.LastIndexOf("max(");
                    i = f + 4;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }

                while (formula.LastIndexOf("min(") >= 0)
                {
                    f = formula.LastIndexOf("min(");
                    i = f + 4;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }


                while (formula.LastIndexOf("year(") >= 0)
                {
                    f = formula.LastIndexOf("year(");
                    i = f + 5;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }


                while (formula.LastIndexOf("isanswered(") >= 0)
                {
                    f = formula.LastIndexOf("isanswered(");
                    i = f + 11;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }


                while (formula.LastIndexOf("numopt(") >= 0)
                {
                    f = formula.LastIndexOf("numopt(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }


                // Must run before the "contains(" loop, because "contains(" also matches the tail
                // of "numcontains(". Here the argument ends at the first comma, not at the closing
                // parenthesis, and the replaced text includes that comma: "numcontains(q1,yes)+1"
                // records "q1" and leaves "0yes)+1". With no comma, IndexOf returns -1 and
                // Substring throws.
                while (formula.LastIndexOf("numcontains(") >= 0)
                {
                    f = formula.LastIndexOf("numcontains(");
                    i = f + 12;
                    j = formula.IndexOf(",",i);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }

                // Records only the first argument, up to the first comma, like the numcontains
                // pass; the remaining argument text stays in the formula.
                while (formula.LastIndexOf("contains(") >= 0)
                {
                    f = formula.LastIndexOf("contains(");
                    i = f + 9;
                    j = formula.IndexOf(",", i);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }

                // Same first-argument-only rule as contains: "equals(q2,no)" records "q2".
                while (formula.LastIndexOf("equals(") >= 0)
                {
                    f = formula.LastIndexOf("equals(");
                    i = f + 7;
                    j = formula.IndexOf(",", i);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }

                // Records the whole text between the parentheses, including any commas.
                while (formula.LastIndexOf("numsel(") >= 0)
                {
                    f = formula.LastIndexOf("numsel(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }

                while (formula.LastIndexOf("nument(") >= 0)
                {
                    f = formula.LastIndexOf("nument(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }

                // Runs before the final "val(" pass, which would otherwise match the tail of
                // "numval(". Like contains, it stops at the first comma, so only the code is
                // recorded.
                while (formula.LastIndexOf("numval(") >= 0)
                {
                    f = formula.LastIndexOf("numval(");
                    i = f + 7;
                    j = formula.IndexOf(",", i);
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }

                // Records the whole argument list, so "search(abc,q1)" contributes "abc,q1", and
                // the searched-for text appears among the codes.
                while (formula.LastIndexOf("search(") >= 0)
                {
                    f = formula.LastIndexOf("search(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula); 
                    sub = formula.Substring(i, j - i);
                    subs.Add(sub);

                    comp = formula.Substring(f, (j - f) + 1);

                    formula = formula.Replace(comp, "0");
                }

                // sumval( is taken before val(, because "val(" also matches the tail of "sumval("
                // (and of "numval(", taken above).
                foreach (var name in new[] { "sumval(", "val(", "sumdays(", "daysbetween(" })
                {
                    // Uses name.Length in place of the fixed offsets above. Otherwise it is the
                    // same take-rightmost, record, replace-with-"0" step.
                    while (formula.LastIndexOf(name) >= 0)
                    {
                        f = formula.LastIndexOf(name);
                        i = f + name.Length;
                        j = findMatchingClosingParenthesis(i, formula);
                        sub = formula.Substring(i, j - i);
                        subs.Add(sub);

                        comp = formula.Substring(f, (j - f) + 1);

                        formula = formula.Replace(comp, "0");
                    }
                }

                // Entries that already contain commas merge into the joined text, so ["q3",
                // "q1,q2"] becomes "q3,q1,q2" and the original grouping cannot be recovered.
                return string.Join(",", subs);
            }
            catch (Exception ex)
            {
                // Unbalanced input reaches here: findMatchingClosingParenthesis returns -1 and the
                // following Substring throws, so the caller gets this message in place of a code
                // list.
                return ex.Message;
            }
        }

        /// <summary>
        /// Dry-runs a formula without reading answers: each call becomes a random number in [0.001,
        /// 1.0), and the rest goes to the evaluator. It returns null for blank input or a rejected
        /// shape, the evaluator's result on success, and "NaN" when anything throws, including the
        /// evaluator.
        /// </summary>
        public string ValidateFormula(string formula)
        {
            if (string.IsNullOrWhiteSpace(formula)) return null;
            string sub = "";
            // Quotes are dropped, and "umval(" is masked as "umv_al(" so that "sumval(" and
            // "numval(" become "sumv_al(" and "numv_al(", which the "val(" loop below cannot
            // match. The mask is undone right after that loop.
            formula = formula.ToLower().Replace("avg", "mean").Replace("\"", "").Replace("umval(", "umv_al(");

            int i, j, f;
            Regex r;
            // One generator per validation, shared by every substitution below.
            Random random = new Random();
            try
            {
                // The last comma separates the fallback, so the value expression may itself
                // contain commas: "iferror(max(1,2),0)" validates "max(1,2)" with fallback "0". A
                // nested "NaN" is replaced by the fallback text. A nested null (blank or rejected)
                // makes Replace delete the call text. With no comma, Substring(0, -1) throws and
                // the whole result is "NaN".
                while (formula.LastIndexOf("iferror(") >= 0)
                {
                    f = formula.LastIndexOf("iferror(");
                    i = f + 8;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    string args = formula.Substring(i, j - i);
                    int lastComma = args.LastIndexOf(',');
                    string valueExpression = args.Substring(0, lastComma);
                    string fallback = args.Substring(lastComma + 1);
                    var res = ValidateFormula(valueExpression);
                    if(res=="NaN")
                    {
                        res = fallback;
                    }
                    formula = formula.Replace(sub, res);
                }
                // Runs while sumval and numval are still masked, so only plain val calls are
                // replaced here.
                while (formula.LastIndexOf("val(") >= 0)
                {
                    f = formula.LastIndexOf("val(");
                    i = f + 4;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                // From here "numval(" and "sumval(" are visible again, and the loops below replace
                // them as whole calls.
                formula = formula.Replace("umv_al(", "umval(");
                while (formula.LastIndexOf("count(") >= 0)
                {
                    f = formula.LastIndexOf("count(");
                    i = f + 6;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                while (formula.LastIndexOf("sum(") >= 0)
                {
                    f = formula.LastIndexOf("sum(");
                    i = f + 4;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                while (formula.LastIndexOf("countif(") >= 0)
                {
                    f = formula.LastIndexOf("countif(");
                    i = f + 8;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                // Replace substitutes every "today()" at once, so the loop body runs a single
                // time, and all occurrences receive the same random value.
                while (formula.LastIndexOf("today()") >= 0)
                {
                    formula = formula.Replace("today()", randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                while (formula.LastIndexOf("year(") >= 0)
                {
                    f = formula.LastIndexOf("year(");
                    i = f + 5;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                while (formula.LastIndexOf("isanswered(") >= 0)
                {
                    f = formula.LastIndexOf("isanswered(");
                    i = f + 11;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                while (formula.LastIndexOf("numopt(") >= 0)
                {
                    f = formula.LastIndexOf("numopt(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }

                // Runs before "contains(" for the tail-match reason described in
                // GetQuestionsFromFormula. Unlike there, the whole call up to its matching
                // parenthesis is replaced.
                while (formula.LastIndexOf("numcontains(") >= 0)
                {
                    f = formula.LastIndexOf("numcontains(");
                    i = f + 12;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                while (formula.LastIndexOf("contains(") >= 0)
                {
                    f = formula.LastIndexOf("contains(");
                    i = f + 9;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                while (formula.LastIndexOf("equals(") >= 0)
                {
                    f = formula.LastIndexOf("equals(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }

                while (formula.LastIndexOf("numsel(") >= 0)
                {
                    f = formula.LastIndexOf("numsel(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                while (formula.LastIndexOf("nument(") >= 0)
                {
                    f = formula.LastIndexOf("nument(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                while (formula.LastIndexOf("search(") >= 0)
                {
                    f = formula.LastIndexOf("search(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }
                while (formula.LastIndexOf("numval(") >= 0)
                {
                    f = formula.LastIndexOf("numval(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }

                while (formula.LastIndexOf("sumval(") >= 0)
                {
                    f = formula.LastIndexOf("sumval(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    sub = formula.Substring(f, (j - f) + 1);
                    formula = formula.Replace(sub, randomNumber(random).ToString(CultureInfo.InvariantCulture));
                }

                //max(a,max(b,c))
                r = new Regex(@"max\(");
                // The matches are found once, on the current text, and walked from last to first.
                // Replacing a later call changes text only at or after its index, so earlier
                // indices stay valid; end is recomputed on the current formula. Example:
                // "max(1,max(2,3))" matches at 0 and 6; index 6 first gives "max(1,0.42)", then
                // index 0 gives one random number.
                if (r.IsMatch(formula))
                {
                    var matches = r.Matches(formula);
                    for (int idx = matches.Count - 1; idx >= 0; idx--)
                    {
                        var match = matches[idx];
                        int start = match.Index + match.Length;
                        int end = findMatchingClosingParenthesis(start, formula);

                        List<string> arguments = new List<string>();
                        var argText = formula.Substring(start, end - start);
                        string arg = "";
                        // A comma splits only when the collected text has no unclosed "(" (the
                        // count of "(" is at most the count of ")"), so commas inside nested
                        // parentheses stay in their argument: "1,(2,3)" gives ["1", "(2,3)"]. The
                        // extra step at i1 == Length flushes the last argument, so an empty
                        // argument text still yields one empty argument.
                        for (int i1 = 0; i1 <= argText.Length; i1++)
                        {
                            if (i1 == argText.Length)
                            {
                                arguments.Add(arg);
                            }
                            else
                            {
                                if (argText[i1] == ',' && arg.Count(c => c == '(') <= arg.Count(c => c == ')'))
                                {
                                    arguments.Add(arg);
                                    arg = "";
                                }
                                else
                                {
                                    arg = arg + argText[i1].ToString();
                                }
                            }
                        }
                        // Only the call span from the name through its closing parenthesis is
                        // replaced; the split arguments play no part in the substituted value.
                        formula = formula.Substring(0, match.Index) + randomNumber(random).ToString(CultureInfo.InvariantCulture) + formula.Substring(end + 1);
                    }
                }



                //min(a,min(b,c))
                r = new Regex(@"min\(");
                if (r.IsMatch(formula))
                {
                    var matches = r.Matches(formula);
                    for (int idx = matches.Count - 1; idx >= 0; idx--)
                    {
                        var match = matches[idx];
                        int start = match.Index + match.Length;
                        int end = findMatchingClosingParenthesis(start, formula);

                        List<string> arguments = new List<string>();
                        var argText = formula.Substring(start, end - start);
                        string arg = "";
                        for (int i1 = 0; i1 <= argText.Length; i1++)
                        {
                            if (i1 == argText.Length)
                            {
                                arguments.Add(arg);
                            }
                            else
                            {
                                if (argText[i1] == ',' && arg.Count(c => c == '(') <= arg.Count(c => c == ')'))
                                {
                                    arguments.Add(arg);
                                    arg = "";
                                }
                                else
                                {
                                    arg = arg + argText[i1].ToString();
                                }
                            }
                        }
                        formula = formula.Substring(0, match.Index) + randomNumber(random).ToString(CultureInfo.InvariantCulture) + formula.Substring(end + 1);
                    }
                }

                //sumdays
                r = new Regex(@"sumdays\(");
                // Same reverse-order substitution as max and min. Date arguments are not checked
                // here, so any argument text passes.
                if (r.IsMatch(formula))
                {
                    var matches = r.Matches(formula);
                    for (int idx = matches.Count - 1; idx >= 0; idx--)
                    {
                        var match = matches[idx];
                        int start = match.Index + match.Length;
                        int end = findMatchingClosingParenthesis(start, formula);

                        List<string> arguments = new List<string>();
                        var argText = formula.Substring(start, end - start);
                        string arg = "";
                        for (int i1 = 0; i1 <= argText.Length; i1++)
                        {
                            if (i1 == argText.Length)
                            {
                                arguments.Add(arg);
                            }
                            else
                            {
                                if (argText[i1] == ',' && arg.Count(c => c == '(') <= arg.Count(c => c == ')'))
                                {
                                    arguments.Add(arg);
                                    arg = "";
                                }
                                else
                                {
                                    arg = arg + argText[i1].ToString();
                                }
                            }
                        }
                        formula = formula.Substring(0, match.Index) + randomNumber(random).ToString(CultureInfo.InvariantCulture) + formula.Substring(end + 1);
                    }
                }

                //daysbetween
                r = new Regex(@"daysbetween\(");
                if (r.IsMatch(formula))
                {
                    var matches = r.Matches(formula);
                    for (int idx = matches.Count - 1; idx >= 0; idx--)
                    {
                        var match = matches[idx];
                        int start = match.Index + match.Length;
                        int end = findMatchingClosingParenthesis(start, formula);

                        List<string> arguments = new List<string>();
                        var argText = formula.Substring(start, end - start);
                        string arg = "";
                        for (int i1 = 0; i1 <= argText.Length; i1++)
                        {
                            if (i1 == argText.Length)
                            {
                                arguments.Add(arg);
                            }
                            else
                            {
                                if (argText[i1] == ',' && arg.Count(c => c == '(') <= arg.Count(c => c == ')'))
                                {
                                    arguments.Add(arg);
                                    arg = "";
                                }
                                else
                                {
                                    arg = arg + argText[i1].ToString();
                                }
                            }
                        }
                        formula = formula.Substring(0, match.Index) + randomNumber(random).ToString(CultureInfo.InvariantCulture) + formula.Substring(end + 1);
                    }
                }


                // Substituted numbers contain no letters, so any letter-digit sequence left over,
                // such as a code written outside a call, is caught here unless it starts with q.
                // Example: "x2+1" returns null.
                if (_badFormulaRegex.IsMatch(formula))
                {
                    return null;
                }

                // The evaluator's text is returned as is, and an exception from it is reported as
                // "NaN" by the catch.
                return _evaluator.Evaluate(formula);
            }
            catch
            {
                // "NaN" is also the marker the iferror step tests for when this method calls
                // itself on a nested value expression.
                return "NaN";
            }
        }

        /// <summary>
        /// Computes a formula from the current Questions. It returns null for blank input or a
        /// rejected shape, the evaluator's result on success, and "Error: " plus the message when
        /// anything throws. Several helpers call back into this method on argument text, so nested
        /// expressions pass through the same pipeline.
        /// </summary>
        public string ApplyFormula(string formula)
        {
            if (String.IsNullOrWhiteSpace(formula)) return null;
            string sub = "", target = ""; // sub is the referred variables, target is the formula function to replace

            // Unlike GetQuestionsFromFormula, spaces are kept here, so "sum(q1, q2)" looks up "
            // q2", which matches no code.
            formula = formula.ToLower().Replace("avg", "mean").Replace("\"", "").Replace("umval(", "umv_al(");

            try
            {
                int i, j, f;
                Regex r;

                // The fallback is used when the inner ApplyFormula returns "NaN" or, after an
                // exception inside, "Error: ..." text.
                while (formula.LastIndexOf("iferror(") >= 0)
                {
                    // The last comma separates the fallback, as in ValidateFormula. A null result
                    // passes the check unchanged, and Replace with null then deletes the iferror
                    // text from the formula.
                    f = formula.LastIndexOf("iferror(");
                    i = f + 8;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    int lastComma = sub.LastIndexOf(',');
                    string valueExpression =sub.Substring(0, lastComma);
                    string fallback = sub.Substring(lastComma + 1);
                    var res = ApplyFormula(valueExpression);
                    if(res == "NaN" || (res?.StartsWith("Error: ") ?? false))
                    {
                        res = fallback;
                    }
                    formula = formula.Replace(target, res);
                }
                // PerformVal returns either a number or the raw first answer of the entity, so a
                // non-numeric answer enters the expression as it is.
                while (formula.LastIndexOf("val(") >= 0)
                {
                    f = formula.LastIndexOf("val(");
                    i = f + 4;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformVal(sub));
                }
                formula = formula.Replace("umv_al(", "umval(");
                // The argument is split on every comma into codes; PerformCount counts the answers
                // of the first entity for each code.
                while (formula.LastIndexOf("count(") >= 0)
                {
                    f = formula.LastIndexOf("count(");
                    i = f + 6;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformCount(sub.Split(',').ToList()));
                }
                // Unlike "count(", "sum(" never matches inside "sumdays(", and "sumval(" is masked
                // at this point, so neither is consumed here.
                while (formula.LastIndexOf("sum(") >= 0)
                {
                    f = formula.LastIndexOf("sum(");
                    i = f + 4;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformSum(sub.Split(',').ToList()));
                }
                // countif is computed by PerformNumVal: the number of answers, across every entity
                // with the code, that equal the second argument's text. With no second argument,
                // Split(',')[1] throws and the result is "Error: ..." text.
                while (formula.LastIndexOf("countif(") >= 0)
                {
                    f = formula.LastIndexOf("countif(");
                    i = f + 8;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformNumVal(sub.Split(',')[0], sub.Split(',')[1]));
                }
                // The timestamp is inserted after lowercasing, so it keeps its uppercase "T" for
                // the date parsers below.
                while (formula.LastIndexOf("today()") >= 0)
                {
                    formula = formula.Replace("today()", PerformToday());
                }
                // PerformYear can return null, and Replace with null deletes the call text, so
                // "year(x)+1" becomes "+1" when nothing parses.
                while (formula.LastIndexOf("year(") >= 0)
                {
                    f = formula.LastIndexOf("year(");
                    i = f + 5;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformYear(sub));
                }
                // Yields "1" or "0", so the result can be used as a number.
                while (formula.LastIndexOf("isanswered(") >= 0)
                {
                    f = formula.LastIndexOf("isanswered(");
                    i = f + 11;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformIsAnswered(sub));
                }
                // A code with no entity throws inside PerformNumOpt, and the method then returns
                // "Error: ..." text.
                while (formula.LastIndexOf("numopt(") >= 0)
                {
                    f = formula.LastIndexOf("numopt(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformNumOpt(sub));
                }

                // Must precede the "contains(" loop, which would otherwise match the tail of
                // "numcontains(". numcontains is computed by PerformNumVal, which counts exact
                // answer matches.
                while (formula.LastIndexOf("numcontains(") >= 0)
                {
                    f = formula.LastIndexOf("numcontains(");
                    i = f + 12;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformNumContains(sub.Split(',')[0], sub.Split(',')[1]));
                }
                // Only the first two comma-separated parts are used, so a value containing a comma
                // is cut at that comma.
                while (formula.LastIndexOf("contains(") >= 0)
                {
                    f = formula.LastIndexOf("contains(");
                    i = f + 9;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformContains(sub.Split(',')[0], sub.Split(',')[1]));
                }
                while (formula.LastIndexOf("equals(") >= 0)
                {
                    f = formula.LastIndexOf("equals(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformEquals(sub.Split(',')[0], sub.Split(',')[1]));
                }

                // Depends on the entity's answer type rather than the answer texts; see
                // PerformNumSel.
                while (formula.LastIndexOf("numsel(") >= 0)
                {
                    f = formula.LastIndexOf("numsel(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformNumSel(sub));
                }
                while (formula.LastIndexOf("nument(") >= 0)
                {
                    f = formula.LastIndexOf("nument(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformNumEnt(sub));
                }
                // The first argument is the text to look for, the second the code or text to
                // search in.
                while (formula.LastIndexOf("search(") >= 0)
                {
                    f = formula.LastIndexOf("search(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformSearch(sub.Split(',')[0], sub.Split(',')[1]));
                }
                // Counts exact matches across all entities sharing the code, the same computation
                // as countif.
                while (formula.LastIndexOf("numval(") >= 0)
                {
                    f = formula.LastIndexOf("numval(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformNumVal(sub.Split(',')[0], sub.Split(',')[1]));
                }

                // Adds the first answer of each entity with the code; see PerformSumVal.
                while (formula.LastIndexOf("sumval(") >= 0)
                {
                    f = formula.LastIndexOf("sumval(");
                    i = f + 7;
                    j = findMatchingClosingParenthesis(i, formula);
                    target = formula.Substring(f, (j - f) + 1);
                    sub = formula.Substring(i, j - i);
                    formula = formula.Replace(target, PerformSumVal(sub));
                }

                //max(a,max(b,c))
                r = new Regex(@"max\(");
                // Same reverse-order walk and top-level comma split as in ValidateFormula. The
                // calls handled above have already been replaced, so arguments here are literals,
                // codes or expressions that PerformMax evaluates through ApplyFormula.
                if (r.IsMatch(formula))
                {
                    var matches = r.Matches(formula);
                    for (int idx = matches.Count - 1; idx >= 0; idx--)
                    {
                        var match = matches[idx];
                        int start = match.Index + match.Length;
                        int end = findMatchingClosingParenthesis(start, formula);

                        List<string> arguments = new List<string>();
                        var argText = formula.Substring(start, end - start);
                        string arg = "";
                        for (int i1 = 0; i1 <= argText.Length; i1++)
                        {
                            if (i1 == argText.Length)
                            {
                                arguments.Add(arg);
                            }
                            else
                            {
                                if (argText[i1] == ',' && arg.Count(c => c == '(') <= arg.Count(c => c == ')'))
                                {
                                    arguments.Add(arg);
                                    arg = "";
                                }
                                else
                                {
                                    arg = arg + argText[i1].ToString();
                                }
                            }
                        }
                        formula = formula.Substring(0, match.Index) + PerformMax(arguments) + formula.Substring(end + 1);
                    }
                }



                //min(a,min(b,c))
                r = new Regex(@"min\(");
                // Same walk as max; inner min calls are computed before outer ones because of the
                // reverse order.
                if (r.IsMatch(formula))
                {
                    var matches = r.Matches(formula);
                    for (int idx = matches.Count - 1; idx >= 0; idx--)
                    {
                        var match = matches[idx];
                        int start = match.Index + match.Length;
                        int end = findMatchingClosingParenthesis(start, formula);

                        List<string> arguments = new List<string>();
                        var argText = formula.Substring(start, end - start);
                        string arg = "";
                        for (int i1 = 0; i1 <= argText.Length; i1++)
                        {
                            if (i1 == argText.Length)
                            {
                                arguments.Add(arg);
                            }
                            else
                            {
                                if (argText[i1] == ',' && arg.Count(c => c == '(') <= arg.Count(c => c == ')'))
                                {
                                    arguments.Add(arg);
                                    arg = "";
                                }
                                else
                                {
                                    arg = arg + argText[i1].ToString();
                                }
                            }
                        }
                        formula = formula.Substring(0, match.Index) + PerformMin(arguments) + formula.Substring(end + 1);
                    }

                }

                //sumdays
                r = new Regex(@"sumdays\(");
                // The first top-level argument is the date, and every later one overwrites
                // daysToAddArg, so "sumdays(d,1,2)" adds 2 days. With one argument, the days text
                // is "", ApplyFormula("") returns null, the final int.TryParse fails, and 0 days
                // are added.
                if (r.IsMatch(formula))
                {
                    var matches = r.Matches(formula);
                    for (int idx = matches.Count - 1; idx >= 0; idx--)
                    {
                        var match = matches[idx];
                        int start = match.Index + match.Length;
                        int end = findMatchingClosingParenthesis(start, formula);

                        string dateArg = "", daysToAddArg = "";
                        var argText = formula.Substring(start, end - start);
                        string arg = "";
                        int argc = 0;
                        for (int i1 = 0; i1 <= argText.Length; i1++)
                        {
                            if (i1 == argText.Length)
                            {
                                if (argc == 0)//sumdays only takes two args, otherwise its invalid
                                {
                                    dateArg = arg;
                                }
                                else
                                {
                                    daysToAddArg = arg;
                                }
                                argc++;
                            }
                            else
                            {
                                if (argText[i1] == ',' && arg.Count(c => c == '(') <= arg.Count(c => c == ')'))
                                {
                                    if (argc == 0)//sumdays only takes two args, otherwise its invalid
                                    {
                                        dateArg = arg;
                                    }
                                    else
                                    {
                                        daysToAddArg = arg;
                                    }
                                    argc++;
                                    arg = "";
                                }
                                else
                                {
                                    arg = arg + argText[i1].ToString();
                                }
                            }
                        }

                        // A null from PerformSumDays deletes the call text, the same way as for
                        // year and daysbetween.
                        formula = formula.Substring(0, match.Index) + PerformSumDays(dateArg, daysToAddArg) + formula.Substring(end + 1);
                    }
                }

                //daysbetween(latest,earliest)
                r = new Regex(@"daysbetween\(");
                // The first argument becomes latest and any later one overwrites earliest, so only
                // the last extra argument counts.
                if (r.IsMatch(formula))
                {
                    var matches = r.Matches(formula);
                    for (int idx = matches.Count - 1; idx >= 0; idx--)
                    {
                        var match = matches[idx];
                        int start = match.Index + match.Length;
                        int end = findMatchingClosingParenthesis(start, formula);

                        string latest = "", earliest = "";
                        var argText = formula.Substring(start, end - start);
                        string arg = "";
                        int argc = 0;
                        for (int i1 = 0; i1 <= argText.Length; i1++)
                        {
                            if (i1 == argText.Length)
                            {
                                if (argc == 0)//daysbetween takes at most two args, otherwise its invalid
                                {
                                    latest = arg;
                                }
                                else
                                {
                                    earliest = arg;
                                }
                                argc++;
                            }
                            else
                            {
                                if (argText[i1] == ',' && arg.Count(c => c == '(') <= arg.Count(c => c == ')'))
                                {
                                    if (argc == 0)//daysbetween takes at most two args, otherwise its invalid
                                    {
                                        latest = arg;
                                    }
                                    else
                                    {
                                        earliest = arg;
                                    }
                                    argc++;
                                    arg = "";
                                }
                                else
                                {
                                    arg = arg + argText[i1].ToString();
                                }
                            }
                        }

                        // Arguments are trimmed because TryParseExact without AllowWhiteSpaces
                        // rejects surrounding spaces. A null result deletes the call text:
                        // "daysbetween(q1,q2)+1" becomes "+1" when a date cannot be parsed.
                        formula = formula.Substring(0, match.Index) + PerformDaysBetween(latest.Trim(), earliest.Trim()) + formula.Substring(end + 1);
                    }
                }


                if (_badFormulaRegex.IsMatch(formula))
                {
                    return null;
                }
                return _evaluator.Evaluate(formula);
            }
            catch (Exception e)
            {
                return "Error: " + e.Message;
            }
        }
        /// <summary>
        /// Each code reads the first entity's answers. A code with no entity gives null, and the
        /// foreach throws. Double.Parse throws on a non-numeric answer, so both cases end as
        /// "Error: ..." text. ToString uses the current culture, and the comma swap keeps the
        /// decimal point for the evaluator: answers "1,5" and "2" give 3.5, written as "3.5".
        /// </summary>
        private string PerformSum(List<string> questionIds)
        {
            double result = 0;

            foreach (var questionCode in questionIds)
            {
                var answers = QuestionAnswers(questionCode);

                foreach (var ans in answers)
                {
                    result += Double.Parse(ans.Replace(',', '.'), CultureInfo.InvariantCulture);
                }
            }

            return (result.ToString().Replace(',', '.'));
        }
        /// <summary>
        /// Counts answer entries, blank ones included, for the first entity of each code.
        /// "count(q1,q2)" with two and three answers gives "5". A code with no entity throws on the
        /// null list.
        /// </summary>
        private string PerformCount(List<string> questionIds)
        {
            int result = 0;

            foreach (var questionCode in questionIds)
            {
                var answers = QuestionAnswers(questionCode);

                foreach (var ans in answers)
                {
                    result++;
                }
            }

            return result.ToString();
        }
        /// <summary>
        /// Equality is numeric after parsing both sides, so with answers "2", "2.0" and "3" and
        /// value "2" the count is 2. A non-numeric answer or value throws FormatException.
        /// </summary>
        private string PerformCountIf(string question, string value)
        {
            int result = 0;

                var answers = QuestionAnswers(question);

                foreach (var ans in answers)
                {
                    var value1 = Double.Parse(ans.Replace(',', '.'), CultureInfo.InvariantCulture);
                    var value2 = Double.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture);
                if (value1.Equals(value2))
                    {
                        result++;
                    }
                }
            

            return result.ToString();
        }

        /// <summary>
        /// Starts at 0, so the result is never negative: "max(-3,-5)" gives "0". A code argument
        /// scans every non-null answer of every entity with that code. Any other argument is parsed
        /// as a number, or failing that evaluated by ApplyFormula and its text parsed; arguments
        /// that parse neither way are skipped.
        /// </summary>
        private string PerformMax(List<string> arguments)
        {
            double max = 0;
            
            foreach (string arg in arguments)
            {
                if (IsEntity(arg))
                {
                    foreach (var q in GetEntities(arg))
                    {
                        foreach (var item in q.Answers?.Where(a => a != null) ?? Enumerable.Empty<string>())
                        {
                            double num = 0;
                            if (double.TryParse(item.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out num) && num > max)
                            {
                                max = num;
                            }
                        }
                    }
                }
                else
                {
                    double num = 0;
                    if (double.TryParse(arg.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out num) || double.TryParse(ApplyFormula(arg), NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                    {
                        if (num > max) max = num;
                    }
                }
            }
            return max.ToString().Replace(',', '.');
        }
        /// <summary>
        /// Tracks "nothing seen yet" with null, so negatives are kept, and "0" is returned when no
        /// argument yields a number. Example: "min(3,q1)" with q1 answers "1" and "x" gives "1";
        /// "x" is skipped.
        /// </summary>
        private string PerformMin(List<string> arguments)
        {
            double? min = null;

            foreach (string arg in arguments)
            {
                if (IsEntity(arg))
                {
                    foreach (var q in GetEntities(arg))
                    {
                        foreach (var item in q.Answers ?? new List<string>())
                        {
                            double num = 0;
                            if (double.TryParse(item?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                            {
                                if (min == null || num < min) min = num;
                            }
                        }
                    }
                }
                else
                {
                    double num = 0;
                    if ((double.TryParse(arg.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out num) || double.TryParse(ApplyFormula(arg), NumberStyles.Float, CultureInfo.InvariantCulture, out num)) && (min == null || num < min))
                    {
                        min = num;
                    }
                }

            }
            return (min ?? 0).ToString().Replace(',', '.');
        }
        /// <summary>
        /// Local midnight is converted to UTC before formatting, so in a zone two hours ahead of
        /// UTC the stamp shows 22:00 of the previous day. The "T" in the pattern is a literal
        /// character, not a format specifier.
        /// </summary>
        private string PerformToday()
        {
            DateTime now = DateTime.Today;
            now = now.ToUniversalTime();
            
            var args = now.ToString("yyyyMMddTHHmmss");
            return args;
        }

        /// <summary>
        /// Returns the year of a literal stamp, else the year of the first answer of the code's
        /// first entity, or that answer itself when it is not a date; null otherwise. A code whose
        /// first entity has an empty answer list makes the [0] index throw.
        /// </summary>
        private string PerformYear(string argument)
        {
            IFormatProvider culture = CultureInfo.InvariantCulture;
            var format = "yyyyMMddTHHmmss";
            DateTime dateArg = DateTime.Now;

            if (!string.IsNullOrWhiteSpace(argument))
            {
                // ToUpper restores the "T" that the caller's ToLower turned into "t"; without it
                // the literal "T" in the pattern would not match.
                if (DateTime.TryParseExact(argument?.ToUpper(), format, culture, DateTimeStyles.AssumeUniversal, out dateArg))
                {
                    return dateArg.Year.ToString();
                }
            }

            if (IsEntity(argument))
            {
                string answer = QuestionAnswers(argument)[0];

                if (!string.IsNullOrWhiteSpace(answer))
                {
                    // Entity answers may also use the "yyyy-MM-ddTHH:mm" pattern, which literal
                    // arguments do not accept.
                    if (DateTime.TryParseExact(answer?.ToUpper(), format, culture, DateTimeStyles.AssumeUniversal, out dateArg) ||
                        DateTime.TryParseExact(answer?.ToUpper(), "yyyy-MM-ddTHH:mm", culture, DateTimeStyles.AssumeUniversal, out dateArg))
                    {
                        return dateArg.Year.ToString();
                    }
                    else
                    {
                        return answer;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each argument is kept if it is already a stamp, replaced by the first answer of its
        /// code's first entity (or ""), or otherwise evaluated with ApplyFormula, so nested sumdays
        /// or today() text also works. TimeSpan.Days truncates toward zero: 36 hours apart gives 1,
        /// and reversed gives -1. If either side fails to parse, the result is null.
        /// </summary>
        private string PerformDaysBetween(string latest, string earliest)
        {
            IFormatProvider culture = CultureInfo.InvariantCulture;
            var format = "yyyyMMddTHHmmss";
            DateTime dateLatestArg;
            DateTime dateEarliestArg;

            // check if arguments are valid dates,
            // if not, try to apply a formula to them

            if (!DateTime.TryParseExact(latest?.ToUpper(), format, culture, DateTimeStyles.AssumeUniversal, out dateLatestArg)
                && !IsEntity(latest))
            {
                // first condition for not entity dates
                latest = ApplyFormula(latest);
            }
            else if (IsEntity(latest))
            {
                // second one for entity dates
                latest = (GetEntities(latest)?.FirstOrDefault()?.Answers?.FirstOrDefault()) ?? "";
            }

            if (!DateTime.TryParseExact(earliest?.ToUpper(), format, culture, DateTimeStyles.AssumeUniversal, out dateEarliestArg)
                && !IsEntity(earliest))
            {
                // first condition for not entity dates
                earliest = ApplyFormula(earliest);
            }
            else if (IsEntity(earliest))
            {
                // second one for entity dates
                earliest = (GetEntities(earliest)?.FirstOrDefault()?.Answers?.FirstOrDefault()) ?? "";
            }

            // try to parse them again ...

            if (DateTime.TryParseExact(latest?.ToUpper(), format, culture, DateTimeStyles.AssumeUniversal, out dateLatestArg))
            {
                if (DateTime.TryParseExact(earliest?.ToUpper(), format, culture, DateTimeStyles.AssumeUniversal, out dateEarliestArg))
                {
                    // Whole days only; the remaining hours and minutes of the difference are
                    // dropped.
                    return (dateLatestArg - dateEarliestArg).Days.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the date and the day count the same way PerformDaysBetween resolves its
        /// arguments, then returns the shifted date in the same "yyyyMMddTHHmmss" pattern, so the
        /// result can feed year or daysbetween. An unparsable date returns null, and the caller
        /// deletes the call text.
        /// </summary>
        private string PerformSumDays(string dateExp, string daysToAddExp)
        {
            IFormatProvider culture = CultureInfo.InvariantCulture;
            var format = "yyyyMMddTHHmmss";
            DateTime dateArg;
            var daysToAddArg = 0;

            // check if arguments are valid,
            // if not, try to apply a formula to them

            if (!DateTime.TryParseExact(dateExp?.ToUpper(), format, culture, DateTimeStyles.AssumeUniversal, out dateArg)
                && !IsEntity(dateExp))
            {
                // first condition for not entity dates
                dateExp = ApplyFormula(dateExp);
            }
            else if (IsEntity(dateExp))
            {
                // second one for entity dates
                dateExp = (GetEntities(dateExp)?.FirstOrDefault()?.Answers?.FirstOrDefault()) ?? "";
            }

            // int.TryParse accepts a leading minus sign, so "-3" moves the date back three days.
            if (!int.TryParse(daysToAddExp, out daysToAddArg)
                && !IsEntity(daysToAddExp))
            {
                // first condition for not entity dates
                daysToAddExp = ApplyFormula(daysToAddExp);
            }
            else if (IsEntity(daysToAddExp))
            {
                // second one for entity dates
                daysToAddExp = (GetEntities(daysToAddExp)?.FirstOrDefault()?.Answers?.FirstOrDefault()) ?? "";
            }

            // try to parse them again ...

            if (DateTime.TryParseExact(dateExp?.ToUpper(), format, culture, DateTimeStyles.AssumeUniversal, out dateArg))
            {
                // A failed parse sets daysToAddArg to 0, so an unusable day count returns the date
                // unshifted instead of failing.
                int.TryParse(daysToAddExp, out daysToAddArg);

                return dateArg.AddDays(daysToAddArg).ToString(format);
            }

            return null;
        }

        /// <summary>
        /// Only the first entity with the code is checked, and one non-blank answer is enough for
        /// "1". A code with no entity gives "0" through the null-coalescing fallback.
        /// </summary>
        private string PerformIsAnswered(string questionCode)
        {
            string result = TrueString;

            // if it is not answered, return FALSE
            if (!(Questions.FirstOrDefault(t => t.Code == questionCode)?.Answers.Any(v => !string.IsNullOrWhiteSpace(v)) ?? false))
            {
                result = FalseString;
            }

            return result;
        }

        /// <summary>
        /// Yes/no questions give "0", single- and multi-select combos give the number of possible
        /// values, and every other type gives "1". A code with no entity makes questionTemp null,
        /// and reading AnswerType throws.
        /// </summary>
        private string PerformNumOpt(string questionCode)
        {
            string result = "0";

            FormulaEntity questionTemp = Questions.FirstOrDefault(t => t.Code == questionCode);

            if (questionTemp.AnswerType == (int)AnswerType.YES_NO)
            {
                result = "0";
            }
            else if (questionTemp.AnswerType == (int)AnswerType.SINGLE_SELECT_COMBO || questionTemp.AnswerType == (int)AnswerType.MULTI_SELECT_COMBO)
            {
                result = questionTemp.PossibleValues.Count.ToString();
            }
            else
            {
                result = "1";
            }

            return result;
        }

        /// <summary>
        /// Multi-select gives the number of answers, numeric data gives "0", any other type gives
        /// "1" whether or not it was answered, and an unknown code gives "0".
        /// </summary>
        private string PerformNumSel(string questionCode)
        {
            string result;

            FormulaEntity questionTemp = Questions.FirstOrDefault(t => t.Code == questionCode);

            if (questionTemp != null)
            {
                if (questionTemp.AnswerType == (int)AnswerType.MULTI_SELECT_COMBO)
                {
                    result = questionTemp.Answers.Count.ToString();
                }
                else
                {
                    result = (questionTemp.AnswerType == (int)AnswerType.NUMERIC_DATA) ? "0" : "1";
                }
            }
            else
            {
                result = "0";
            }

            return result;
        }

        /// <summary>
        /// Checks for an exact element match, not a substring. The argument is lowercased but
        /// stored answers are compared as they are, so with answers ["yes", "no"], "yes" gives "1"
        /// and "ye" gives "0". An unknown code gives null answers and "0".
        /// </summary>
        private string PerformContains(string question, string argument)
        {
            string result = FalseString;
            List<string> answers = QuestionAnswers(question);

            if (answers?.Contains(argument?.ToLower()) ?? false)
            {
                result = TrueString;
            }

            return result;
        }

        /// <summary>
        /// Case-insensitive substring test over the first entity's answers. When the second
        /// argument is not a code with answers, the argument text itself is searched instead, so
        /// "search(ab,cab)" gives "1".
        /// </summary>
        private string PerformSearch(string substring, string entity)
        {
            var entityAnswers = QuestionAnswers(entity);

            if (entityAnswers != null)
            {
                foreach (var ans in entityAnswers)
                {
                    if (ans.ToLower().Contains(substring.ToLower()))
                    {
                        return TrueString;
                    }
                }
                return FalseString;
            }
            else
            {
                //not a entity? check string directly
                if (entity.ToLower().Contains(substring.ToLower()))
                {
                    return TrueString;
                }
                else
                {
                    return FalseString;
                }
            }
        }

        /// <summary>
        /// Counts entities, not answers, so it is 0 for an unknown code and above 1 only when
        /// SetQuestionValues(list) stored several entities with the code.
        /// </summary>
        private string PerformNumEnt(string questionCode)
        {
            return (Questions.Count(q => q.Code == questionCode)).ToString();
        }

        /// <summary>
        /// Adds exact, case-sensitive matches of the lowercased value over every entity with the
        /// code: answer lists ["a","b"] and ["a"] with value "a" give "2". An entity whose Answers
        /// is null throws.
        /// </summary>
        private string PerformNumVal(string questionCode, string value)
        {
            var question = GetEntities(questionCode);
            int result = 0;

            foreach (var q in question)
            {
                result += q.Answers.Count(a => a == value.ToLower());
            }

            return result.ToString();
        }

        /// <summary>
        /// Counts whole-answer matches exactly like numval; no substring test is done.
        /// </summary>
        private string PerformNumContains(string questionCode, string value)
        {
            return PerformNumVal(questionCode, value);
        }

        /// <summary>
        /// Only the first answer of each entity counts, and non-numeric ones are skipped: first
        /// answers "2", "3,5" and "x" give 5.5, written as "5.5". Entities with empty answer lists
        /// are filtered out before indexing [0].
        /// </summary>
        private string PerformSumVal(string questionCode)
        {
            var question = GetEntities(questionCode);

            double result = 0;

            foreach (var q in question.Where(q => q.Answers.Any()))
            {
                double dval = 0;
                if (double.TryParse((q.Answers[0] ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out dval))
                {
                    result += dval;
                }
            }

            return result.ToString().Replace(',', '.');
        }

        /// <summary>
        /// A numeric argument is normalised to dot-decimal text. Otherwise the first answer of the
        /// code's first entity is returned raw, even if not numeric, and "0" is returned when the
        /// answer is null or no such entity exists.
        /// </summary>
        private string PerformVal(string argument)
        {
            var numValue = 0d;

            if (Double.TryParse(argument?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out numValue))
            {
                return numValue.ToString().Replace(',', '.');
            }
            else
            {
                var question = GetEntities(argument).FirstOrDefault();
                if (question != null)
                {
                    var fa= question.Answers.FirstOrDefault();
                    return fa == null ? "0" : fa;

                }
            }
            return "0";
        }

        /// <summary>
        /// Same exact-element test as PerformContains, over the first entity's answers only.
        /// </summary>
        private string PerformEquals(string questionCode, string value)
        {
            string result = FalseString;

            List<string> answers = QuestionAnswers(questionCode);

            if (answers?.Contains(value?.ToLower()) ?? false)
            {
                result = TrueString;
            }

            return result;
        }

        /// <summary>
        /// Reads only the first entity with the code; null when there is none. PerformContains,
        /// PerformEquals and PerformSearch check for null, while the sum, count, countif and year
        /// paths index or iterate the result directly.
        /// </summary>
        private List<string> QuestionAnswers(string questionCode)
        {
            return GetEntities(questionCode).FirstOrDefault()?.Answers;
        }

        /// <summary>
        /// Lazily filtered with exact, case-sensitive code equality, so the result reflects
        /// Questions at the time it is enumerated.
        /// </summary>
        private IEnumerable<FormulaEntity> GetEntities(string questionCode)
        {
            return Questions.Where(q => q.Code == questionCode);
        }

        /// <summary>
        /// startPos must point just past an opening parenthesis, which is why the depth starts at
        /// 1. Example: in "max(a,(b))" from index 4, depth goes to 2 at index 6, 1 at index 8 and 0
        /// at index 9, which is returned. Returns -1 when the text ends first; callers then throw
        /// from Substring or Replace and land in their catch.
        /// </summary>
        private int findMatchingClosingParenthesis(int startPos, string formula)
        {
            int openParenCtr = 1;
            for (int i = startPos; i < formula.Length; i++)
            {
                switch (formula[i])
                {
                    case '(': openParenCtr++;
                        break;
                    case ')': openParenCtr--;
                        break;
                    default:
                        break;
                }

                if (openParenCtr == 0) return i;
            }

            return -1;
        }

        /// <summary>
        /// Exact, case-sensitive match on Code. Several helpers use it to decide whether an
        /// argument is a code or a literal or expression.
        /// </summary>
        private bool IsEntity(string argument)
        {
            return Questions.Any(q => q.Code == argument);
        }
    }
}
