using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace BRADAVEL.App.Tests
{
    /// <summary>
    /// The questionnaire list's card actions: complete, remove, share/import, conflicts, exit
    /// (jobs 24-27, 31).
    /// </summary>
    public class CardActionTests
    {
        // On the list with the side menu closed: 7 Create, 8 Import, 11 the first card.
        static readonly string[] Create =
        {
            "tap 7", "pick 8 0", "type 10 Nairobi", "pick 12 0", "type 14 Alice", "tap 18"
        };

        // Opens the first card's section 1, answers its first question and saves.
        static string[] Answer(string text) =>
            new[] { "tap 11", "1", "tap 7", "type 19 " + text, "tap 81", "tap 1" };

        // Shares the first card (not conflicted) and returns the file written.
        static string Share(Phone phone)
        {
            phone.Run("tap 11", "3", "quit");
            return Directory.GetFiles(Path.Combine(phone.DataDir, "cache")).OrderBy(File.GetLastWriteTimeUtc).Last();
        }

        static string Import(string path) => "tap 8\n" + path;

        // The first card as the last screen shows it ("" when the list is empty).
        static string Card(string screen)
        {
            var last = screen.Substring(screen.LastIndexOf("## EVM Assessor"));
            return last.Split('\n').FirstOrDefault(l => l.StartsWith("11. >")) ?? "";
        }

        [Fact]
        public void Job02_FilterOnStandaloneNarrowsTheCardsAndPickers()
        {
            new Server();
            var phone = new Phone();
            // A standalone card and a downloaded one; the Assessment picker's "Standalone" is the name
            // the standalone card shows.
            var screen = phone.Play(new[] { "y" }.Concat(Create).Concat(new[]
            {
                "tap 2", "tap 5", "tap 14", "y", "ok", "tap 1", "tap {Filter}", "pick {| 1 Standalone} 1"
            }).ToArray());
            Assert.Contains("Central vaccine store, Nairobi Level", screen);
            var filtered = Phone.Last(screen);
            Assert.Contains("Primary Standalone Kenya", filtered);
            Assert.DoesNotContain("Central vaccine store", filtered);
            Assert.Contains("Picker: - {0 Kenya}", filtered);
        }

        [Fact]
        public void Job24_MarkCompleteAndUnmark()
        {
            new Server();
            var phone = new Phone();
            var screen = phone.Run(new[] { "y" }.Concat(Create).Concat(new[] { "tap 11", "4", "y", "quit" }).ToArray());
            Assert.Contains("This questionnaire has unanswered questions.", screen);

            screen = phone.Run(Answer("Main store").Concat(new[] { "tap 11", "4", "y", "y", "quit" }).ToArray());
            Assert.Contains("This questionnaire will be set as Complete. Confirm?", screen);
            Assert.Contains("LS Complete", Card(screen));

            screen = phone.Run("tap 11", "4", "y", "y", "quit");
            Assert.Contains("This questionnaire will be unmark as Complete. Confirm?", screen);
            Assert.Contains("LS In progress", Card(screen));

            // The questionnaire menu's item toggles the same status.
            screen = phone.Run("tap 11", "1", "tap 15", "y", "y", "tap 1", "quit");
            Assert.Contains("LS Complete", Card(screen));
        }

        [Fact]
        public void Job25_RemoveOneAndRemoveAll()
        {
            new Server();
            var phone = new Phone();
            phone.Run(new[] { "y" }.Concat(Create).Concat(Create).Concat(new[] { "quit" }).ToArray());

            // Cancel keeps the card, Ok removes it.
            var screen = phone.Run("tap 11", "6", "n", "tap 11", "6", "y", "quit");
            Assert.Contains("The questionnaire will be removed from this device. Confirm?", screen);
            var list = screen.Substring(screen.LastIndexOf("## EVM Assessor"));
            Assert.Contains("11. >", list);
            Assert.DoesNotContain("12. >", list);

            // Questionnaire > Remove all (the side menu's 6th item once Questionnaire is open).
            screen = phone.Run("tap 2", "tap 6", "y", "quit");
            Assert.Contains("Remove all questionnaires from device?", screen);
            Assert.Equal("", Card(screen));
            Assert.Equal("", Card(phone.Run("quit")));

            // Removing a questionnaire that is no longer stored finds nothing to remove.
            Assert.False(Xamarin.Forms.DependencyService.Resolve<BRADAVEL.App.Services.IQuestionnairesService>().RemoveQuestionnaire("gone", "1.1"));
        }

        [Fact]
        public void Job26_ShareWritesAFileThatImportsBack()
        {
            new Server();
            var phone = new Phone();
            phone.Run(new[] { "y" }.Concat(Create).Concat(new[] { "quit" }).ToArray());
            var file = Share(phone);

            Assert.Matches(@"^Kenya_Nairobi_Alice_V1\.1_\d{12}\.txt$", Path.GetFileName(file));
            Assert.Equal(file, Xamarin.Essentials.Share.Shared.Last());
            using (var gzip = new GZipStream(new MemoryStream(System.Convert.FromBase64String(File.ReadAllText(file))), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                Assert.Contains("\"LocationName\": \"Nairobi\"", reader.ReadToEnd());
            }

            var empty = Path.Combine(phone.DataDir, "empty.txt");
            File.WriteAllText(empty, "");
            var bad = Path.Combine(phone.DataDir, "bad.txt");
            File.WriteAllText(bad, "not a questionnaire");
            var other = new Phone();
            var screen = other.Run("y", Import(empty), "y", Import(bad), "y", Import(file), "y", "quit");
            Assert.Contains("File has no data", screen);
            Assert.Contains("Incorrect file format.", screen);
            Assert.Contains("Questionnaire successfully imported.", screen);
            Assert.Contains("Nairobi", Card(screen));

            // Questionnaire > Import in the side menu leads to the same picker.
            screen = other.Run("tap 2", "tap 4", bad, "y", "quit");
            Assert.Contains("Incorrect file format.", screen);
        }

        [Fact]
        public void Job27_ConflictsMergedManually()
        {
            new Server();
            var phone = new Phone();
            phone.Run(new[] { "y" }.Concat(Create).Concat(Answer("Main store")).Concat(new[] { "quit" }).ToArray());
            var theirs = Share(phone);
            phone.Run(Answer("Second store").Concat(new[] { "quit" }).ToArray());

            var screen = phone.Run(Import(theirs), "6", "quit");
            Assert.Contains("unresolvable conflicts have been found", screen);
            Assert.Contains("Resolve Conflicts", phone.Run("tap 11", "3", "quit"));

            // Resolve > merge manually: mine and theirs side by side, one row per conflict.
            screen = phone.Run("tap 11", "1", "3", "quit");
            Assert.Contains("Entry: Second store", screen);
            Assert.Contains("Entry: Main store", screen);
            var takeTheirs = Regex.Matches(screen, @"(\d+)\. \[Take theirs\]").Select(m => "tap " + m.Groups[1].Value).ToList();
            var accept = "tap " + Regex.Match(screen, @"(\d+)\. \[Accept Merge\]").Groups[1].Value;

            var lines = new[] { "tap 11", "1", "3", accept, "y" }.Concat(takeTheirs).Concat(new[] { accept, "y", "y", "quit" });
            screen = phone.Run(lines.ToArray());
            Assert.Contains("Unresolved conflicts pending.", screen);
            Assert.Contains("Merge concluded with success.", screen);
            var list = screen.Substring(screen.LastIndexOf("## EVM Assessor"));
            Assert.DoesNotContain("12. >", list);

            screen = phone.Run("tap 11", "1", "tap 7", "quit");
            Assert.DoesNotContain("Resolve Conflicts", screen);
            Assert.Contains("Entry: Main store", screen);
        }

        [Fact]
        public void Job31_BackOnTheListAsksAndClosesTheApp()
        {
            new Server(running: false);
            var phone = new Phone();

            var screen = phone.Run("y", "back", "n", "back", "y", "tap 7");

            Assert.Equal(2, Regex.Matches(screen, "Are you sure you want to exit\\?").Count);
            // The app closed after Yes: the line after it is never read.
            Assert.DoesNotContain("> tap 7", screen);
            Assert.Equal(0, phone.ExitCode);
        }
    }
}
