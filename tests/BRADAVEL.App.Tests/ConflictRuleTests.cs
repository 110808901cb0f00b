/*
 * Unit tests for the QuestionnairesService import rules, built from small in-memory
 * questionnaires. The helpers give every question, section and questionnaire version "v". A copy
 * of a repeatable section shares the repeatable's id, takes the code "4.<n>" and gets a fresh
 * RepeatableSectionChildId. Only the CheckForConflicts test needs stored data. The
 * TakeAndIgnoreConflicts and MergeRepeatedSections tests work on plain section lists and check
 * what those methods change in the first list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using BRADAVEL.App.Services;
using Xamarin.Forms;
using Xunit;

namespace BRADAVEL.App.Tests
{
    /// <summary>
    /// The rules the import's conflict handling rests on (QuestionnairesService).
    /// </summary>
    public class ConflictRuleTests
    {
        static Question Q(string id, string value, bool tabular = false) =>
            new Question { Id = id, VersionId = "v", Code = id, Value = value, IsFromTabular = tabular };

        static QuestionnaireSection Section(string id, string code, params Question[] questions)
        {
            var section = new QuestionnaireSection { Id = id, VersionId = "v", Code = code, Title = "Site" };
            foreach (var question in questions)
            {
                section.Questions.Add(question);
            }
            return section;
        }

        static QuestionnaireSection Repeatable(string id, string code) =>
            new QuestionnaireSection { Id = id, VersionId = "v", Code = code, Title = "Site", IsRepeatable = true };

        /// <summary>
        /// For example, Copy("s4", 2) gives code "4.2" and child number 2. The child id is a new
        /// Guid on every call, so two copies never share it, even when their answers are equal.
        /// </summary>
        static QuestionnaireSection Copy(string id, int number, params Question[] questions)
        {
            var copy = Section(id, "4." + number, questions);
            copy.RepeatableSectionChildId = Guid.NewGuid().ToString();
            copy.RepeatableSectionChildNumber = number;
            return copy;
        }

        static Questionnaire Questionnaire(string id, params QuestionnaireSection[] sections)
        {
            var questionnaire = new Questionnaire { Id = id, VersionId = "v" };
            foreach (var section in sections)
            {
                questionnaire.Sections.Add(section);
            }
            return questionnaire;
        }

        static QuestionnairesService Service() => new QuestionnairesService(null, null);

        [Fact]
        public void CheckForConflictsFlagsOnlyDifferingAnswers()
        {
            // The service reads the stored copy through the app's container: start the app once.
            new Server(running: false);
            new Phone().Run("y", "quit");
            var repository = DependencyService.Resolve<IQuestionnaireRepository>();
            var service = Service();
            // Stored reads the repository copy again on each call, so the flags asserted after a
            // check are the ones CheckForConflicts left on the stored questionnaire.
            Questionnaire Stored(string id) => repository.Get(id, "v");
            // Builds a fresh section on each call, so every stored questionnaire owns its own
            // objects: q1 is answered, q2 is unanswered (null) and t holds a table.
            QuestionnaireSection Mine() => Section("s1", "1", Q("q1", "yes"), Q("q2", null), Q("t", "[]", tabular: true));

            // Nothing stored with that id: no conflict.
            Assert.False(service.CheckForConflicts(Questionnaire("none", Section("s1", "1", Q("q1", "no")))));

            // The same answers, or differences only in tables and repeated copies: no conflict.
            repository.Add(Questionnaire("same", Mine(), Repeatable("s4", "4"), Copy("s4", 1, Q("r", "a"))));
            // q2's "" against the stored null counts as equal. The table in t and r's "b" against
            // the stored "a" are left out of the comparison, so the result is false.
            Assert.False(service.CheckForConflicts(Questionnaire("same",
                Section("s1", "1", Q("q1", "yes"), Q("q2", ""), Q("t", "[[\"x\"]]", tabular: true)), Repeatable("s4", "4"), Copy("s4", 1, Q("r", "b")))));
            Assert.False(Stored("same").HasUnsolvedConflicts);

            // An answer on one side only: a conflict that merges without the user.
            repository.Add(Questionnaire("auto", Mine()));
            // Only q2 differs: the stored null against the incoming "no".
            Assert.True(service.CheckForConflicts(Questionnaire("auto", Section("s1", "1", Q("q1", "yes"), Q("q2", "no")))));
            Assert.True(Stored("auto").HasUnsolvedConflicts);
            Assert.False(Stored("auto").MustBeMergedManually);

            // Two different answers to one question: the user merges by hand.
            repository.Add(Questionnaire("manual", Mine()));
            // q1 differs, with the stored "yes" against the incoming "no"; both are non-empty.
            Assert.True(service.CheckForConflicts(Questionnaire("manual", Section("s1", "1", Q("q1", "no"), Q("q2", null)))));
            Assert.True(Stored("manual").HasUnsolvedConflicts);
            Assert.True(Stored("manual").MustBeMergedManually);
        }

        [Fact]
        public void TakeAndIgnoreConflictsFillsOnlyBlankAnswers()
        {
            var toTake = new List<QuestionnaireSection>
            {
                Section("s1", "1", Q("q1", "mine"), Q("q2", null), Q("q3", " ")),
                Repeatable("s4", "4"),
                Copy("s4", 1, Q("r", null))
            };
            var other = new List<QuestionnaireSection>
            {
                Section("s1", "1", Q("q1", "theirs"), Q("q2", "theirs"), Q("q3", "")),
                Repeatable("s4", "4"),
                Copy("s4", 1, Q("r", "theirs"))
            };

            // toTake is changed in place. q1 keeps "mine" over "theirs", q2 (null) takes "theirs",
            // and q3 keeps " " where the other side only has "".
            Service().TakeAndIgnoreConflicts(toTake, other);

            var answers = toTake[0].Questions.Select(q => q.Value).ToList();
            Assert.Equal(new[] { "mine", "theirs", " " }, answers);
            // Copies of repeated sections are left to MergeRepeatedSections.
            Assert.Null(toTake[2].Questions[0].Value);
        }

        [Fact]
        public void MergeRepeatedSectionsAddsTheOtherSidesExtraCopies()
        {
            // Mine has no copy: every copy of theirs comes over, numbered after mine.
            var toTake = new List<QuestionnaireSection> { Repeatable("s4", "4") };
            var other = new List<QuestionnaireSection> { Repeatable("s4", "4"), Copy("s4", 1, Q("r", "a")), Copy("s4", 2, Q("r", "b")) };
            Service().MergeRepeatedSections(toTake, other);
            Assert.Equal(new[] { "4", "4.1", "4.2" }, toTake.Select(s => s.Code));
            Assert.Equal(new int?[] { null, 1, 2 }, toTake.Select(s => s.RepeatableSectionChildNumber));
            // The added copy's title gains its number: "Site" becomes "Site 2".
            Assert.Equal("Site 2", toTake[2].Title);

            // Mine has copies: only their copies that mine lacks come over, after mine's highest.
            toTake = new List<QuestionnaireSection> { Repeatable("s4", "4"), Copy("s4", 1, Q("r", "a")), Copy("s4", 2, Q("r", "c")) };
            other = new List<QuestionnaireSection> { Repeatable("s4", "4"), Copy("s4", 1, Q("r", "a")), Copy("s4", 2, Q("r", "b")), Copy("s4", 3, Q("r", "b")) };
            Service().MergeRepeatedSections(toTake, other);
            Assert.Equal(new[] { "4", "4.1", "4.2", "4.3", "4.4" }, toTake.Select(s => s.Code));
            // Theirs 4.1 (a) equals mine's 4.1 even though their child Guids differ, so it is
            // skipped. Theirs 4.2 and 4.3 (both b) differ from mine's copies, so they come over
            // renumbered 3 and 4, after mine's highest number, 2.
            Assert.Equal(new[] { "a", "c", "b", "b" }, toTake.Skip(1).Select(s => s.Questions[0].Value));

            // The same copies on both sides: nothing to add.
            toTake = new List<QuestionnaireSection> { Repeatable("s4", "4"), Copy("s4", 1, Q("r", "a")) };
            Service().MergeRepeatedSections(toTake, new List<QuestionnaireSection> { Repeatable("s4", "4"), Copy("s4", 1, Q("r", "a")) });
            Assert.Equal(2, toTake.Count);
        }
    }
}
