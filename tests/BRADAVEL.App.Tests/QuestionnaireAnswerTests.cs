/*
 * These xUnit tests check the questionnaire flow by scripting a phone and reading what it shows.
 * Each test constructs a Server, then a Phone, and passes step strings to Play. A step taps,
 * types, picks or answers a prompt, and the test asserts on the returned transcript or on the part
 * that Phone.Last takes from it. The Create and OpenColdStorage arrays are shared opening scripts
 * that Lines chains with per-test steps. Some tests also change state outside the phone before the
 * next Play: they write question or questionnaire fields straight into the evm.realm database in
 * the app data directory, set the BRADAVEL_GPS variable, or switch CurrentCulture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BRADAVEL.App.Tests
{
    /// <summary>
    /// A standalone questionnaire created, edited, opened and answered (jobs 9-15), and the rules
    /// those jobs rest on: applicability, validation, completion and repeatable sections.
    /// </summary>
    public class QuestionnaireAnswerTests
    {
        /// <summary>
        /// From the start (the update check's alert first): Questionnaire > Create, filled in and
        /// saved, so the list shows the new card.
        /// </summary>
        static readonly string[] Create =
        {
            "y", "tap {Questionnaire}", "tap {Create]}",
            "pick {Country *=>Picker} 0", "type {Location *=>Entry} Nairobi", "pick {Supply Chain Level *=>Picker} 0",
            "type {Created by *=>Entry} Ann", "tap {[Save]}"
        };

        // The card's Open, then the cold storage section (2 > 2.1).
        static readonly string[] OpenColdStorage =
        {
            "tap {Nairobi Level}", "1", "tap {2 Storage}", "tap {2.1 Cold storage=>FAChevronRight}"
        };

        /// <summary>
        /// Joins the step arrays in argument order. For example, Lines(Create, new[] { "quit" })
        /// yields Create's eight steps followed by "quit", nine in all.
        /// </summary>
        static string[] Lines(params IEnumerable<string>[] parts) => parts.SelectMany(p => p).ToArray();

        // The last screen shown.
        [Fact]
        public void Job09_CreateBuildsAStandaloneQuestionnaire()
        {
            // The server object is not kept. Each test builds it before its Phone.
            new Server();
            var phone = new Phone();

            // Save is tapped with every mandatory field still empty, so the mandatory-fields
            // message must appear and the final screen must still be the Create page. The "y" is
            // the step played after that message.
            var screen = phone.Play("y", "tap {Questionnaire}", "tap {Create]}", "tap {[Save]}", "y", "quit");
            Assert.Contains("All fields marked with * are mandatory.", screen);
            Assert.Contains("## Create", Phone.Last(screen));

            // Skip(1) drops Create's leading "y", because this phone already answered the start-up
            // alert in the previous Play. The "1" after tapping the card chooses its first option.
            screen = phone.Play(Lines(Create.Skip(1), new[] { "tap {Nairobi Level}", "1", "tap {Contents]}", "quit" }));
            // Country and level were each picked at index 0, and the card line must show them as
            // Kenya and Primary.
            Assert.Contains("> Nairobi Level Assessment Country Primary Standalone Kenya Status LM LS New", screen);
            // The sections for the Primary level, from the synced structure.
            var contents = Phone.Last(screen);
            Assert.Contains("1 General information", contents);
            Assert.Contains("2 Storage", contents);
            Assert.Contains("3 Vehicles", contents);
        }

        [Fact]
        public void Job10_EditSavesLocationAuthorAndDescription()
        {
            new Server();
            var phone = new Phone();
            phone.Play(Lines(Create, new[] { "quit" }));

            // Blanking the mandatory Location and saving must raise the mandatory message, which
            // the "y" answers. Only then are the new location, author and description typed and
            // saved. Option "2" on the card leads to this edit form.
            var screen = phone.Play("tap {Nairobi Level}", "2", "type {Location *=>Entry} ", "tap {[Save]}", "y",
                "type {Location *=>Entry} Mombasa", "type {Created by *=>Entry} Bob", "type {Description=>Editor} Second visit",
                "tap {[Save]}", "quit");
            Assert.Contains("All fields marked with * are mandatory.", screen);
            Assert.Contains("> Mombasa Level", Phone.Last(screen));

            // Reopening the form with option "2" must show the values stored by the previous Play,
            // not the values typed in it.
            screen = Phone.Last(phone.Play("tap {Mombasa Level}", "2", "quit"));
            Assert.Contains("Entry: Mombasa", screen);
            Assert.Contains("Entry: Bob", screen);
            Assert.Contains("Editor: Second visit", screen);
        }

        [Fact]
        public void Job11_OpenShowsTheCoverStoresGpsAndGuardsUnsavedChanges()
        {
            new Server();
            // The variable is set before the Phone is built and cleared only after the GPS
            // assertions. Environment variables are process-wide, so clearing it keeps the value
            // out of other tests.
            Environment.SetEnvironmentVariable("BRADAVEL_GPS", "12.5,-7.25");
            var phone = new Phone();
            phone.Play(Lines(Create, new[] { "quit" }));

            var screen = phone.Play("tap {Nairobi Level}", "1", "tap {[Get]}", "y", "quit");
            Assert.Contains("Nairobi (PR)", screen);
            Assert.Contains("Standalone", screen);
            Assert.Contains("GPS Location updated.", screen);
            // The coordinates shown must be the two numbers from BRADAVEL_GPS, in the order
            // latitude then longitude.
            Assert.Contains("Lat:12.5 Long:-7.25", Phone.Last(screen));
            // The status appears as a numbered entry reading In progress, which the numbered-list
            // pattern matches.
            Assert.Matches(@"Status\n\d+\. In progress", Phone.Last(screen));
            Environment.SetEnvironmentVariable("BRADAVEL_GPS", null);

            // Opening the cover again leaves the stored modification date alone.
            var realm = Realms.Realm.GetInstance(new Realms.RealmConfiguration(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "evm.realm")));
            // Every questionnaire's LastModified is written directly in the database. Reopening
            // the cover must then show that fixed date, which proves that opening alone does not
            // update it.
            realm.Write(() => realm.All<BRADAVEL.App.Model.Questionnaire>().ToList().ForEach(q => q.LastModified = new DateTimeOffset(2020, 1, 2, 12, 0, 0, TimeSpan.Zero)));
            Assert.Contains("02/01/2020", Phone.Last(phone.Play("tap {Nairobi Level}", "1", "quit")));

            // The menu moves; with an unsaved answer it asks first, and once left by the Back key it
            // asks no more.
            screen = phone.Play("tap {Nairobi Level}", "1", "tap {1 General information}", "type {Name of the store=>Entry} Central",
                "tap {Contents]}", "n", "tap {Contents]}", "y", "tap {1 General information}", "type {Name of the store=>Entry} Central",
                "back", "y", "tap {Cover Page]}", "quit");
            // The coordinates still show after BRADAVEL_GPS was cleared, so they were stored with
            // the questionnaire rather than read again.
            Assert.Contains("Lat:12.5 Long:-7.25", screen);
            // The leave prompt must appear three times: at the first Contents tap (declined with
            // "n"), at the second Contents tap (accepted), and at the Back key (accepted). The
            // final Cover Page tap gives no fourth prompt.
            Assert.Equal(3, Regex.Matches(screen, "Leave page. Any unsaved work will be lost").Count);
            Assert.Contains("## Sections Page", screen);
            Assert.Contains("## Nairobi", Phone.Last(screen));
        }

        [Fact]
        public void Job12_SectionsListCoversAndRepeatedCopies()
        {
            new Server();
            var phone = new Phone();
            phone.Play(Lines(Create, new[] { "quit" }));

            var screen = phone.Play("tap {Nairobi Level}", "1", "tap {Contents]}", "tap {> 2 Storage=>FAChevronRight}",
                "tap {3 Vehicles}", "tap {Add}", "tap {Add}", "tap {3.1 Vehicles 1=>FATrashO}", "y", "quit");
            // Unanswered sections list with the info icon and 0 %. The chevron on 2 Storage must
            // expose its subsection 2.1.
            Assert.Contains("> 1 General information {FAInfoCircle} 0 %", screen);
            Assert.Contains("> 2.1 Cold storage {FAInfoCircle} 0 %", screen);
            // Two Add taps create a second copy numbered 3.2.
            Assert.Contains("3.2 Vehicles 2", screen);
            Assert.Contains("Remove section?", screen);
            var copies = Phone.Last(screen);
            Assert.Contains("3.1 Vehicles 1", copies);
            // After the first copy is removed and the removal confirmed, one copy remains,
            // numbered 3.1, and no 3.2 is left.
            Assert.DoesNotContain("3.2", copies);
        }

        [Fact]
        public void Job13_AnswersRerunFormulasAreValidatedAndSaved()
        {
            new Server();
            var phone = new Phone();
            phone.Play(Lines(Create, new[] { "quit" }));

            // Yes makes the refrigerator count applicable. "abc" then fails the whole-number rule,
            // so Save shows the invalid-answers message, and "y" answers it. The cleared field is
            // saved without that message, and the last Save stores a count of 2 with energy source
            // index 2.
            var screen = phone.Play(Lines(OpenColdStorage, new[]
            {
                "tap {Does the store have cold storage?=>[Yes]}", "type {How many refrigerators=>Entry} 3",
                "type {How many refrigerators=>Entry} abc", "tap {[Save]}", "y", "type {How many refrigerators=>Entry}", "tap {[Save]}",
                "type {How many refrigerators=>Entry} 2", "pick {Main energy source=>Picker} 2", "tap {[Save]}", "quit"
            }));
            // The answer makes the next questions applicable and fills the autofill one (3 x 55.5).
            Assert.Contains("Entry: 166.5", screen);
            // Once cleared, the answer no longer counts as invalid.
            Assert.Single(Regex.Matches(screen, "One or more questions have invalid answers."));
            // The rule message comes from the "abc" typed into the whole-number field.
            Assert.Contains("Invalid answer, must be a whole number", screen);
            var saved = Phone.Last(screen);
            // The autofill follows the count: 2 x 55.5 = 111, just as 3 gave 166.5 before.
            Assert.Contains("Entry: 111", saved);
            Assert.DoesNotContain("Invalid answer", saved);
            // 4 of the 8 applicable questions: the section and its parent.
            Assert.Contains("2 Storage 50 %", saved);

            // The answers come back as given; Next saves the change before it moves on.
            screen = phone.Play(Lines(OpenColdStorage, new[] { "type {How many refrigerators=>Entry} 5", "tap {[Next: 3]}", "quit" }));
            // Reopening shows the saved count's autofill (111) and Gas, which is the choice picked
            // at index 2.
            Assert.Contains("Entry: 111", screen);
            Assert.Contains("Picker: Gas", screen);
            // Next moves to section 3 after saving.
            Assert.Contains("## 3 Vehicles", Phone.Last(screen));
            screen = Phone.Last(phone.Play(Lines(OpenColdStorage, new[] { "quit" })));
            Assert.Contains("Entry: 5", screen);
            // The count of 5 typed before Next was saved, and its autofill reads 5 x 55.5 = 277.5.
            Assert.Contains("Entry: 277.5", screen);

            // A whole-number autofill is rounded from the formula's result on a comma-decimal device too.
            var realm = Realms.Realm.GetInstance(new Realms.RealmConfiguration(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "evm.realm")));
            // Question q11's AnswerType is changed directly in the database. With a count of 3,
            // the screen must then read 166 rather than the 166.5 shown earlier.
            realm.Write(() => realm.All<BRADAVEL.App.Model.Question>().Where(q => q.Code == "q11").ToList().ForEach(q => q.AnswerType = "4"));
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // In de-DE the decimal separator is a comma. CurrentCulture is restored in finally so
            // that later code on this thread keeps the original culture even if Play throws.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { screen = phone.Play(Lines(OpenColdStorage, new[] { "type {How many refrigerators=>Entry} 3", "quit" })); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
            // Carriage returns are stripped so the trailing "\n" matches whatever line ending is
            // used. The newline also stops "166" from matching as the start of a longer number.
            Assert.Contains("Entry: 166\n", Phone.Last(screen).Replace("\r", ""));
        }

        [Fact]
        public void Job14_TableRowsAreAddedCopiedEditedAndRemoved()
        {
            new Server();
            var phone = new Phone();
            phone.Play(Lines(Create, new[] { "quit" }));

            // One row is added and edited, then copied, and one copy is removed with the removal
            // confirmed. Exactly one row survives the Save.
            var screen = phone.Play(Lines(OpenColdStorage, new[]
            {
                "tap {Cold chain equipment=>Add Row]}", "tap {[Edit]}", "type {Equipment model=>Entry} TCW 40", "type {Year installed=>Entry} 2019",
                "pick {Condition=>Picker} 2", "tap {[Ok]}", "tap {[Copy]}", "tap {[Remove]}", "y", "tap {[Save]}", "quit"
            }));
            Assert.Contains("## Cold chain equipment", screen);
            Assert.Contains("Remove row?", screen);

            var rows = Phone.Last(phone.Play(Lines(OpenColdStorage, new[] { "quit" })));
            // A single Edit button means a single row was stored, since the copy and the removal
            // cancel out.
            Assert.Single(Regex.Matches(rows, @"\[Edit\]"));
            Assert.Contains("TCW 40", rows);
            Assert.Contains("2019", rows);
            // The condition picked at index 2 is shown as Good.
            Assert.Contains(". Good", rows);

            // A vaccine row's picker lists the synced vaccines, and the row edited again shows its answer.
            screen = Phone.Last(phone.Play(Lines(OpenColdStorage, new[]
            {
                "tap {Vaccines stored=>Add Row]}", "tap {[Edit]}", "pick {Vaccine type=>Picker} 2", "tap {[Ok]}", "tap {[Save]}", "tap {[Edit]}", "quit"
            })));
            // The picker lists an empty entry at index 0 followed by the synced vaccines. Index 2
            // is therefore DTP-HepB-Hib.
            Assert.Contains("Picker: DTP-HepB-Hib {0   | 1 bOPV | 2 DTP-HepB-Hib | 3 Measles and Rubella}", screen);

            // As a vaccination schedule beside a stock status table: after a row is removed, one added
            // and that one removed, each stock status row still goes with its vaccine; a cancelled removal keeps it.
            phone = new Phone();
            // A fresh Phone replays Create from its start-up alert without a new Server.
            phone.Play(Lines(Create, new[] { "quit" }));
            var realm = Realms.Realm.GetInstance(new Realms.RealmConfiguration(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "evm.realm")));
            // These setters are keyed by question code. q15 becomes a schedule of three vaccines,
            // and q16 becomes a stock status table whose rows pair each vaccine with a year. q17
            // and q12 get a secondary type and a global variable.
            var set = new Dictionary<string, Action<BRADAVEL.App.Model.Question>>
            {
                ["q15"] = q => { q.SecondaryType = "VaccinationSchedule"; q.Value = "[[\"bOPV\"],[\"DTP-HepB-Hib\"],[\"Measles and Rubella\"]]"; },
                ["q16"] = q => { q.SecondaryType = "StockStatus"; q.Value = "[[\"bOPV\",\"2017\",\"\"],[\"DTP-HepB-Hib\",\"2018\",\"\"],[\"Measles and Rubella\",\"2019\",\"\"]]"; },
                ["q17"] = q => q.SecondaryType = "StockStatusVaccineType", ["q12"] = q => q.GlobalVariable = "StockStatusE"
            };
            // GetValueOrDefault returns null for codes not in the map, so the null-conditional
            // Invoke leaves every other question unchanged.
            realm.Write(() => realm.All<BRADAVEL.App.Model.Question>().ToList().ForEach(q => set.GetValueOrDefault(q.Code)?.Invoke(q)));
            // The first removal is declined with "n". A later removal is confirmed, a row is added
            // with vaccine index 2, and that row is removed again before saving.
            phone.Play(Lines(OpenColdStorage, new[]
            {
                "tap {Vaccines stored=>Remove]}", "n", "tap {Vaccines stored=>Remove]=>Remove]}", "y", "tap {Vaccines stored=>Add Row]}", "pick {Vaccine type=>Picker} 2", "tap {[Ok]}",
                "tap {Vaccines stored=>Remove]=>Remove]=>Remove]}", "y", "tap {[Save]}", "quit"
            }));
            // After these removals and the addition, the Measles and Rubella row must still carry
            // its 2019 stock status entry.
            Assert.Matches(@"Measles and Rubella\n\d+\. 2019", Phone.Last(phone.Play(Lines(OpenColdStorage, new[] { "quit" }))));
        }

        [Fact]
        public void Job15_GuidanceTypeRequirementsAndFlag()
        {
            new Server();
            var phone = new Phone();
            phone.Play(Lines(Create, new[] { "quit" }));

            // This step list opens section 1 on the card's first option. It is reused for the
            // reopen at the end of the test.
            var open = new[] { "tap {Nairobi Level}", "1", "tap {1 General information}" };
            var screen = phone.Play(Lines(open, new[]
            {
                "tap {Name of the store=>FAQuestionCircle}", "tap {Name of the store=>FACommentingO}", "y",
                "tap {Name of the store=>FAListUl}", "tap {Name of the store=>FAFlagO}", "quit"
            }));
            // The guidance, comment, list and flag icons of one question are tapped in turn. The
            // screen must show its guidance text, its type, its code and its linked requirement.
            Assert.Contains("As written on the store's sign.", screen);
            Assert.Contains("Interview", screen);
            Assert.Contains("Question code: q1", screen);
            Assert.Contains("E3-03: Store records are complete", screen);

            // The flag is stored: it is still set when the section is opened again.
            var before = Regex.Match(screen, @"\[\{FAFlagO\}\] \((#\w+)\)").Groups[1].Value;
            var flagged = Regex.Match(Phone.Last(screen), @"\[\{FAFlagO\}\] \((#\w+)\)").Groups[1].Value;
            Assert.NotEqual(before, flagged);
            // Reopening the section in a new Play must show the same token, so the flag was
            // stored.
            screen = Phone.Last(phone.Play(Lines(open, new[] { "quit" })));
            Assert.Equal(flagged, Regex.Match(screen, @"\[\{FAFlagO\}\] \((#\w+)\)").Groups[1].Value);
        }

        [Fact]
        public void ApplicabilityShowsHidesAndClearsDependentQuestions()
        {
            new Server();
            var phone = new Phone();
            phone.Play(Lines(Create, new[] { "quit" }));

            var screen = phone.Play(Lines(OpenColdStorage, new[]
            {
                "tap {Does the store have cold storage?=>[Yes]}", "type {How many refrigerators=>Entry} 4",
                "tap {Does the store have cold storage?=>[No]}", "tap {[Save]}", "quit"
            }));
            // Only the text before the first echoed tap step is checked. The autofill value 222 =
            // 4 x 55.5 proves the count did apply once Yes was chosen.
            Assert.DoesNotContain("How many refrigerators", screen.Substring(0, screen.IndexOf("> tap", StringComparison.Ordinal)));
            Assert.Contains("Entry: 222", screen);
            // After No and Save, the dependent question is gone from the final screen.
            Assert.DoesNotContain("How many refrigerators", Phone.Last(screen));

            // Stored as not applicable, and the answer given before is gone when it applies again.
            screen = phone.Play(Lines(OpenColdStorage, new[] { "tap {Does the store have cold storage?=>[Yes]}", "quit" }));
            // Up to the last tap, which is the Yes, the question stays hidden because it was
            // stored as not applicable. After that tap it reappears with neither 4 nor 222.
            Assert.DoesNotContain("How many refrigerators", screen.Substring(0, screen.LastIndexOf("> tap", StringComparison.Ordinal)));
            Assert.Contains("How many refrigerators", Phone.Last(screen));
            Assert.DoesNotContain("Entry: 4", Phone.Last(screen));
            Assert.DoesNotContain("Entry: 222", Phone.Last(screen));

            // A date-time answer that stops applying is filled in anew, not given back, when it applies again.
            var realm = Realms.Realm.GetInstance(new Realms.RealmConfiguration(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "evm.realm")));
            // q10's AnswerType is changed in the database, and the next steps then address that
            // field as a Date.
            realm.Write(() => realm.All<BRADAVEL.App.Model.Question>().Where(q => q.Code == "q10").ToList().ForEach(q => q.AnswerType = "11"));
            screen = Phone.Last(phone.Play(Lines(OpenColdStorage, new[]
            {
                "tap {Does the store have cold storage?=>[Yes]}", "type {How many refrigerators=>Date} 2020-01-02",
                "tap {Does the store have cold storage?=>[No]}", "tap {Does the store have cold storage?=>[Yes]}", "quit"
            })));
            Assert.Contains("How many refrigerators", screen);
            // After No then Yes, the date typed before must not come back.
            Assert.DoesNotContain("Date: 01/02/2020", screen);
        }

        [Fact]
        public void ValidationRejectsMalformedAnswersAndStoresNothing()
        {
            new Server();
            var phone = new Phone();
            phone.Play(Lines(Create, new[] { "quit" }));

            var open = new[] { "tap {Nairobi Level}", "1", "tap {1 General information}" };
            // A bad phone number and a bad e-mail address make Save fail. The "y" answers the
            // message, and the second "y" confirms leaving through Contents, so nothing is stored.
            var screen = phone.Play(Lines(open, new[]
            {
                "type {Name of the store=>Entry} Central", "type {Telephone number=>Entry} abc",
                "type {E-mail address=>Entry} ann@", "tap {[Save]}", "y", "tap {Contents]}", "y", "quit"
            }));
            Assert.Contains("One or more questions have invalid answers.", screen);
            Assert.Contains("Invalid answer, must be a valid phone number", screen);
            Assert.Contains("Invalid answer, must be a valid email address", screen);
            // Because the failed save stored nothing, the section is still at 0 %.
            Assert.Contains("> 1 General information {FAInfoCircle} 0 %", Phone.Last(screen));

            screen = phone.Play(Lines(open, new[]
            {
                "type {Telephone number=>Entry} 020 555 1234", "type {E-mail address=>Entry} ann@example.org",
                "type {Date of the last supervisory visit=>Date} 2026-03-04", "tap {[Save]}", "quit"
            }));
            // The store name typed in the discarded attempt was not kept.
            Assert.DoesNotContain("Entry: Central", screen);
            Assert.DoesNotContain("invalid answers", screen);
            // The two dates are answered from the start: 4 of 7.
            Assert.Contains("1 General information 57 %", Phone.Last(screen));
            // The saved date must come back when the section is opened again.
            Assert.Contains("Date: 03/04/2026", Phone.Last(phone.Play(Lines(open, new[] { "quit" }))));
        }

        [Fact]
        public void CompletionCountsAnsweredApplicableQuestionsUpToTheQuestionnaire()
        {
            new Server();
            var phone = new Phone();
            phone.Play(Lines(Create, new[] { "quit" }));

            // No: the two dependent questions drop out, 1 of 6 is answered.
            var screen = phone.Play(Lines(OpenColdStorage, new[]
            {
                "tap {Does the store have cold storage?=>[No]}", "tap {[Save]}", "tap {Contents]}", "tap {Home]}", "quit"
            }));
            // With No, 1 of 6 applicable questions is answered: 16.7 % is shown as 17, both for
            // 2.1 and for its parent 2 Storage.
            Assert.Contains("> 2 Storage {FAInfoCircle} 17 %", screen);
            Assert.Contains("> 1 General information {FAInfoCircle} 0 %", screen);
            Assert.Contains("> 3 Vehicles {FAInfoCircle} 0 %", screen);
            // One answer is enough for the questionnaire's status to read In progress.
            Assert.Contains("LS In progress", Phone.Last(screen));

            // Yes with both dependents answered (one by its formula): 3 of 8.
            screen = phone.Play(Lines(OpenColdStorage, new[]
            {
                "tap {Does the store have cold storage?=>[Yes]}", "type {How many refrigerators=>Entry} 1", "tap {[Save]}", "quit"
            }));
            // 3 of 8 is 37.5 %, which is shown as 38.
            Assert.Contains("2 Storage 38 %", Phone.Last(screen));
        }

        [Fact]
        public void RepeatedCopiesKeepTheirOwnAnswersAndApplicability()
        {
            new Server();
            var phone = new Phone();
            phone.Play(Lines(Create, new[] { "quit" }));

            // Only the first of two copies is filled in and given Yes, then the second copy is
            // opened.
            var screen = phone.Play("tap {Nairobi Level}", "1", "tap {3 Vehicles}", "tap {Add}", "tap {Add}",
                "tap {3.1 Vehicles 1=>FAChevronRight}", "type {Type of vehicle=>Entry} Truck",
                "tap {Is the vehicle in working order?=>[Yes]}", "type {Distance driven=>Entry} 1200", "tap {[Save]}",
                "tap {3 Vehicles}", "tap {3.2 Vehicles 2=>FAChevronRight}", "quit");
            // The second copy starts blank, with its own applicability, and is the last one.
            var second = Phone.Last(screen);
            Assert.Contains("## 3.2 Vehicles 2", second);
            Assert.DoesNotContain("Truck", second);
            // The distance question appears only after Yes in its own copy, so the blank second
            // copy must not show it.
            Assert.DoesNotContain("Distance driven", second);
            // No Next button is shown because this is the last copy.
            Assert.DoesNotContain("[Next:", second);
            Assert.Contains("3 Vehicles 50 %", second);

            // Removing the first copy renumbers the second, which keeps its answer.
            screen = phone.Play("tap {Nairobi Level}", "1", "tap {3 Vehicles}", "tap {3.2 Vehicles 2=>FAChevronRight}",
                "type {Type of vehicle=>Entry} Van", "tap {Type of vehicle=>FAFlagO}", "tap {[Save]}", "tap {3 Vehicles}",
                "tap {3.1 Vehicles 1=>FATrashO}", "y", "tap {3.1 Vehicles 1=>FAChevronRight}", "quit");
            // After the first copy is removed, the former second copy opens as 3.1 and keeps its
            // Van answer.
            Assert.Contains("## 3.1 Vehicles 1", Phone.Last(screen));
            Assert.Contains("Entry: Van", Phone.Last(screen));
            Assert.Contains("3 Vehicles 50 %", Phone.Last(screen));
            // Its flag too: the first question's flag differs from the second's.
            var flags = Regex.Matches(Phone.Last(screen), @"\[\{FAFlagO\}\] \((#\w+)\)");
            // The flag set on the first question of the former 3.2 moves with it, so its token
            // differs from that of the unflagged second question.
            Assert.NotEqual(flags[0].Groups[1].Value, flags[1].Groups[1].Value);
        }
    }
}
