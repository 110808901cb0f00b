using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.ViewModels;
using SkiaSharp;
using Xamarin.Essentials;
using Xunit;

namespace BRADAVEL.App.Tests
{
    /// <summary>
    /// What a question of QuestionnairePage opens: note, attachments, learning resources,
    /// requirement detail and the capacity calculator (jobs 16-20), the calculator's volume rules
    /// and the attachments' compression.
    /// </summary>
    public class QuestionToolTests
    {
        /// <summary>
        /// Creates a standalone questionnaire (after the update check's alert) and opens its section
        /// 2.1 "Cold storage": q8 (1.) Yes 19, note 22, attachments 23, requirements 25, resources
        /// 27; q9 (2.) requirements 36, resources 38.
        /// </summary>
        static string[] OpenColdStorage(params string[] then) =>
            new[] { "y", "tap 7", "pick 8 0", "type 10 Nairobi", "pick 12 0", "type 14 Ann", "tap 18", "tap 11", "1", "tap 8", "tap 20" }
                .Concat(then).Concat(new[] { "quit" }).ToArray();

        /// <summary>
        /// The last screen shown.
        /// </summary>
        static string LastOpened() => Launcher.Opened.Last();

        [Fact]
        public void Job16_NoteIsSavedAndCancelAsksFirst()
        {
            new Server();
            var phone = new Phone();

            var screen = phone.Run(OpenColdStorage("tap 22", "type 16 Door seal broken", "tap 17"));
            Assert.Contains("=== Add note: Cold storage 1. Does the store have cold storage? ===", screen);
            // Back on the question, its note button shows it has one; the next question's does not.
            Assert.Contains("22. [{FAStickyNoteO}] (#FF59C6B9)", Phone.Last(screen));
            Assert.Contains("33. [{FAStickyNoteO}] (#FFA7AAAE)", Phone.Last(screen));

            // Reopened: the stored note (its date now shown above Save 18 and Cancel 19); a changed
            // text asks before leaving, and leaving keeps the stored note.
            screen = phone.Run("tap 11", "1", "tap 8", "tap 20", "tap 22", "type 16 Changed", "tap 19", "n", "tap 19", "y", "tap 22", "quit");
            Assert.Contains("16. Editor: Door seal broken", screen);
            Assert.Contains("Any unsaved work will be lost. Return to questionnaire?", screen);
            Assert.Contains("16. Editor: Door seal broken", Phone.Last(screen));

            // In copies of a repeated section (3 > Add, Add), a note on 3.1 stays on 3.1: 3.2's is empty.
            screen = Phone.Last(phone.Run("tap 11", "1", "tap 9", "tap 17", "tap 21", "tap 20", "tap 20", "type 16 Tyres worn", "tap 17", "tap 39", "tap 20", "quit"));
            Assert.Contains("## Add note: Vehicles 2 1. Type of vehicle\n16. Editor: \n", screen);
        }

        [Fact]
        public void Job17_AttachmentsAreStoredOpenedAndRemoved()
        {
            new Server();
            var phone = new Phone();
            var folder = Directory.CreateTempSubdirectory("bradavel-attach").FullName;
            var image = Path.Combine(folder, "store.png");
            var report = Path.Combine(folder, "report.txt");
            var imageBytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3, 4, 5 };
            File.WriteAllBytes(image, imageBytes);
            File.WriteAllText(report, "Fridge 2 out of order.");
            var photo = Path.Combine(folder, "photo.png");
            using (var bitmap = new SKBitmap(1000, 500))
            using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(photo, data.ToArray());

            // Add: 1 take photo, 2 pick photo (the path asked for), 3 pick file (a picked image is resized).
            var screen = phone.Run(OpenColdStorage("tap 23", "tap 17", "1", "tap 20", "2", image, "tap 23", "3", report, "tap 26", "3", photo, "tap 30"));
            Assert.Contains("=== Resources for question Cold storage - Does the store have cold storage? ===", screen);
            Assert.Matches(@"17\. > \d{4}-\d\d-\d\d-\d{6}\.jpg", screen);
            Assert.Contains("20. > store.png", screen);
            Assert.Contains("23. > report.txt", screen);
            Assert.Contains("26. > photo.png", screen);
            Assert.Equal(800, SKBitmap.Decode(Path.Combine(phone.DataDir, "EvmFiles", "photo.png")).Width);
            // Back on the question: the count of its attachments.
            Assert.Contains("24. 4", Phone.Last(screen));

            // Opened from the copy kept on the device, or, once that is gone, from the stored data.
            var kept = Path.Combine(phone.DataDir, "EvmFiles", "store.png");
            Assert.Equal(imageBytes, File.ReadAllBytes(kept));
            File.Delete(kept);
            phone.Run("tap 11", "1", "tap 8", "tap 20", "tap 23", "tap 24", "tap 21", "quit");
            var opened = Launcher.Opened.TakeLast(2).ToList();
            Assert.Equal(Path.Combine(phone.DataDir, "EvmFiles", "report.txt"), opened[0]);
            Assert.Equal(Path.Combine(phone.DataDir, "cache", "store.png"), opened[1]);
            Assert.Equal(imageBytes, File.ReadAllBytes(opened[1]));

            // Delete asks; Cancel keeps, Ok removes.
            screen = phone.Run("tap 11", "1", "tap 8", "tap 20", "tap 23", "tap 22", "n", "tap 22", "y", "quit");
            Assert.Contains("Remove resource?", screen);
            Assert.Contains("20. > report.txt", Phone.Last(screen));
            Assert.DoesNotContain("store.png", Phone.Last(screen));

            // A picked text whose first bytes hold a signature's letters out of order is no image: kept as it is.
            var text = Path.Combine(folder, "mobile.txt");
            File.WriteAllText(text, "MOBILE fridge 3 out of order.");
            screen = phone.Play("tap 11", "1", "tap 8", "tap 20", "tap 23", "tap {Add...}", "3", text);
            Assert.Contains("> mobile.txt", Phone.Last(screen));
            Assert.Equal(File.ReadAllBytes(text), File.ReadAllBytes(Path.Combine(phone.DataDir, "EvmFiles", "mobile.txt")));

            // Another questionnaire's same question has none of them.
            screen = phone.Run("tap 7", "pick 8 1", "type 10 Kathmandu", "pick 12 0", "type 14 Ann", "tap 18", "tap 11", "1", "tap 8", "tap 20", "quit");
            Assert.Contains("23. [{FAPaperclip}] (#FFA7AAAE)\n24. [{FAQuestionCircle}]", Phone.Last(screen));
        }

        [Fact]
        public void Job18_LearningResourcesSortOpenDownloadRemoveAndStar()
        {
            new Server();
            var phone = new Phone();

            // q9's requirement E3-02 links two resources, listed by title; Title (Z-A) turns them.
            var screen = phone.Run(OpenColdStorage("tap 38", "pick 17 1", "tap 20", "1", "tap 18", "2", "ok", "tap 18", "1"));
            Assert.Contains("=== Resources - q9 - Is a temperature alarm fitted? ===", screen);
            var sorted = Phone.Last(screen);
            Assert.True(sorted.IndexOf("Temperature monitoring fact sheet", StringComparison.Ordinal) < sorted.IndexOf("EVM assessment user guide", StringComparison.Ordinal));
            Assert.Contains("Resource downloaded successfully", screen);
            Assert.Contains("Download status: Downloaded", sorted);
            // The guide opens at its link, the downloaded sheet from its file; a download stars it.
            var opened = Launcher.Opened.TakeLast(2).ToList();
            Assert.EndsWith("/files/evm-user-guide.pdf", opened[0]);
            Assert.StartsWith(Path.Combine(phone.DataDir, "Resources"), opened[1]);
            Assert.True(File.Exists(opened[1]));
            Assert.Contains("19. [{FAStar}] (#FF59C6B9)", sorted);

            // Kept after a restart; then removed, and the guide starred.
            screen = phone.Run("tap 11", "1", "tap 8", "tap 20", "tap 38", "tap 20", "2", "tap 19", "quit");
            Assert.Contains("Download status: Downloaded", screen);
            Assert.Contains("Download status: Not downloaded", Phone.Last(screen));
            Assert.False(File.Exists(opened[1]));
            Assert.Contains("19. [{FAStar}] (#FF59C6B9)", Phone.Last(screen));
        }

        [Fact]
        public void Job19_RequirementDetailWithParentAndChildren()
        {
            new Server();
            var phone = new Phone();

            var screen = phone.Run(OpenColdStorage("tap 36", "tap 41", "tap 26", "tap 18"));
            Assert.Contains("41. [E3-02: Cold storage is monitored]", screen);
            var pages = screen.Split("\n=== Requirements ===");
            // E3-02: not applicable while q8 is unanswered, its guidance, questions and child.
            Assert.Contains("16. E3-02\n17. Cold storage is monitored\n18. Not Applicable", pages[1]);
            Assert.Contains("Alarms and monitoring devices protect the vaccines.", pages[1]);
            Assert.Contains("[2.1 - q9 [s] - Is a temperature alarm fitted? - Not answered]", pages[1]);
            Assert.Contains("25. E3-02.1\n26. [Monitoring devices are used]\n27. 0/2", pages[1]);
            // The child: its parent and its score bar; the parent opens E3-02 again.
            Assert.Contains("16. Parent\n17. E3-02\n18. [Cold storage is monitored]", pages[2]);
            Assert.Contains("20. E3-02.1\n21. Monitoring devices are used\n22. 0/2", pages[2]);
            Assert.Contains("16. E3-02\n17. Cold storage is monitored", pages[3]);
        }

        [Fact]
        public async Task Job20_CapacityCalculatorCopiesOrReturnsToTheQuestion()
        {
            new Server();
            var phone = new Phone();

            // Tools: a 5 x 4 x 2.5 m room and a 2 x 1 m unit of 4 shelves; a second unit added and
            // removed; Select copies the net capacity in m3.
            var screen = phone.Run("y", "tap 4", "tap 5", "type 12 500", "type 15 400", "type 18 250",
                "type 32 200", "type 33 100", "type 34 4", "type 35 5", "type 36 20", "tap 39", "tap 45", "tap 45", "ok", "quit");
            Assert.Contains("22. Entry: 50 (disabled)", Phone.Last(screen));
            Assert.Contains("37. 2680", Phone.Last(screen));
            Assert.Contains("41. Entry: 2680 (disabled)", Phone.Last(screen));
            Assert.Contains("43. Entry: 2.68 (disabled)", Phone.Last(screen));
            Assert.Contains("47. Entry: " + (50 / 2.68), Phone.Last(screen));
            Assert.Contains("Copied to clipboard", screen);
            Assert.Equal(2.68.ToString(), await Clipboard.GetTextAsync());

            // From q11 (shown once q8 is Yes; its calculator 56): Select returns the value, and the
            // calculator reopens with its inputs.
            screen = new Phone().Run(OpenColdStorage("tap 19", "tap 56", "type 19 500", "type 22 400", "type 25 250",
                "type 39 200", "type 40 100", "type 41 4", "type 42 5", "type 43 20", "tap 52", "tap 56"));
            var question = screen.Split("\n=== ").Reverse().Skip(1).First();
            Assert.Contains("48. 4. Estimated net storage capacity (litres)", question);
            Assert.Contains("50. Entry: 2.68", question);
            Assert.Contains("56. [{FACalculator}] (#FF59C6B9)", question);
            Assert.Contains("19. Entry: 500", Phone.Last(screen));
            Assert.Contains("43. Entry: 20", Phone.Last(screen));
            Assert.Contains("50. Entry: 2.68 (disabled)", Phone.Last(screen));
        }

        [Fact]
        public void ShelfAndRoomVolumeRules()
        {
            // Usable height = room - (floor gap + 10 + shelves x thickness); x width x length / 1000
            // x 0.67 litres. The unit's own height plays no part.
            var unit = new ShelfUnit { Length = 200, Width = 100, NumberOfShelves = 4, Thickness = 5, FloorToBottomShelf = 20, RoomHeight = 250, Height = 999 };
            Assert.Equal(2680, unit.Volume, 6);
            // Shelves taller than the room give no volume, not a negative one.
            unit.RoomHeight = 40;
            Assert.Equal(0, unit.Volume);

            var calculator = new CapacityCalculatorViewModel(null, null);
            calculator.ShelvingUnits.Add(new ShelfUnit { Length = 200, Width = 100, NumberOfShelves = 4, Thickness = 5, FloorToBottomShelf = 20 });
            calculator.ShelvingUnits.Add(new ShelfUnit { Length = 100, Width = 100, NumberOfShelves = 0, FloorToBottomShelf = 0 });
            calculator.RoomLength = 500;
            calculator.RoomWidth = 400;
            // No net capacity yet (the units have no room height): no grossing factor.
            Assert.Equal(0, calculator.GrossingFactor);
            // The room height reaches every unit: 2680 + 100 x 100 x 240 / 1000 x 0.67 = 4288.
            calculator.RoomHeight = 250;
            Assert.Equal(50, calculator.GrossVolume, 6);
            Assert.Equal(4288, calculator.NetStorageCapacity, 6);
            Assert.Equal(4.288, calculator.NetStorageCapacityCubicMeters, 6);
            Assert.Equal(50 / 4.288, calculator.GrossingFactor, 6);
        }

        [Fact]
        public void AttachmentCompressionRoundTrip()
        {
            var data = Enumerable.Range(0, 5000).Select(i => (byte)(i % 7)).ToArray();
            var stream = new MemoryStream(data);
            stream.Position = 100;

            // The whole stream is read from its start, gzipped and Base64-encoded.
            var base64 = Utils.ReadCompressAndConvertToBase64(stream);
            var gzip = Convert.FromBase64String(base64);
            Assert.Equal(new byte[] { 0x1F, 0x8B }, gzip.Take(2));
            Assert.True(gzip.Length < data.Length);
            using (var unzip = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress))
            using (var back = new MemoryStream())
            {
                unzip.CopyTo(back);
                Assert.Equal(data, back.ToArray());
            }

            Assert.Equal(data, Utils.ConvertToByteArrayAndDecompress(base64));
            Assert.Empty(Utils.ConvertToByteArrayAndDecompress(Utils.ReadCompressAndConvertToBase64(new MemoryStream())));
            // No stored data gives no bytes.
            Assert.Empty(Utils.ConvertToByteArrayAndDecompress(null));
            Assert.Empty(Utils.ConvertToByteArrayAndDecompress(""));
        }
    }
}
