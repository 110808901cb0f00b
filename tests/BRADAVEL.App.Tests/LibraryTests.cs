using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BRADAVEL.App.Tests
{
    /// <summary>
    /// Jobs 28-30: the resource library, the PQS finder and the About page, from the side menu.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// The screen printed after each input line, in order (index 0 is the one before the first line).
        /// </summary>
        static string[] Screens(string output) => output.Split(new[] { "\n> " }, StringSplitOptions.None);

        [Fact]
        public void Job28_ResourcesFilterDownloadAndKeepTheFavourite()
        {
            new Server();
            var phone = new Phone();

            // "y" answers the update alert; 11 is the category picker, 14 the first row's star, 13 its row.
            var screens = Screens(phone.Run("y", "tap 3", "pick 11 1", "pick 11 2", "tap 14", "tap 13", "2", "y", "quit"));

            Assert.Contains("Tab: All (shown)", screens[2]);
            Assert.Contains("Temperature monitoring fact sheet", screens[2]);
            Assert.DoesNotContain("Vehicle maintenance checklist", screens[3]);
            Assert.DoesNotContain("Temperature monitoring fact sheet", screens[4]);
            Assert.Contains("Resource downloaded successfully", screens[7]);
            Assert.Contains("Download status: Downloaded", screens[8]);
            Assert.Single(Directory.GetFiles(Path.Combine(phone.DataDir, "Resources"), "evm-user-guide.pdf", SearchOption.AllDirectories));

            // After a restart the page opens on the favourites, which keep the starred, downloaded guide.
            var again = Screens(phone.Run("tap 3", "quit"))[1];
            Assert.Contains("Tab: My favourites (shown)", again);
            Assert.Contains("EVM assessment user guide", again);
            Assert.DoesNotContain("Vehicle maintenance checklist", again);

            // A category takes its dotted sub-codes only: INF leaves out the resources of INF2 (MGT renamed).
            var realm = Realms.Realm.GetInstance(new Realms.RealmConfiguration(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "evm.realm")));
            realm.Write(() => realm.All<BRADAVEL.App.Model.Category>().Where(c => c.Code == "MGT").ToList().ForEach(c => c.Code = "INF2"));
            var inf = Screens(phone.Run("tap 3", "tap 7", "pick 11 1", "quit"))[3];
            Assert.Contains("Temperature monitoring fact sheet", inf);
            Assert.DoesNotContain("Vehicle maintenance checklist", inf);
        }

        [Fact]
        public void Job29_PqsFinderRowOpensTheVaccineDetails()
        {
            new Server();
            var phone = new Phone();

            // 10 is the category picker, 12 the vaccine type picker, 30 the first table cell.
            var screens = Screens(phone.Run("y", "tap 4", "tap 6", "pick 10 1", "pick 12 3", "tap 30", "quit"));

            Assert.Contains("[Measles and Rubella]", screens[5]);
            Assert.Contains("[MR-VAC]", screens[5]);
            Assert.DoesNotContain("[Pentavac]", screens[5]);
            Assert.Contains("=== Vaccine Details ===", screens[6]);
            Assert.Contains("Live attenuated", screens[6]);
            Assert.Contains("VVM30", screens[6]);
        }

        [Fact]
        public void PqsFinderPickersNarrowAndTheBlankEntryWidensAgain()
        {
            new Server();
            var phone = new Phone();

            var screens = Screens(phone.Run("y", "tap 4", "tap 6",
                "pick 10 1", "pick 12 3", "pick 12 0", "pick 20 1",
                "pick 10 2", "pick 12 2", "pick 12 0", "pick 14 1", "quit"));

            // Vaccines: a type narrows the pickers below it; the blank type lists them all again and
            // empties the table; a lower picker alone still fills it.
            Assert.Contains("Picker: - {0   | 1 Serum Institute of India}", screens[5]);
            Assert.Contains("Picker: - {0   | 1 Biological E | 2 Sanofi | 3 Serum Institute of India}", screens[6]);
            Assert.DoesNotContain("[MR-VAC]", screens[6]);
            Assert.Contains("[Polio Sabin One and Three]", screens[7]);
            Assert.DoesNotContain("[MR-VAC]", screens[7]);

            // E003: a manufacturer narrows models, numbers and types; the blank one widens them and
            // empties the table; a model alone fills it.
            Assert.Contains("Picker: - {0   | 1 MK 304}", screens[9]);
            Assert.Contains("Picker: - {0   | 1 Refrigerator/Freezer}", screens[9]);
            Assert.Contains("[E003/002]", screens[9]);
            Assert.Contains("Picker: - {0   | 1 MK 304 | 2 TCW 3000 SDD}", screens[10]);
            Assert.Contains("Picker: - {0   | 1 E003/001 | 2 E003/002}", screens[10]);
            Assert.DoesNotContain("[E003/002]", screens[10]);
            Assert.Contains("[E003/002]", screens[11]);
            Assert.DoesNotContain("[E003/001]", screens[11]);
        }

        [Fact]
        public void Job30_AboutShowsTheTextAndTakesTheBackKey()
        {
            new Server();
            var phone = new Phone();

            var screens = Screens(phone.Run("y", "tap 6", "back", "tap 1", "quit"));

            Assert.Contains("=== About ===", screens[2]);
            Assert.Contains("This app lets an assessor download supply-chain assessment questionnaires, answer them offline, see their scores and upload them when done.", screens[2]);
            // Back is handled by the page (the app stays open); the menu's Home returns to the list.
            Assert.DoesNotContain("the app is closed", screens[3]);
            Assert.Contains("Filter", screens[4]);
            Assert.Equal(0, phone.ExitCode);
        }
    }
}
