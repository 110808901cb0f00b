/*
 * End-to-end tests that script a Phone through taps, picks, typed text and alert answers while a
 * Server runs in the same process, then search the returned screen transcript. Some tests start,
 * change or stop the server between steps: Actions in a Play script run at that point in the
 * sequence. Upload and Get talk to the server over HTTP with a UserName header, so a test can seed
 * answers for several users or read back what the phone sent. The constructor fixes the signed-in
 * user before any phone starts, and InOrder and Between check the order and position of text in
 * the transcript.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using BRADAVEL.Droid;
using BRADAVEL.Server;
using Xunit;

namespace BRADAVEL.App.Tests
{
    /// <summary>
    /// The jobs that talk to the Web API: update check, language, settings, download, upload
    /// (jobs 3-8).
    /// </summary>
    public class ServerJobTests
    {
        // The seed's questionnaire in Nairobi, its first section and that section's first question.
        const string Nairobi = "728c5dee-dc2b-5915-a972-9f204f737315";
        /// <summary>
        /// These ids go with Nairobi into the JSON body that Upload posts and into the path that
        /// Get reads.
        /// </summary>
        const string Version = "5e0c5e70-73e1-50f5-9939-8c7e521076d7";
        const string Section = "68368f12-3e4d-513b-8514-0f3669c8d41d";
        const string Question = "d0b04c61-0081-5c44-9168-6772cd7c189c";

        public ServerJobTests()
        {
            // Every test runs as "assessor" because Authentication.UserVariable is set before a
            // Phone starts; the colleague appears only in direct HTTP requests.
            Environment.SetEnvironmentVariable(Authentication.UserVariable, "assessor");
        }

        [Fact]
        public void Job03_UpdateCheckFillsTheSetsThenFindsThemUpToDateUntilTheServerChanges()
        {
            // The launch check fails with no server; with the server back, Settings' check fills the
            // sets and shows their date.
            new Server(running: false);
            var phone = new Phone();
            // The Action runs between steps: it starts the server after the failed launch check
            // and before the update is requested from Settings.
            var screen = phone.Play("ok", "tap 5", (Action)(() => new Server()), "tap 11", "y", "ok");
            Assert.Contains("Update was successful.", screen);
            Assert.Matches(@"Content:\n\d+\. last updated on", Phone.Last(screen));

            // Restarted, the launch check finds nothing to fetch; then the server's countries
            // change; then the server is gone.
            screen = phone.Play("tap 5", "tap 11", "ok",
                (Action)(() => WithChangedSeed("countries.json", "\"Kenya\"", "\"Kenya (changed)\"")),
                "tap 11", "y", "ok", "tap 11", "ok",
                (Action)(() => new Server(running: false)),
                "tap 11", "ok", "quit");

            // Up to date at launch, outdated once countries change, updated, up to date again, and
            // an error once the server is stopped.
            InOrder(screen, "Content is up-to-date.", "Your content is outdated. Get the latest content?", "Update was successful.",
                "Content is up-to-date.", "An error occurred while updating content. Please try again later.");
            // Splitting on the success text and skipping the first piece leaves one piece per
            // occurrence, so exactly one update succeeded in this run.
            Assert.Single(screen.Split("Update was successful.").Skip(1));
        }

        [Fact]
        public void UpdateCheck_MarksStaleOnlyTheSetsThatDiffer()
        {
            var data = Path.Combine(AppContext.BaseDirectory, "data");
            // served holds one hash per content set for the unchanged en-US seed and plays the
            // client's side.
            var served = ContentHashes.For(new Catalog(data), "en-US");

            // The seed is copied into a fresh temp directory with its relative paths kept, so only
            // the copy's countries.json is edited.
            var changed = Directory.CreateTempSubdirectory("bradavel-seed").FullName;
            foreach (var file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(changed, Path.GetRelativePath(data, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            var countries = Path.Combine(changed, "reference", "countries.json");
            File.WriteAllText(countries, File.ReadAllText(countries).Replace("\"Kenya\"", "\"Kenya (changed)\""));

            Assert.Equal(new[] { "countries" }, Stale(served, ContentHashes.For(new Catalog(changed), "en-US")));
            // A set the client does not send is stale; a client in French holds other texts.
            served.Remove("tracers");
            Assert.Equal(new[] { "tracers" }, Stale(served, ContentHashes.For(new Catalog(data), "en-US")));
            // Assert.Equal compares sequences, so Compare must yield the sets in this order; every
            // other en-US set, tracers among them, must hash the same in fr-FR.
            Assert.Equal(new[] { "trans", "countries", "scgroup", "sclevel", "res", "categories", "criteria" },
                Stale(ContentHashes.For(new Catalog(data), "fr-FR"), ContentHashes.For(new Catalog(data), "en-US")));
        }

        [Fact]
        public void Job04_LanguageChangeBringsTheSetsAndTextsInFrench()
        {
            new Server();
            var phone = new Phone();
            var screen = phone.Run("ok", "tap 5", "pick 8 1", "tap 3", "quit");

            Assert.Contains("Non connecté", screen);
            Assert.Contains("Ressources", screen);
            Assert.Contains("Guide de l'utilisateur de l'évaluation GEV", screen);
            // The French sets hash as the server's French sets do.
            Assert.Contains("Content is up-to-date.", phone.Run("tap 5", "tap 11", "ok", "quit"));
        }

        [Fact]
        public void Job05_SettingsShowTheAppDeviceContentAndUserUntilLogOut()
        {
            new Server();
            // Download signs in; then Settings (9 with the Questionnaire menu open) and Log out.
            var screen = new Phone().Run("ok", "tap 2", "tap 5", "tap 9", "tap 26", "ok", "quit");

            // Both date checks expect a two-digit day and month and a four-digit year.
            Assert.Matches(@"Content:\s+\d+\. last updated on \d\d/\d\d/\d{4}", screen);
            Assert.Matches(@"App version:\s+\d+\. [\d.]+ - last updated on \d\d/\d\d/\d{4}", screen);
            Assert.Contains("Device:", screen);
            // The user is shown before Log out, and the not-signed-in state follows the logout
            // message.
            InOrder(screen, "Signed in as:", "assessor", "[Log out]", "Logout successful", "Not signed in");
        }

        [Fact]
        public void Job06_07_DownloadListFiltersAndDownloadsBlankMineAndAnothersAnswers()
        {
            // Both uploads reach the server before the phone starts: the same question gets a
            // different answer from each user.
            var server = new Server();
            Upload(server, "assessor", "Store A");
            Upload(server, "colleague", "Store C");
            var phone = new Phone();

            // Filter on Nepal, clear, Download All: Nairobi with my answers, Kathmandu blank.
            var screen = phone.Run("ok", "tap 2", "tap 5", "tap 12", "pick 16 1", "tap 19", "tap 11", "y", "Get my answers and comments", "ok", "quit");
            // The slice covers only what was shown while the Nepal filter was set, before the
            // clear tap.
            var filtered = Between(screen, "> pick 16 1", "> tap 19");
            Assert.Contains("Kathmandu", filtered);
            Assert.DoesNotContain("Nairobi", filtered);
            Assert.Contains("2 of 2 questionnaires successfully downloaded", screen);
            Assert.Contains("Nairobi Downloaded", screen);
            Assert.Contains("Kathmandu Downloaded", screen);
            // The downloaded Nairobi copy holds the assessor's answer, not the colleague's.
            Assert.Contains("Entry: Store A", phone.Run("tap 12", "Open", "tap 7", "quit"));

            // The colleague's answers differ from mine: a conflicted copy is kept.
            screen = phone.Run("tap 2", "tap 5", "tap 14", "y", "3", "ok", "quit");
            Assert.Contains("3. Pending: colleague", screen);
            Assert.Contains("Resolve Conflicts", phone.Run("tap 12", "quit"));
        }

        [Fact]
        public void Job08_UploadSendsTheAnswersAndMarksTheCardUploaded()
        {
            var server = new Server();
            var phone = new Phone();
            // The first run downloads, so the questionnaire exists on both sides; the second types
            // an answer before the upload.
            phone.Run("ok", "tap 2", "tap 5", "tap 14", "y", "ok", "quit");
            phone.Run("tap 11", "Open", "tap 7", "type 19 Store A", "tap 81", "quit");

            var screen = phone.Run("tap 11", "Upload", "y", "ok", "quit");

            Assert.Contains("Questionnaire has been uploaded to the central database.", screen);
            Assert.Contains("LS Uploaded", screen);
            // Reading the questionnaire back as assessor shows that the typed answer reached the
            // server.
            Assert.Contains("Store A", Get(server, "assessor", $"api/questionnaires/{Nairobi}/{Version}/True?otherUserId="));
        }

        [Fact]
        public void Upload_RefusedByThePreUploadCheckShowsTheMessageAndSendsNothing()
        {
            new Server();
            var phone = new Phone();
            // The questionnaire is created on the phone rather than downloaded, which is the case
            // the pre-upload check refuses.
            var screen = phone.Run("ok", "tap 7", "pick 8 0", "type 10 Depot X", "pick 12 0", "type 14 Me", "tap 18",
                "tap 11", "Upload", "y", "ok", "quit");

            Assert.Contains("This questionnaire is not on the server, so it cannot be uploaded.", screen);
            // Nothing reaches the uploads folder under the server data directory named by
            // BRADAVEL_SERVER_DATA.
            Assert.Empty(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("BRADAVEL_SERVER_DATA"), "uploads")));
            // Single requires exactly one line showing the card as LS New, and that line still
            // holds the typed "Depot X".
            Assert.Contains("Depot X", phone.Run("quit").Split('\n').Single(l => l.Contains("LS New")));
        }

        /// <summary>
        /// Starts a server (the app's server from now on) on seed data with one reference file changed.
        /// </summary>
        static void WithChangedSeed(string file, string text, string by)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "data", "reference", file);
            var seed = File.ReadAllText(path);
            // The guard makes sure the replacement changes something, so the server never starts
            // on an unchanged seed by mistake.
            Assert.Contains(text, seed);
            try
            {
                // The seed file is rewritten only around the Server constructor; finally restores
                // the original text even if the start throws, so later servers read the normal
                // seed.
                File.WriteAllText(path, seed.Replace(text, by));
                new Server();
            }
            finally
            {
                File.WriteAllText(path, seed);
            }
        }

        static IEnumerable<string> Stale(Dictionary<string, string> client, Dictionary<string, string> server)
        {
            // Compare takes the server's hashes first, and the stale set names are the keys whose
            // value is true.
            return ContentHashes.Compare(server, client).Where(k => k.Value).Select(k => k.Key);
        }

        static void Upload(Server server, string user, string answer)
        {
            // Doubled braces are literal braces in the interpolated string; the body holds one
            // questionnaire with StatusCode 4, one section and one answered question.
            var body = $"{{\"Id\":\"{Nairobi}\",\"VersionId\":\"{Version}\",\"StatusCode\":4,\"Sections\":[{{\"Id\":\"{Section}\",\"Questions\":[{{\"Id\":\"{Question}\",\"Value\":\"{answer}\"}}]}}]}}";
            using var http = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, server.Url + "api/questionnaires") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            // The header names the uploading user, so the same body can be stored for two users.
            request.Headers.Add("UserName", user);
            // EnsureSuccessStatusCode throws on a non-success status, so a refused upload fails
            // the test during setup.
            http.Send(request).EnsureSuccessStatusCode();
        }

        static string Get(Server server, string user, string path)
        {
            using var http = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, server.Url + path);
            request.Headers.Add("UserName", user);
            // The call blocks on .Result and returns the body text without checking the status
            // code.
            return http.Send(request).Content.ReadAsStringAsync().Result;
        }

        static string Between(string screen, string from, string to)
        {
            var start = screen.IndexOf(from, StringComparison.Ordinal);
            // The slice starts at from, includes it, and ends just before the first to that
            // follows it.
            return screen.Substring(start, screen.IndexOf(to, start, StringComparison.Ordinal) - start);
        }

        static void InOrder(string screen, params string[] texts)
        {
            var at = 0;
            foreach (var text in texts)
            {
                // Each search starts past the end of the previous match, so the texts must appear
                // in the given order without overlapping.
                at = screen.IndexOf(text, at, StringComparison.Ordinal);
                Assert.True(at >= 0, "missing or out of order: " + text);
                at += text.Length;
            }
        }
    }
}
