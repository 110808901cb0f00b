using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using BRADAVEL.ScoreFormula;
using HeyRed.Mime;
using Newtonsoft.Json;
using Realms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// Shared helpers: permissions, files and attachments, translated names, and the derived
    /// state of a questionnaire (question and section applicability, completion percentages and
    /// requirement scores). The derived state is worked out from the stored answers with the same
    /// formulas the questionnaire page runs. A managed questionnaire is changed inside a write
    /// transaction: the caller's when one is open on this thread, otherwise one of its own.
    /// </summary>
    public static class Utils
    {
        private const string StoredDateFormat = "yyyyMMddTHHmmss";

        /// <summary>
        /// Characters that are not allowed in a file name on any of the platforms.
        /// </summary>
        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars()
            .Concat(Path.GetInvalidPathChars())
            .Concat("<>:\"/\\|?*")
            .Distinct()
            .ToArray();

        /// <summary>
        /// Translation key of each supply chain group's name, by group code.
        /// </summary>
        private static readonly Dictionary<string, string> SupplyChainGroupNameKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { TranslationKeys.PrimaryCode, TranslationKeys.Primary },
            { TranslationKeys.SubnationalCode, TranslationKeys.Subnational },
            { TranslationKeys.LowestDistributionCode, TranslationKeys.LowestDistribution },
            { TranslationKeys.ServicePointCode, TranslationKeys.ServicePoint }
        };

        #region Permissions and files

        /// <summary>
        /// Checks the permission and asks for it when it is not granted yet. True when granted.
        /// </summary>
        public static async Task<bool> CheckPermissions<T>(T permission) where T : Permissions.BasePermission
        {
            var status = await permission.CheckStatusAsync();

            if (status != PermissionStatus.Granted)
            {
                status = await permission.RequestAsync();
            }

            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Drops every character that is not allowed in a file name.
        /// </summary>
        public static string RemoveInvalidPathChars(string name)
        {
            if (name == null)
            {
                return null;
            }

            return new string(name.Where(c => !InvalidFileNameChars.Contains(c) && !char.IsControl(c)).ToArray());
        }

        /// <summary>
        /// Reads the stream from its current position to the end.
        /// </summary>
        public static byte[] ReadToEnd(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Gzips the whole content of the stream and returns it as Base64, the form attachments
        /// are stored in. A seekable stream is read from its start, whatever was read before.
        /// </summary>
        public static string ReadCompressAndConvertToBase64(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }

            var data = ReadToEnd(stream);

            using (var compressed = new MemoryStream())
            {
                // The gzip stream must be closed before the buffer is read, so its last block is
                // written.
                using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }

                return Convert.ToBase64String(compressed.ToArray());
            }
        }

        /// <summary>
        /// Reverses ReadCompressAndConvertToBase64: decodes the Base64 text and gunzips it. Blank
        /// text gives no bytes.
        /// </summary>
        public static byte[] ConvertToByteArrayAndDecompress(string base64)
        {
            if (string.IsNullOrEmpty(base64))
            {
                return new byte[0];
            }

            using (var compressed = new MemoryStream(Convert.FromBase64String(base64)))
            using (var gzip = new GZipStream(compressed, CompressionMode.Decompress))
            {
                return ReadToEnd(gzip);
            }
        }

        /// <summary>
        /// Writes the attachment's content to a file in the cache folder, named after the
        /// attachment (its id when it has no file name), and returns the file's path. An existing
        /// file of that name is replaced.
        /// </summary>
        public static async Task<string> CreateAndStoreFile(QuestionResource resource)
        {
            var name = RemoveInvalidPathChars(resource.Filename);

            if (string.IsNullOrWhiteSpace(name))
            {
                name = RemoveInvalidPathChars(resource.Id);
            }

            var path = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, name);
            var data = ConvertToByteArrayAndDecompress(resource.Base64file);

            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
            {
                await file.WriteAsync(data, 0, data.Length);
            }

            return path;
        }

        /// <summary>
        /// The MIME type for a file name, path or bare extension; application/octet-stream when
        /// the extension is unknown.
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            return MimeTypesMap.GetMimeType(fileName ?? string.Empty);
        }

        #endregion

        #region Translated names

        /// <summary>
        /// The translated short code of a supply chain group or level. The first two characters
        /// name the group and are translated through the group code key ("PR", "SN"...); a level
        /// number after them is kept, so "SN1" gives the translated "SN" followed by "1".
        /// </summary>
        public static string GetTranslatedSupplyChainGroupCode(TranslateExtension translate, string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return string.Empty;
            }

            var groupCode = GetGroupCode(code);
            return translate.GetTranslation(groupCode, groupCode) + GetLevelNumber(code);
        }

        /// <summary>
        /// The translated name of a supply chain group, with the level number when a level code is
        /// given: "SN" gives "Subnational" and "SN2" gives "Subnational 2" in English. Without a
        /// translation the synced group's Members text is used.
        /// </summary>
        public static string GetTranslatedSupplyChainGroupName(TranslateExtension translate, string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return string.Empty;
            }

            var groupCode = GetGroupCode(code);
            var name = GetSupplyChainGroupMembers(groupCode) ?? groupCode;
            var key = SupplyChainGroupNameKeys.TryGetValue(groupCode, out var nameKey) ? nameKey : name;
            var levelNumber = GetLevelNumber(code);

            return translate.GetTranslation(key, name) + (levelNumber.Length > 0 ? " " + levelNumber : string.Empty);
        }

        /// <summary>
        /// The translated name of a questionnaire status code (1 New ... 5 Rejected); an unknown
        /// code gives an empty text.
        /// </summary>
        public static string GetTranslatedStatus(TranslateExtension translate, int statusCode)
        {
            var status = QuestionnaireStatus.GetStatus(statusCode);
            return translate.GetTranslation(status.Name, status.Name);
        }

        private static string GetGroupCode(string code)
        {
            code = code.Trim();
            return code.Length > 2 ? code.Substring(0, 2) : code;
        }

        private static string GetLevelNumber(string code)
        {
            code = code.Trim();
            return code.Length > 2 ? code.Substring(2).Replace(" ", "") : string.Empty;
        }

        private static string GetSupplyChainGroupMembers(string groupCode)
        {
            var repository = DependencyService.Resolve<ISupplyChainGroupsRepository>();

            if (repository == null)
            {
                return null;
            }

            try
            {
                return repository.Get().FirstOrDefault(g => string.Equals(g.Code, groupCode, StringComparison.OrdinalIgnoreCase))?.Members;
            }
            finally
            {
                repository.Dispose();
            }
        }

        #endregion

        #region Question texts

        /// <summary>
        /// Sub-question letters: 1 gives "A", 26 "Z", 27 "AA", 28 "AB". Zero or less gives "".
        /// </summary>
        public static string NumberToLetter(int number)
        {
            var letters = string.Empty;

            while (number > 0)
            {
                number--;
                letters = (char)('A' + number % 26) + letters;
                number /= 26;
            }

            return letters;
        }

        /// <summary>
        /// Puts the questionnaire's values in place of the global variable names in a text. A name
        /// is replaced as a whole word, or together with braces or brackets around it: with
        /// AAA_tracer set to "BCG", "Is AAA_tracer stored?" and "Is {AAA_tracer} stored?" both
        /// give "Is BCG stored?". Variables without a value leave their name in place.
        /// </summary>
        public static string ReplaceGlobalVariableNames(string text, Dictionary<QuestionnaireGlobalVariable, string> globalVariables)
        {
            if (string.IsNullOrEmpty(text) || globalVariables == null)
            {
                return text;
            }

            foreach (var variable in globalVariables.Where(v => !string.IsNullOrWhiteSpace(v.Value)))
            {
                var name = Regex.Escape(variable.Key.ToString());
                text = Regex.Replace(text, $@"\{{{name}\}}|\[{name}\]|\b{name}\b", m => variable.Value, RegexOptions.IgnoreCase);
            }

            return text;
        }

        #endregion

        #region Formula values

        /// <summary>
        /// The formula inputs for stored questions, as the questionnaire page builds them: one
        /// entity per question code (and another under its global variable name), with codes and
        /// most answers lowercased; a table question gives one entity per row for each of its
        /// columns; then each global variable not already given by a question.
        /// </summary>
        public static List<FormulaEntity> GetQuestionValues(this IEnumerable<Question> questions, Dictionary<QuestionnaireGlobalVariable, string> globalVariables)
        {
            var list = questions.ToList();
            var values = new List<FormulaEntity>();

            foreach (var question in list.Where(q => GetAnswerType(q) != QuestionAnswerType.Tabular))
            {
                var entity = GetQuestionEntity(question);
                values.Add(entity);

                // The same answer is published under the global variable's name too.
                if (!string.IsNullOrWhiteSpace(question.GlobalVariable))
                {
                    values.Add(new FormulaEntity { Code = question.GlobalVariable.ToLower(), Answers = entity.Answers, PossibleValues = entity.PossibleValues, AnswerType = entity.AnswerType });
                }
            }

            // Table answers are JSON rows of cells, cell n belonging to the n-th column question by
            // Order. The columns' own entities are replaced by one entity per row. Copies of a
            // repeatable section hold the same table, so each column is cleared only once.
            var expandedCodes = new HashSet<string>();
            foreach (var table in list.Where(q => GetAnswerType(q) == QuestionAnswerType.Tabular && !string.IsNullOrWhiteSpace(q.Value)))
            {
                var rows = ParseRows(table.Value);

                if (rows == null || !rows.Any(r => r != null && r.Any(c => !string.IsNullOrWhiteSpace(c))))
                {
                    continue;
                }

                var columns = list.Where(q => q.ParentId == table.Id)
                    .GroupBy(q => q.Id)
                    .Select(g => g.First())
                    .OrderBy(q => q.Order)
                    .ToList();

                foreach (var code in columns.Select(c => c.Code?.ToLower()))
                {
                    if (expandedCodes.Add(code))
                    {
                        values.RemoveAll(e => e.Code == code);
                    }
                }

                foreach (var row in rows.Where(r => r != null))
                {
                    for (var column = 0; column < columns.Count; column++)
                    {
                        values.Add(GetCellEntity(columns[column], column < row.Count ? row[column] : null));
                    }
                }
            }

            if (globalVariables != null)
            {
                foreach (var variable in globalVariables)
                {
                    var code = variable.Key.ToString().ToLower();

                    if (values.Any(e => e.Code == code))
                    {
                        continue;
                    }

                    values.Add(new FormulaEntity
                    {
                        Code = code,
                        Answers = string.IsNullOrWhiteSpace(variable.Value) ? new List<string>() : new List<string> { variable.Value.ToLower() },
                        PossibleValues = new List<string>(),
                        AnswerType = (int)QuestionAnswerType.Text
                    });
                }
            }

            return values;
        }

        /// <summary>
        /// AnswerType is stored as the enum's number ("6"); a name is accepted too. Anything else
        /// counts as text.
        /// </summary>
        private static QuestionAnswerType GetAnswerType(Question question)
        {
            if (int.TryParse(question.AnswerType, out var number) && Enum.IsDefined(typeof(QuestionAnswerType), number))
            {
                return (QuestionAnswerType)number;
            }

            return Enum.TryParse(question.AnswerType, true, out QuestionAnswerType answerType) ? answerType : QuestionAnswerType.Text;
        }

        private static FormulaEntity GetQuestionEntity(Question question)
        {
            var answerType = GetAnswerType(question);
            var answers = new List<string>();
            var possibleValues = new List<string>();
            var value = question.Value;

            switch (answerType)
            {
                case QuestionAnswerType.Boolean:
                case QuestionAnswerType.Trinean:
                    // A blank answer counts as "0", so formulas always get a value.
                    answers.Add(string.IsNullOrWhiteSpace(value) ? "0" : value);
                    break;
                case QuestionAnswerType.Multiselect:
                    // Stored as the checked options' values joined by '|'.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        answers.AddRange(value.Split('|').Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.ToLower()));
                    }
                    else
                    {
                        answers.AddRange(question.Options.Where(o => o.Checked && o.Value != null).Select(o => o.Value.ToLower()));
                    }
                    possibleValues.AddRange(question.Options.Where(o => o.Value != null).Select(o => o.Value.ToLower()));
                    break;
                case QuestionAnswerType.Select:
                    // Stored as the chosen option's value.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        answers.Add(value.ToLower());
                    }
                    possibleValues.AddRange(question.Options.Where(o => o.Value != null).Select(o => o.Value.ToLower()));
                    break;
                case QuestionAnswerType.Date:
                case QuestionAnswerType.TimeAndDate:
                    // Stored in UTC as yyyyMMddTHHmmss, the form the date functions read.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        if (DateTime.TryParseExact(value, StoredDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                        {
                            answers.Add(value.ToLower());
                        }
                        else if (DateTime.TryParse(value, out var date))
                        {
                            answers.Add(date.ToUniversalTime().ToString(StoredDateFormat, CultureInfo.InvariantCulture).ToLower());
                        }
                    }
                    break;
                default:
                    if (value != null)
                    {
                        answers.Add(value.ToLower());
                    }
                    break;
            }

            return new FormulaEntity { Code = question.Code?.ToLower(), Answers = answers, PossibleValues = possibleValues, AnswerType = (int)answerType };
        }

        /// <summary>
        /// One table cell, read as the questionnaire page reads table answers.
        /// </summary>
        private static FormulaEntity GetCellEntity(Question column, string cell)
        {
            var answerType = GetAnswerType(column);
            var answers = new List<string>();
            var possibleValues = new List<string>();

            switch (answerType)
            {
                case QuestionAnswerType.Boolean:
                case QuestionAnswerType.Trinean:
                    answers.Add(string.IsNullOrWhiteSpace(cell) ? "0" : cell);
                    break;
                case QuestionAnswerType.Multiselect:
                    // A cell holds the chosen values joined by '|'.
                    if (!string.IsNullOrWhiteSpace(cell))
                    {
                        answers.AddRange(cell.Split('|'));
                        possibleValues.AddRange(column.Options.Where(o => o.Value != null).Select(o => o.Value.ToLower()));
                    }
                    break;
                case QuestionAnswerType.Select:
                    if (!string.IsNullOrWhiteSpace(cell))
                    {
                        answers.Add(cell);
                    }
                    possibleValues.AddRange(column.Options.Where(o => o.Value != null).Select(o => o.Value.ToLower()));
                    break;
                case QuestionAnswerType.Date:
                case QuestionAnswerType.TimeAndDate:
                    if (DateTime.TryParse(cell, out var date))
                    {
                        answers.Add(date.ToUniversalTime().ToString(StoredDateFormat, CultureInfo.InvariantCulture));
                    }
                    break;
                default:
                    if (cell != null)
                    {
                        answers.Add(cell.ToLower());
                    }
                    break;
            }

            return new FormulaEntity { Code = column.Code?.ToLower(), Answers = answers, PossibleValues = possibleValues, AnswerType = (int)answerType };
        }

        private static List<List<string>> ParseRows(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<List<string>>>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// GetGlobalVariables reads the first two characters of the supply chain level, so a
        /// questionnaire without one gives none.
        /// </summary>
        private static Dictionary<QuestionnaireGlobalVariable, string> GetGlobalVariables(Questionnaire questionnaire)
        {
            return (questionnaire.SupplyChainLevel?.Length ?? 0) >= 2
                ? questionnaire.GetGlobalVariables()
                : new Dictionary<QuestionnaireGlobalVariable, string>();
        }

        /// <summary>
        /// The answers of the whole questionnaire. A repeatable section's own questions are only
        /// the pattern of its copies, so they are left out; each copy adds its answers, which
        /// lets nument() count the copies.
        /// </summary>
        private static List<FormulaEntity> GetQuestionnaireValues(Questionnaire questionnaire, Dictionary<QuestionnaireGlobalVariable, string> globalVariables)
        {
            return questionnaire.Sections
                .Where(s => !s.IsRepeatable)
                .SelectMany(s => s.Questions)
                .OrderBy(q => q.Order)
                .GetQuestionValues(globalVariables);
        }

        /// <summary>
        /// A formula helper over a copy of the values. For a repeatable section or one of its
        /// copies, the section's own answers replace the others of the same codes, so its formulas
        /// read the answers of that copy.
        /// </summary>
        private static FormulaHelper GetFormulaHelper(List<FormulaEntity> values, QuestionnaireSection section)
        {
            var helper = new FormulaHelper(DependencyService.Resolve<IExpressionEvaluator>())
            {
                Questions = new List<FormulaEntity>(values)
            };

            if (section != null && (section.IsRepeatable || section.RepeatableSectionChildId != null))
            {
                helper.SetQuestionValues(section.Questions.OrderBy(q => q.Order).GetQuestionValues(null));
            }

            return helper;
        }

        #endregion

        #region Applicability

        /// <summary>
        /// A section is applicable when one of its visible questions is. A section without visible
        /// questions follows its child sections (any applicable child makes it applicable), and one
        /// with neither is applicable.
        /// </summary>
        public static bool CheckSectionApplicability(Questionnaire questionnaire, QuestionnaireSection section)
        {
            if (section == null)
            {
                return false;
            }

            var questions = section.Questions.Where(q => q.IsVisible).ToList();

            if (questions.Any())
            {
                return questions.Any(q => q.IsApplicable);
            }

            var children = questionnaire == null
                ? new List<QuestionnaireSection>()
                : GetChildSections(questionnaire, section).ToList();

            return !children.Any() || children.Any(c => CheckSectionApplicability(questionnaire, c));
        }

        /// <summary>
        /// Whether a new copy of the repeatable section would be applicable: its questions'
        /// applicability formulas are run against the questionnaire's current answers. The
        /// questionnaire is read by its ids when none is given.
        /// </summary>
        public static bool CheckRepeatableSectionApplicability(string questionnaireId, string questionnaireVersionId, Questionnaire questionnaire, QuestionnaireSection section)
        {
            if (section == null)
            {
                return false;
            }

            IQuestionnaireRepository repository = null;
            if (questionnaire == null)
            {
                repository = DependencyService.Resolve<IQuestionnaireRepository>();
                questionnaire = repository.Get(questionnaireId, questionnaireVersionId);
            }

            try
            {
                var questions = section.Questions.Where(q => q.IsVisible).ToList();

                if (questionnaire == null || !questions.Any())
                {
                    return CheckSectionApplicability(questionnaire, section);
                }

                var helper = GetFormulaHelper(GetQuestionnaireValues(questionnaire, GetGlobalVariables(questionnaire)), section);

                return questions.Any(q => string.IsNullOrWhiteSpace(q.ApplicabilityFormula) || helper.ApplyFormula(q.ApplicabilityFormula) == "1");
            }
            finally
            {
                repository?.Dispose();
            }
        }

        /// <summary>
        /// Runs the applicability formula of every question in the questionnaire.
        /// </summary>
        public static void CalculateQuestionApplicability(Questionnaire questionnaire)
        {
            Write(questionnaire, () => CalculateApplicability(questionnaire, questionnaire.Sections.ToList()));
        }

        /// <summary>
        /// Runs the applicability formulas of one section's questions, reading the questionnaire
        /// through a repository of its own (it runs on worker threads too).
        /// </summary>
        public static void CalculateQuestionApplicabilityForSection(string questionnaireId, string questionnaireVersionId, string sectionId, string sectionVersionId, string repeatableSectionChildId)
        {
            UpdateSection(questionnaireId, questionnaireVersionId, sectionId, sectionVersionId, repeatableSectionChildId,
                (questionnaire, section) => CalculateApplicability(questionnaire, new List<QuestionnaireSection> { section }));
        }

        /// <summary>
        /// Only the exact result "1" makes a question applicable, as on the questionnaire page; a
        /// question without a formula keeps its state. A question that stops being applicable
        /// loses its answer, as the page stores it. Clearing an answer can change another
        /// formula's result, so passes repeat until one changes nothing (at most one pass per
        /// formula, enough for any chain of formulas to settle).
        /// </summary>
        private static void CalculateApplicability(Questionnaire questionnaire, List<QuestionnaireSection> sections)
        {
            var globalVariables = GetGlobalVariables(questionnaire);
            var passes = sections.Sum(s => s.Questions.Count(q => !string.IsNullOrWhiteSpace(q.ApplicabilityFormula))) + 1;
            var changed = true;

            for (var pass = 0; pass < passes && changed; pass++)
            {
                changed = false;
                var values = GetQuestionnaireValues(questionnaire, globalVariables);

                foreach (var section in sections)
                {
                    var helper = GetFormulaHelper(values, section);

                    foreach (var question in section.Questions.Where(q => !string.IsNullOrWhiteSpace(q.ApplicabilityFormula)))
                    {
                        var isApplicable = helper.ApplyFormula(question.ApplicabilityFormula) == "1";

                        if (question.IsApplicable != isApplicable)
                        {
                            question.IsApplicable = isApplicable;
                            changed = true;
                        }

                        if (!isApplicable && question.Value != null)
                        {
                            question.Value = null;
                            changed = true;
                        }
                    }
                }
            }
        }

        #endregion

        #region Requirement scores

        /// <summary>
        /// Works out the applicability and score of every requirement.
        /// </summary>
        public static void UpdateRequirementScores(Questionnaire questionnaire)
        {
            Write(questionnaire, () => CalculateRequirementScores(questionnaire, questionnaire.Requirements.ToList()));
        }

        /// <summary>
        /// Works out the requirements that one section's questions feed: those listing one of the
        /// section's question codes among their questions, or naming a code or global variable of
        /// the section in a formula.
        /// </summary>
        public static void UpdateRequirementScoresForSection(string questionnaireId, string questionnaireVersionId, string sectionId, string sectionVersionId, string repeatableSectionChildId)
        {
            UpdateSection(questionnaireId, questionnaireVersionId, sectionId, sectionVersionId, repeatableSectionChildId,
                (questionnaire, section) =>
                {
                    var codes = section.Questions.Select(q => q.Code)
                        .Concat(section.Questions.Select(q => q.GlobalVariable))
                        .Where(c => !string.IsNullOrWhiteSpace(c))
                        .Select(c => c.Trim().ToLower())
                        .Distinct()
                        .ToList();

                    var requirements = questionnaire.Requirements.Where(r => IsFedBy(r, codes)).ToList();

                    if (requirements.Any())
                    {
                        CalculateRequirementScores(questionnaire, requirements);
                    }
                });
        }

        private static bool IsFedBy(Requirement requirement, List<string> codes)
        {
            var listed = (requirement.QuestionsEvolved ?? string.Empty).ToLower().Split(',').Select(c => c.Trim());
            var applicabilityFormula = (requirement.ApplicabilityFormula ?? string.Empty).ToLower();
            var scoreFormula = (requirement.ScoreFormula ?? string.Empty).ToLower();

            return listed.Intersect(codes).Any() || codes.Any(c => applicabilityFormula.Contains(c) || scoreFormula.Contains(c));
        }

        /// <summary>
        /// Whether a requirement's comma-separated QuestionsEvolved list names the code as a whole
        /// entry, ignoring case and the list's spaces: "q1, Q12" names Q1 and Q12 but not Q2.
        /// </summary>
        public static bool ListsQuestion(string questionsEvolved, string code) =>
            ("," + questionsEvolved.Replace(" ", "").ToUpper() + ",").Contains("," + code.ToUpper() + ",");

        /// <summary>
        /// A requirement without an applicability formula is applicable; one with a formula only
        /// when the result is exactly "1". The score is the score formula's result; a blank,
        /// "NaN" or error result, or a requirement that is not applicable, scores 0.
        /// </summary>
        private static void CalculateRequirementScores(Questionnaire questionnaire, List<Requirement> requirements)
        {
            var helper = GetFormulaHelper(GetQuestionnaireValues(questionnaire, GetGlobalVariables(questionnaire)), null);

            foreach (var requirement in requirements)
            {
                requirement.IsApplicable = string.IsNullOrWhiteSpace(requirement.ApplicabilityFormula) || helper.ApplyFormula(requirement.ApplicabilityFormula) == "1";
                requirement.Score = requirement.IsApplicable ? ParseScore(helper.ApplyFormula(requirement.ScoreFormula)) : 0;
            }
        }

        private static double ParseScore(string result)
        {
            if (string.IsNullOrWhiteSpace(result)
                || !double.TryParse(result.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var score)
                || double.IsNaN(score)
                || double.IsInfinity(score))
            {
                return 0;
            }

            return score;
        }

        #endregion

        #region Completion

        /// <summary>
        /// The share, 0 to 100, of the section's answerable questions that have an answer.
        /// Answerable questions are visible, applicable and not labels; table cells count through
        /// their table question. A section with none is at 0.
        /// </summary>
        public static void CalculateSectionCompletionByQuestions(QuestionnaireSection section, Questionnaire questionnaire)
        {
            Write(questionnaire, () => section.CompletionPercentage = GetCompletionByQuestions(section));
        }

        /// <summary>
        /// The average completion of the section's applicable children: the copies of a
        /// repeatable section, or the child sections of any other. Children that take their own
        /// completion from their children are worked out first. No applicable child gives 0.
        /// </summary>
        public static void CalculateSectionCompletionByChildren(Questionnaire questionnaire, QuestionnaireSection section)
        {
            Write(questionnaire, () => section.CompletionPercentage = GetCompletionByChildren(questionnaire, section));
        }

        /// <summary>
        /// The average completion of the applicable top-level sections; 0 when none is
        /// applicable.
        /// </summary>
        public static void CalculateQuestionnaireCompletion(Questionnaire questionnaire)
        {
            Write(questionnaire, () => questionnaire.CompletionPercentage = GetQuestionnaireCompletion(questionnaire));
        }

        /// <summary>
        /// Works out the section's completion and carries it up: a copy to its repeatable section,
        /// a child to its parent and so on to the top level, then the questionnaire.
        /// </summary>
        public static void UpdateCompletionPercentages(Questionnaire questionnaire, QuestionnaireSection section)
        {
            if (section == null)
            {
                return;
            }

            Write(questionnaire, () =>
            {
                section.CompletionPercentage = TakesCompletionFromChildren(section)
                    ? GetCompletionByChildren(questionnaire, section)
                    : GetCompletionByQuestions(section);

                var parent = GetParentSection(questionnaire, section);
                // Bounded by the number of sections, so a parent loop in the data cannot hang.
                for (var level = 0; parent != null && level < questionnaire.Sections.Count; level++)
                {
                    parent.CompletionPercentage = GetCompletionByChildren(questionnaire, parent);
                    parent = GetParentSection(questionnaire, parent);
                }

                questionnaire.CompletionPercentage = GetQuestionnaireCompletion(questionnaire);
            });
        }

        /// <summary>
        /// UpdateCompletionPercentages for a section given by its ids, read through a repository
        /// of its own (it runs on worker threads too).
        /// </summary>
        public static void UpdateCompletionPercentagesForSection(string questionnaireId, string questionnaireVersionId, string sectionId, string sectionVersionId, string repeatableSectionChildId)
        {
            UpdateSection(questionnaireId, questionnaireVersionId, sectionId, sectionVersionId, repeatableSectionChildId, UpdateCompletionPercentages);
        }

        private static double GetCompletionByQuestions(QuestionnaireSection section)
        {
            var questions = section.Questions
                .Where(q => q.IsVisible && q.IsApplicable && !q.IsFromTabular && GetAnswerType(q) != QuestionAnswerType.Label)
                .ToList();

            if (!questions.Any())
            {
                return 0;
            }

            return 100.0 * questions.Count(IsAnswered) / questions.Count;
        }

        private static bool IsAnswered(Question question)
        {
            switch (GetAnswerType(question))
            {
                case QuestionAnswerType.Tabular:
                    // A table counts once any cell of any row is filled.
                    if (string.IsNullOrWhiteSpace(question.Value))
                    {
                        return false;
                    }

                    var rows = ParseRows(question.Value);
                    return rows == null || rows.Any(r => r != null && r.Any(c => !string.IsNullOrWhiteSpace(c)));
                case QuestionAnswerType.Multiselect:
                    return !string.IsNullOrWhiteSpace(question.Value) || question.Options.Any(o => o.Checked);
                default:
                    return !string.IsNullOrWhiteSpace(question.Value);
            }
        }

        private static double GetCompletionByChildren(Questionnaire questionnaire, QuestionnaireSection section)
        {
            var children = GetChildSections(questionnaire, section).ToList();

            foreach (var child in children.Where(TakesCompletionFromChildren))
            {
                child.CompletionPercentage = GetCompletionByChildren(questionnaire, child);
            }

            var applicable = children.Where(c => CheckSectionApplicability(questionnaire, c)).ToList();

            return applicable.Any() ? applicable.Average(c => c.CompletionPercentage) : 0;
        }

        private static double GetQuestionnaireCompletion(Questionnaire questionnaire)
        {
            var sections = questionnaire.Sections
                .Where(s => s.ParentId == null && s.RepeatableSectionChildId == null && CheckSectionApplicability(questionnaire, s))
                .ToList();

            return sections.Any() ? sections.Average(s => s.CompletionPercentage) : 0;
        }

        /// <summary>
        /// A repeatable section and a section without questions of its own take their completion
        /// from their children.
        /// </summary>
        private static bool TakesCompletionFromChildren(QuestionnaireSection section)
        {
            return section.IsRepeatable || section.Questions.Count == 0;
        }

        #endregion

        #region Sections and transactions

        /// <summary>
        /// The copies of a repeatable section, or the sections naming any other section as their
        /// parent.
        /// </summary>
        private static IEnumerable<QuestionnaireSection> GetChildSections(Questionnaire questionnaire, QuestionnaireSection section)
        {
            if (section.IsRepeatable)
            {
                return questionnaire.Sections.Where(s => s.Id == section.Id && s.VersionId == section.VersionId && s.RepeatableSectionChildId != null);
            }

            return questionnaire.Sections.Where(s => s.ParentId == section.Id && s.ParentVersionId == section.VersionId && s.RepeatableSectionChildId == null);
        }

        /// <summary>
        /// A copy's parent is its repeatable section; any other section's is the one its ParentId
        /// names. Null at the top level.
        /// </summary>
        private static QuestionnaireSection GetParentSection(Questionnaire questionnaire, QuestionnaireSection section)
        {
            if (section.RepeatableSectionChildId != null)
            {
                return questionnaire.Sections.FirstOrDefault(s => s.Id == section.Id && s.VersionId == section.VersionId && s.RepeatableSectionChildId == null && s.IsRepeatable);
            }

            if (section.ParentId != null)
            {
                return questionnaire.Sections.FirstOrDefault(s => s.Id == section.ParentId && s.VersionId == section.ParentVersionId && s.RepeatableSectionChildId == null);
            }

            return null;
        }

        /// <summary>
        /// Reads the questionnaire through a new repository, finds the section by its ids (a null
        /// repeatable child id means the section itself, not a copy) and runs the update in one
        /// write transaction. Nothing happens when either is missing.
        /// </summary>
        private static void UpdateSection(string questionnaireId, string questionnaireVersionId, string sectionId, string sectionVersionId, string repeatableSectionChildId, Action<Questionnaire, QuestionnaireSection> update)
        {
            var repository = DependencyService.Resolve<IQuestionnaireRepository>();

            try
            {
                var questionnaire = repository.Get(questionnaireId, questionnaireVersionId);
                var section = questionnaire?.Sections.FirstOrDefault(s => s.Id == sectionId && s.VersionId == sectionVersionId && s.RepeatableSectionChildId == repeatableSectionChildId);

                if (section != null)
                {
                    Write(questionnaire, () => update(questionnaire, section));
                }
            }
            finally
            {
                repository.Dispose();
            }
        }

        /// <summary>
        /// Runs the change in the caller's write transaction when one is open, in a new one when
        /// the object is stored, and directly on an object that is not stored.
        /// </summary>
        private static void Write(RealmObject item, Action change)
        {
            if (item.IsManaged && !item.Realm.IsInTransaction)
            {
                item.Realm.Write(change);
            }
            else
            {
                change();
            }
        }

        #endregion
    }
}
